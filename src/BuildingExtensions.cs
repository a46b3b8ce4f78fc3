/// <summary>
/// Classifies building types as market, town or production buildings, mostly from the cached
/// definition that Crafting returns. Lodge, Base and School count as town buildings without a
/// lookup. Any other type is a town building when its specialty is not None. A production building
/// must also not be a market, Lodge or Base, and School still goes through the definition checks.
/// </summary>
public static class BuildingExtensions
{
	public static bool IsMarket(this BuildingType t)
	{
        var def = Crafting.GetCachedBuildingDef(t);
        return def.isMarket;
    }

    public static bool IsTownBuilding(this BuildingType t)
    {
        switch (t)
        {
            case BuildingType.Lodge:
            case BuildingType.Base:
            case BuildingType.School:
                return true;
        }

        var def = Crafting.GetCachedBuildingDef(t);
        if (def.specialty == TownSpecialty.None)
        {
            return false;
        }

        return true;
    }

    public static bool IsProductionTownBuilding(this BuildingType t)
    {
        if (t == BuildingType.Lodge || t == BuildingType.Base)
        {
            return false;
        }

        var def = Crafting.GetCachedBuildingDef(t);
        if (def.isMarket)
        {
            return false;
        }

        if (def.specialty == TownSpecialty.None)
        {
            return false;
        }

        return true;
    }

    public static EntityId ToEntityId(this BuildingType t)
    {
        return EntityId.FromBuilding(t);
    }
}
