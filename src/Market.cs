using System;
using System.Collections.Generic;

/// <summary>
/// Sells goods from its stock to the houses it reaches. A house takes an item when its supply of
/// it has run out; each sale pays the item's coins to the player.
/// </summary>
public class Market : Building
{
    [NonSerialized]
    public List<House> linkedHouses;

    public override void AwakeEntity()
    {
        base.AwakeEntity();
        linkedHouses = new List<House>();
        cachedInfluenceNetwork = new HashSet<GridPos>();
    }

    /// <summary>
    /// A market also reaches the houses along its roads.
    /// </summary>
    protected override void PerformCalcLinkedPositions()
    {
        base.PerformCalcLinkedPositions();
        LoadMarketInfluenceGrid(cachedInfluenceNetwork, block.Position);
    }

    /// <summary>
    /// The positions a market reaches along roads from its origin.
    /// </summary>
    public static void LoadMarketInfluenceGrid(HashSet<GridPos> targetList, GridPos origin)
    {
        NavSearchConditionMarketPath condition = NavManager.Instance.searchConditionMarketPath;
        condition.origin = origin;
        NavManager.Instance.PerformLoadNavPositionsWithCondition(condition, targetList);
    }

    public void RemoveLinkedHouse(House h)
    {
        if (linkedHouses.Remove(h))
        {
            h.linkedMarkets.Remove(this);
            h.isNeighborHouseNetworkStale = true;
        }
    }

    public override void UpdateSimulation(float deltaTime)
    {
        base.UpdateSimulation(deltaTime);
        if (linkedHouses.Count > 0 && inventory.totalItemCount > 0)
        {
            TryGiveAllValidItemsToLinkedHouses(false);
        }
    }

    /// <summary>
    /// Hands each stocked item to every linked house that needs it, while stock lasts. With
    /// forceRecalc set every house also works out its happiness again. Returns whether anything
    /// was sold.
    /// </summary>
    public bool TryGiveAllValidItemsToLinkedHouses(bool forceRecalc)
    {
        bool soldAny = false;
        List<ItemType> stocked = new List<ItemType>(ItemsInStorage());

        foreach (ItemType itemType in stocked)
        {
            HouseSellData sellData;
            if (!Crafting.houseSellData.TryGetValue(itemType, out sellData) || !sellData.isSellable)
            {
                continue;
            }

            foreach (House h in linkedHouses)
            {
                if (inventory.Count(itemType) <= 0)
                {
                    break;
                }
                if (!h.NeedsItem(itemType))
                {
                    continue;
                }

                inventory.RemoveItem(itemType, 1);
                h.ConsumeDeliveredItem(itemType);
                SellItem(this, sellData);
                soldAny = true;
            }
        }

        if (forceRecalc)
        {
            foreach (House h in linkedHouses)
            {
                h.CalcHappinessProvided();
            }
        }

        if (soldAny)
        {
            QueueInventoryChange(InventoryChangeMode.Remove);
        }
        return soldAny;
    }

    /// <summary>
    /// A sale to a house, by a market or by the house from its own stock: its coins and its count.
    /// </summary>
    public static void SellItem(BehaviorTarget seller, HouseSellData sellData)
    {
        if (sellData.goldValue > 0 && sellData.coinType != ItemType.None)
        {
            GameManager.Instance.AddToShared(sellData.coinType, sellData.goldValue);
            seller.ShowCurrencyGainAlert(sellData.coinType, sellData.goldValue);
        }
        GameManager.Instance.AddSellCount(sellData.itemType, 1);
    }

    /// <summary>
    /// A market no house can reach is flagged.
    /// </summary>
    protected override EntityAlertType GetCurrentEntityAlertState()
    {
        if (linkedHouses != null && linkedHouses.Count == 0 && !GameManager.isLoading)
        {
            return EntityAlertType.NoConnectedHouse;
        }
        return base.GetCurrentEntityAlertState();
    }

    public void OnClickMarketHappiness(InteractiveMenuElement element)
    {
        Menu.Instance.goodsSupplyPanel.ShowForBuilding(this);
    }

    public override void RemoveFromGame(bool updateMetadata)
    {
        foreach (House h in linkedHouses)
        {
            h.linkedMarkets.Remove(this);
            h.isNeighborHouseNetworkStale = true;
        }
        linkedHouses.Clear();
        base.RemoveFromGame(updateMetadata);
    }
}
