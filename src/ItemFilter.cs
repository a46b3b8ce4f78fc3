/// <summary>
/// One entry of an EntityFilterList: an item or filter, how it takes part (include, require,
/// exclude) and whether packed, unpacked or both versions count.
/// </summary>
public class ItemFilter
{
    public ItemType itemType;
    public FilterLogicSetting filterLogicSetting;
    public FilterPackageSetting filterPackageSetting;

    public ItemFilter(ItemType itemType)
    {
        this.itemType = itemType;
        filterLogicSetting = FilterLogicSetting.Include;
        filterPackageSetting = FilterPackageSetting.None;
    }

    public ItemFilter GetCopy()
    {
        ItemFilter copy = new ItemFilter(itemType);
        copy.CopyFrom(this);
        return copy;
    }

    public void CopyFrom(ItemFilter other)
    {
        itemType = other.itemType;
        filterLogicSetting = other.filterLogicSetting;
        filterPackageSetting = other.filterPackageSetting;
    }

    /// <summary>
    /// The package setting in bits 0-1 and the logic setting in bits 2-3. Include counts as no
    /// modifier, like None, so a plain include entry has flags 0 and is saved as a bare item.
    /// </summary>
    public static int GetFlags(FilterPackageSetting packageSetting, FilterLogicSetting logicSetting)
    {
        int flags = (int)packageSetting;
        if (logicSetting != FilterLogicSetting.Include && logicSetting != FilterLogicSetting.None)
        {
            flags |= (int)logicSetting << 2;
        }
        return flags;
    }

    public int GetDataFlags()
    {
        return GetFlags(filterPackageSetting, filterLogicSetting);
    }

    public void LoadFlags(int flags)
    {
        filterPackageSetting = (FilterPackageSetting)(flags & 3);
        int logic = (flags >> 2) & 3;
        filterLogicSetting = logic == 0 ? FilterLogicSetting.Include : (FilterLogicSetting)logic;
    }

    /// <summary>
    /// The entry names the unit's own type (or a filter of unit types), or the unit carries a
    /// matching item.
    /// </summary>
    public bool MeetsAgentRequirement(ItemConveyor c)
    {
        return Item.MatchesFilterCache(c.type, itemType) || c.inventory.MatchesFilter(this);
    }

    public override string ToString()
    {
        return itemType + " " + filterLogicSetting + " " + filterPackageSetting;
    }
}
