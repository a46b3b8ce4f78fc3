/// <summary>
/// What an item is worth when a market sells it to houses: the coin and amount paid, the xp and
/// happiness it gives, how long it takes to consume and how long the happiness lasts, the market
/// category it is sold under and the satisfaction category it fills.
/// </summary>
[System.Serializable]
public class HouseSellData
{
    public ItemType itemType;
    public ItemType coinType = ItemType.Gold;
    public int goldValue;
    public int xpValue;
    public int happinessValue;
    public float happinessDuration;
    public float consumptionDuration;
    public ItemType marketFilter;
    public ItemType satisfactionCategory;
    [System.NonSerialized]
    public BuildingType derivedSellBuilding;

    public HouseSellData()
    {
    }

    public HouseSellData(ItemType itemType)
    {
        this.itemType = itemType;
    }

    /// <summary>
    /// Sellable when a market can pay something for it.
    /// </summary>
    public bool isSellable
    {
        get { return goldValue > 0 && coinType != ItemType.None; }
    }

    /// <summary>
    /// Xp follows the sale price: one point per coin paid.
    /// </summary>
    public int DerivedXpValue()
    {
        return goldValue;
    }

    /// <summary>
    /// The first market type that supplies the item's market category, or None.
    /// </summary>
    public BuildingType SellableBuilding()
    {
        foreach (BuildingType marketType in Crafting.marketTypes)
        {
            if (Data.IsCategorySuppliedByMarketType(marketFilter, marketType))
            {
                return marketType;
            }
        }
        return BuildingType.None;
    }

    public HouseSellData GetCopy()
    {
        HouseSellData copy = (HouseSellData)MemberwiseClone();
        return copy;
    }
}
