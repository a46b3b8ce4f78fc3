using System.Collections.Generic;

/// <summary>
/// The definition of one building type: its cost, size, workers, inventory filter, limits per
/// level and the recipes it can make. Loaded from the content file; the rule set edits the cached
/// copies in Crafting.buildingCache, never the defaults in Data.
/// </summary>
[System.Serializable]
public class BuildingDef
{
    public BuildingType type;
    public bool enabled = true;
    public BuildCategoryType buildCategory;
    public ItemList cost;
    public List<RecipeType> recipes;

    // Footprint: 0 is the standard 3 by 3, 1 a single block, 3 a 5 by 5.
    public int footprintOverride;
    public int footprintBaseOverride;
    public int blockHeight = 1;
    public float airshipPickupHeight;
    // Blocks around the building it reaches, such as resources it harvests.
    public int areaOfEffectRadius;
    public AccessPointTemplate[] accessPointTemplates;

    public int maxWorkerCount;
    // Whole percent of production each worker adds.
    public int bonusPerWorker = 25;
    public int[] maxCountPerTechLevel;
    public int[] maxCountPerHappinessLevel;
    public int[] maxCountPerResearchLevel;
    public int[] populationProvided;

    public TownSpecialty specialty;
    public bool isMarket;
    public bool isStorage;
    public bool canLinkToWater;
    public bool hasPhysicalOutputItem;
    public bool allowMultipleRecipes;
    public bool allowAutoManageRecipes;
    public bool forceAutoManageRecipes;
    public bool assignDefaultOnCreate;
    public ItemType fixedInventoryFilter;
    // Structures and buildings nearby that link to this building.
    public List<StructureType> linkableStructures;
    public List<BuildingType> linkableChildren;

    [System.NonSerialized]
    public ItemFilterCache derivedFixedFilterCache;

    public BuildingDef()
    {
        cost = new ItemList();
        recipes = new List<RecipeType>();
        derivedFixedFilterCache = new ItemFilterCache();
    }

    public BuildingDef(BuildingType type) : this()
    {
        this.type = type;
    }

    /// <summary>
    /// Block radius of the footprint: 1 for a single block, 2 for the standard 3 by 3.
    /// </summary>
    public int FootprintBlockRadius()
    {
        return footprintOverride == 0 ? 2 : footprintOverride;
    }

    /// <summary>
    /// Applies the definition's per-building values when a building loads it.
    /// </summary>
    public void ConfigureBuilding(Building b)
    {
        if (b.progressValueWorkers != null)
        {
            b.progressValueWorkers.maxBoosts = maxWorkerCount;
        }
        // Storage buildings hold the player's shared stock, which costs are paid from.
        b.inventory.isStorage = isStorage;
        b.inventory.usesSharedInventory = isStorage;
        // A market's reserved inputs are the goods categories its type supplies.
        if (b is Market && Data.Instance.marketCategories.TryGetValue(type, out List<ItemType> categories))
        {
            b.fixedInputItems.Clear();
            b.fixedInputItems.AddRange(categories);
        }
        // A house's reserved inputs are the food workers bring it and what its upgrade takes.
        else if (b is House)
        {
            b.fixedInputItems.Clear();
            b.fixedInputItems.Add(ItemType.FilterHouseFood);
            b.fixedInputItems.AddRange(Crafting.GetRecipe(RecipeType.UpgradeHouse).uniqueInputs);
        }
    }

    /// <summary>
    /// Rebuilds the cache of items the fixed inventory filter accepts.
    /// </summary>
    public void CalcDerivedFilterCache()
    {
        if (derivedFixedFilterCache == null)
        {
            derivedFixedFilterCache = new ItemFilterCache();
        }
        Crafting.LoadFixedFilterCache(fixedInventoryFilter, derivedFixedFilterCache);
    }

    /// <summary>
    /// A copy whose lists and arrays are its own, so rule set edits leave the source untouched.
    /// </summary>
    public BuildingDef GetCopy()
    {
        BuildingDef copy = (BuildingDef)MemberwiseClone();
        copy.cost = new ItemList();
        copy.cost.AddList(cost);
        copy.recipes = new List<RecipeType>(recipes);
        copy.linkableStructures = linkableStructures == null ? null : new List<StructureType>(linkableStructures);
        copy.linkableChildren = linkableChildren == null ? null : new List<BuildingType>(linkableChildren);
        copy.maxCountPerTechLevel = GameUtility.ClonedArray(maxCountPerTechLevel);
        copy.maxCountPerHappinessLevel = GameUtility.ClonedArray(maxCountPerHappinessLevel);
        copy.maxCountPerResearchLevel = GameUtility.ClonedArray(maxCountPerResearchLevel);
        copy.populationProvided = GameUtility.ClonedArray(populationProvided);
        copy.derivedFixedFilterCache = new ItemFilterCache();
        copy.CalcDerivedFilterCache();
        return copy;
    }
}
