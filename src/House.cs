using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A home. Markets deliver goods into its item consumer; goods being enjoyed give happiness per
/// satisfaction category, capped by the house level, and xp that raises the level.
/// </summary>
public class House : Building
{
    [NonSerialized]
    public List<Market> linkedMarkets;
    [NonSerialized]
    public EntityLinkSet<House, Building> linkedSoloBuildings;

    // Set when something the open panels show has changed; the panels redraw and clear them.
    [NonSerialized]
    public bool isNeighborHouseNetworkStale;
    [NonSerialized]
    public bool isHappinessDisplayStale;
    [NonSerialized]
    public bool isLevelDisplayStale;
    [NonSerialized]
    public bool isPopulationDisplayStale;
    [NonSerialized]
    public bool isXpDisplayStale;

    private List<House> cachedNeighbors;

    public override void AwakeEntity()
    {
        base.AwakeEntity();
        linkedMarkets = new List<Market>();
        cachedTownBorderEffect = new HashSet<GridPos>();
        linkedSoloBuildings = new EntityLinkSet<House, Building>(this);
        cachedNeighbors = new List<House>();
        isNeighborHouseNetworkStale = true;
        ConfigureItemConsumer();
    }

    /// <summary>
    /// Gives the house an item consumer with an entry for every item any satisfaction category
    /// uses, and hears when one of them runs out.
    /// </summary>
    public void ConfigureItemConsumer()
    {
        if (null == itemConsumer)
        {
            if (null == gameObject)
            {
                return;
            }
            itemConsumer = gameObject.GetComponent<ItemConsumer>() ?? gameObject.AddComponent<ItemConsumer>();
        }
        itemConsumer.ConfigureHouse();
        itemConsumer.consumerStateChangeDelegate = OnConsumerStateChanged;
        CalcHappinessProvided();
    }

    /// <summary>
    /// Each house level has its own model. The goods it takes are those of its reserved slots.
    /// </summary>
    public override void CalcLocalMetadata()
    {
        base.CalcLocalMetadata();
        CalcInventoryMetadata();
        UpdateDisplayForLevel();
        isLevelDisplayStale = true;
        isPopulationDisplayStale = true;
    }

    public override void UpdateSimulation(float deltaTime)
    {
        base.UpdateSimulation(deltaTime);
        if (null != itemConsumer)
        {
            itemConsumer.DepleteSupply(deltaTime);
        }
    }

    void OnConsumerStateChanged(ProgressValueHappiness happinessProgressValue)
    {
        CalcHappinessProvided();
        UseStockedItems();
    }

    public override void ProcessInventoryChange(InventoryChangeMode pendingInventoryChange)
    {
        base.ProcessInventoryChange(pendingInventoryChange);
        UseStockedItems();
    }

    /// <summary>
    /// Goods a worker brought are used from the house's stock as their supply runs out, and paid for
    /// as a market's sale is. With the inputs of its upgrade recipe in stock, the house upgrades.
    /// </summary>
    void UseStockedItems()
    {
        bool used = false;
        foreach (ItemType itemType in new List<ItemType>(ItemsInStorage()))
        {
            HouseSellData sellData;
            if (Crafting.houseSellData.TryGetValue(itemType, out sellData) && sellData.isSellable && NeedsItem(itemType))
            {
                inventory.RemoveItem(itemType, 1);
                ConsumeDeliveredItem(itemType);
                Market.SellItem(this, sellData);
                used = true;
            }
        }

        Recipe upgrade = Crafting.GetRecipe(RecipeType.UpgradeHouse);
        if (XpForNextLevel() > 0 && HasInputsForRecipe(upgrade))
        {
            foreach (KeyValuePair<ItemType, int> input in upgrade.inputs.items)
            {
                inventory.RemoveItem(input.Key, input.Value);
            }
            ApplyUpgrade(RecipeType.UpgradeHouse);
            used = true;
        }

        if (used)
        {
            QueueInventoryChange(InventoryChangeMode.Remove);
        }
    }

    /// <summary>
    /// Takes one delivered item: refills its supply and adds the item's xp. Returns false when the
    /// house does not use the item.
    /// </summary>
    public bool ConsumeDeliveredItem(ItemType itemType)
    {
        if (null == itemConsumer)
        {
            return false;
        }
        ProgressValueHappiness supply = itemConsumer.GetSupplyValue(itemType);
        if (supply == null)
        {
            return false;
        }

        supply.Consume();

        HouseSellData sellData;
        if (Crafting.houseSellData.TryGetValue(itemType, out sellData))
        {
            AddXp(sellData.DerivedXpValue());
        }
        CalcHappinessProvided();
        return true;
    }

    /// <summary>
    /// Whether the house would take the item now: it uses it and its supply has run out.
    /// </summary>
    public bool NeedsItem(ItemType itemType)
    {
        if (null == itemConsumer)
        {
            return false;
        }
        ProgressValueHappiness supply = itemConsumer.GetSupplyValue(itemType);
        return supply != null && supply.currentValue <= 0;
    }

    #region HAPPINESS

    /// <summary>
    /// Each category gives the happiness of its items that are still enjoyed, up to the category's
    /// most for the house level.
    /// </summary>
    public override void CalcHappinessProvided()
    {
        int current = 0;
        int maximum = 0;
        if (null != itemConsumer)
        {
            foreach (ItemType category in Crafting.satisfactionCategories)
            {
                SatisfactionCategoryState state = MarketHappiness(category);
                current += state.happinessValue;
                maximum += state.maxHappiness;
            }
        }

        if (current != currentHappinessProvided || maximum != maxHappinessProvided)
        {
            currentHappinessProvided = current;
            maxHappinessProvided = maximum;
            isHappinessDisplayStale = true;
            GameManager.Instance.isHappinessStale = true;
        }
    }

    /// <summary>
    /// The most happiness the category can give at this house's level; the last level's value holds
    /// beyond the table.
    /// </summary>
    public int MaxHappinessForCategory(ItemType category)
    {
        SatisfactionCategory categoryData;
        if (!Crafting.satisfactionCategoryData.TryGetValue(category, out categoryData) || categoryData.maxHappiness == null
            || categoryData.maxHappiness.Length == 0)
        {
            return 0;
        }
        int level = Mathf.Clamp(primaryUpgradeCount, 0, categoryData.maxHappiness.Length - 1);
        return categoryData.maxHappiness[level];
    }

    /// <summary>
    /// How one category is supplied here: items being consumed, the happiness they give against the
    /// cap, and the fullest supply and happiness timers among its items.
    /// </summary>
    public SatisfactionCategoryState MarketHappiness(ItemType category)
    {
        var state = new SatisfactionCategoryState();
        state.maxHappiness = MaxHappinessForCategory(category);

        SatisfactionCategory categoryData;
        if (null == itemConsumer || !Crafting.satisfactionCategoryData.TryGetValue(category, out categoryData))
        {
            return state;
        }

        int happiness = 0;
        foreach (ItemType item in categoryData.componentItems)
        {
            ProgressValueHappiness supply = itemConsumer.GetSupplyValue(item);
            if (supply == null)
            {
                continue;
            }
            state.maxConsuming++;
            if (supply.currentValue > 0)
            {
                state.numConsuming++;
            }
            if (supply.HappinessValue() > 0)
            {
                happiness += supply.happinessPerItem;
            }
            state.consumptionProgress = Mathf.Max(state.consumptionProgress, supply.GetProgress());
            state.happinessProgress = Mathf.Max(state.happinessProgress, supply.happinessValue);
        }
        state.happinessValue = Mathf.Min(happiness, state.maxHappiness);
        return state;
    }

    public (int current, int maximum) CurrentAndMaxHappinessForSatisfactionCategory(ItemType category)
    {
        if (category == ItemType.None)
        {
            return (currentHappinessProvided, maxHappinessProvided);
        }
        SatisfactionCategoryState state = MarketHappiness(category);
        return (state.happinessValue, state.maxHappiness);
    }

    #endregion

    #region LEVEL AND XP

    /// <summary>
    /// The xp needed for the next level: the xp in the cost of the next house upgrade. Zero at the
    /// top level.
    /// </summary>
    public int XpForNextLevel()
    {
        return XpForLevelIndex(primaryUpgradeCount);
    }

    /// <summary>
    /// The xp at which the current level was reached; zero for the first level.
    /// </summary>
    public int XpForPrevLevel()
    {
        return XpForLevelIndex(primaryUpgradeCount - 1);
    }

    static int XpForLevelIndex(int index)
    {
        List<ItemList> levels;
        if (index < 0 || !Crafting.upgradeLevels.TryGetValue(RecipeType.UpgradeHouse, out levels) || index >= levels.Count)
        {
            return 0;
        }
        return levels[index].Count(ItemType.UtilityExperiencePoint);
    }

    public void SetXpToMinForLevel()
    {
        xp = XpForPrevLevel();
        isXpDisplayStale = true;
    }

    /// <summary>
    /// Adds xp; reaching the next level's xp upgrades the house.
    /// </summary>
    public void AddXp(int amount)
    {
        if (amount <= 0)
        {
            return;
        }
        xp += amount;
        isXpDisplayStale = true;

        int next = XpForNextLevel();
        if (next > 0 && xp >= next)
        {
            SetUpgradeFromCursor(RecipeType.UpgradeHouse, primaryUpgradeCount + 1);
            isLevelDisplayStale = true;
            isPopulationDisplayStale = true;
        }
    }

    #endregion

    #region NEIGHBORS AND BORDERS

    /// <summary>
    /// The house and the other houses served by the same markets, where a worker's delivery to it
    /// may go; found again only after the network changed.
    /// </summary>
    public List<House> GetNeighbors()
    {
        if (isNeighborHouseNetworkStale)
        {
            cachedNeighbors.Clear();
            cachedNeighbors.Add(this);
            foreach (Market market in linkedMarkets)
            {
                foreach (House h in market.linkedHouses)
                {
                    if (!cachedNeighbors.Contains(h))
                    {
                        cachedNeighbors.Add(h);
                    }
                }
            }
            isNeighborHouseNetworkStale = false;
        }
        return cachedNeighbors;
    }

    /// <summary>
    /// A house outside every town marks out its own border.
    /// </summary>
    public override bool HasBordersIndependentOfTown()
    {
        return parentBaseBuilding == null && cachedTownBorderEffect != null && cachedTownBorderEffect.Count > 0;
    }

    #endregion

    #region MENU DISPLAY

    public void UpdateLevelProgress(ChargeProgressItem item)
    {
        if (!isLevelDisplayStale)
        {
            return;
        }
        isLevelDisplayStale = false;
        TextDisplay.SetLocalizedNumber(item.countLabel, displayedLevel);
        int levelCount = 0;
        List<ItemList> levels;
        if (Crafting.upgradeLevels.TryGetValue(RecipeType.UpgradeHouse, out levels))
        {
            levelCount = levels.Count;
        }
        item.progressSlider.value = levelCount > 0 ? Mathf.Clamp01((float)primaryUpgradeCount / levelCount) : 1f;
    }

    public void UpdatePopulationProgress(ChargeProgressItem item)
    {
        if (!isPopulationDisplayStale)
        {
            return;
        }
        isPopulationDisplayStale = false;
        TextDisplay.SetLocalizedNumber(item.countLabel, CalcCapacity());
    }

    public void UpdateXpProgress(ChargeProgressItem item)
    {
        if (!isXpDisplayStale)
        {
            return;
        }
        isXpDisplayStale = false;
        int prev = XpForPrevLevel();
        int next = XpForNextLevel();
        if (next <= prev)
        {
            item.progressSlider.value = 1f;
            TextDisplay.SetLocalizedNumber(item.countLabel, xp);
        }
        else
        {
            item.progressSlider.value = Mathf.InverseLerp(prev, next, xp);
            TextDisplay.SetFractionalIntWide(item.countLabel, xp, next);
        }
    }

    public void UpdateHappinessProgress(ChargeProgressItem item)
    {
        if (!isHappinessDisplayStale)
        {
            return;
        }
        isHappinessDisplayStale = false;
        item.progressSlider.value = maxHappinessProvided > 0 ? (float)currentHappinessProvided / maxHappinessProvided : 0f;
        TextDisplay.SetFractionalIntWide(item.countLabel, currentHappinessProvided, maxHappinessProvided);
    }

    /// <summary>
    /// Shows the category the item displays: its happiness against the cap.
    /// </summary>
    public void UpdateSatisfactionCategory(ChargeProgressItem item)
    {
        var currentAndMax = CurrentAndMaxHappinessForSatisfactionCategory(item.displayedItem);
        item.progressSlider.value = currentAndMax.maximum > 0 ? (float)currentAndMax.current / currentAndMax.maximum : 0f;
        TextDisplay.SetFractionalIntWide(item.countLabel, currentAndMax.current, currentAndMax.maximum);
    }

    /// <summary>
    /// Opens the happiness panel on the category the selected item shows.
    /// </summary>
    public void OnSelectedHouseStatusItem(InteractiveMenuElement element)
    {
        ChargeProgressItem item = element as ChargeProgressItem;
        if (item != null)
        {
            Menu.Instance.houseHappinessPanel.ShowForHouse(this, item.displayedItem);
        }
        else
        {
            Menu.Instance.houseHappinessPanel.ShowForHouse(this);
        }
    }

    #endregion

    public override void RemoveFromGame(bool updateMetadata)
    {
        // RemoveLinkedHouse also drops the market from this list, so a copy is walked.
        foreach (Market market in linkedMarkets.ToArray())
        {
            market.RemoveLinkedHouse(this);
        }
        linkedMarkets.Clear();
        foreach (Building b in linkedSoloBuildings.childEntities)
        {
            b.linkedSoloHouses?.RemoveChild(this, false);
        }
        linkedSoloBuildings.Clear(false);
        base.RemoveFromGame(updateMetadata);
    }
}
