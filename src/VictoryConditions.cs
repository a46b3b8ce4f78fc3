/*
 * Holds a set of goals in optional single fields and lists and checks them together.
 * AllRequirements walks every non-null field and list in a fixed order, and IsMet and
 * hasAnyRequirement are built on that walk. The Set methods keep at most one goal per building or
 * item type by replacing any earlier one, while AddRequiredFlag and AddRequiredCount only append.
 * LoadFromData and LoadPreset clear the set and then refill it from another set; ClearProperty and
 * the Clear methods drop one kind of goal.
 */
using System.Collections.Generic;

/// <summary>
/// A set of goals: a game's victory conditions, a preset, a tech or housing level step, or the
/// current tutorial step. Met when every goal it holds is met; a set without goals is never met.
/// </summary>
public class VictoryConditions
{
    /// <summary>
    /// The preset's int value, or Custom's after SetAsCustom; LoadFromData copies it from the
    /// source set. Serializers that honour NonSerialized leave it out.
    /// </summary>
    [System.NonSerialized]
    public int id;
    public string localizationKey;

    public RequiredMinHappiness happinessRequirement;
    public RequiredMinBaseLevel minBaseLevels;
    public RequiredTechLevel techLevelRequirement;
    public List<RequiredMinBuildingCount> requiredBuildings;
    public List<RequiredMinWorkerCount> requiredWorkers;
    public List<RequiredPlayerInventory> requiredOwnedItems;
    public List<RequiredProductionCount> requiredProductionCounts;
    public List<RequiredItemSales> requiredItemSales;

    // Tutorial goals are evaluated by delegates, so they are never saved.
    [System.NonSerialized]
    public List<RequiredGenericFlag> requiredFlags;
    [System.NonSerialized]
    public List<RequiredGenericCount> requiredCounts;

    /// <summary>
    /// Starts with id 0 and no goals, so IsMet is false until a goal is added.
    /// </summary>
    public VictoryConditions()
    {
    }

    public VictoryConditions(int id)
    {
        this.id = id;
    }

    /// <summary>
    /// True as soon as AllRequirements yields one item; lists that exist but are empty yield
    /// nothing, so a set holding only empty lists counts as having no requirement.
    /// </summary>
    public bool hasAnyRequirement
    {
        get
        {
            foreach (Requirement r in AllRequirements())
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Yields happiness, base level and tech level, then buildings, workers, owned items,
    /// production, sales, flags and counts, skipping null fields and lists. The walk is lazy, so it
    /// reads the fields as they stand while it is being iterated.
    /// </summary>
    public IEnumerable<Requirement> AllRequirements()
    {
        if (happinessRequirement != null) yield return happinessRequirement;
        if (minBaseLevels != null) yield return minBaseLevels;
        if (techLevelRequirement != null) yield return techLevelRequirement;
        if (requiredBuildings != null) foreach (Requirement r in requiredBuildings) yield return r;
        if (requiredWorkers != null) foreach (Requirement r in requiredWorkers) yield return r;
        if (requiredOwnedItems != null) foreach (Requirement r in requiredOwnedItems) yield return r;
        if (requiredProductionCounts != null) foreach (Requirement r in requiredProductionCounts) yield return r;
        if (requiredItemSales != null) foreach (Requirement r in requiredItemSales) yield return r;
        if (requiredFlags != null) foreach (Requirement r in requiredFlags) yield return r;
        if (requiredCounts != null) foreach (Requirement r in requiredCounts) yield return r;
    }

    /// <summary>
    /// Stops at the first unmet goal in AllRequirements order, so later goals are not evaluated.
    /// any stays false only when nothing was yielded: goals [met, unmet] give false, [met, met]
    /// give true, and no goals give false.
    /// </summary>
    public bool IsMet()
    {
        bool any = false;
        foreach (Requirement r in AllRequirements())
        {
            if (!r.IsMet())
            {
                return false;
            }
            any = true;
        }
        return any;
    }

    /// <summary>
    /// Also drops the delegate-based flag and count goals and sets id back to 0.
    /// </summary>
    public void Reset()
    {
        id = 0;
        localizationKey = null;
        happinessRequirement = null;
        minBaseLevels = null;
        techLevelRequirement = null;
        requiredBuildings = null;
        requiredWorkers = null;
        requiredOwnedItems = null;
        requiredProductionCounts = null;
        requiredItemSales = null;
        requiredFlags = null;
        requiredCounts = null;
    }

    public VictoryConditions GetData()
    {
        return FileManager.DeepCopy(this);
    }

    /// <summary>
    /// Replaces every goal with a copy of the other set's goals.
    /// </summary>
    public void LoadFromData(VictoryConditions other)
    {
        // Clearing first means goals this set had but other lacks do not survive; a null other
        // leaves the set fully cleared, id 0 included.
        Reset();
        if (other == null)
        {
            return;
        }
        id = other.id;
        localizationKey = other.localizationKey;
        // Single goals are rebuilt from their required values, so this set gets requirement
        // objects of its own for these three kinds.
        if (other.happinessRequirement != null) happinessRequirement = new RequiredMinHappiness(other.happinessRequirement.requiredValue);
        if (other.minBaseLevels != null) minBaseLevels = new RequiredMinBaseLevel(other.minBaseLevels.requiredLevel);
        if (other.techLevelRequirement != null) techLevelRequirement = new RequiredTechLevel(other.techLevelRequirement.requiredLevel);
        if (other.requiredBuildings != null)
        {
            // Copying through the Set methods merges repeated types: if other lists the same
            // building type twice, with 3 and then 5, this set ends up with one entry requiring 5.
            foreach (RequiredMinBuildingCount r in other.requiredBuildings) SetBuildingCount(r.buildingType, r.numBuildingsRequired);
        }
        if (other.requiredWorkers != null)
        {
            foreach (RequiredMinWorkerCount r in other.requiredWorkers) SetWorkerCount(r.workerType, r.numRequired);
        }
        if (other.requiredOwnedItems != null)
        {
            foreach (RequiredPlayerInventory r in other.requiredOwnedItems) SetRequiredOwnedItem(r.itemType, r.count);
        }
        if (other.requiredProductionCounts != null)
        {
            foreach (RequiredProductionCount r in other.requiredProductionCounts) SetRequiredItemProduction(r.itemType, r.count);
        }
        if (other.requiredItemSales != null)
        {
            foreach (RequiredItemSales r in other.requiredItemSales) SetRequiredItemSales(r.itemType, r.count);
        }
        // Flag and count goals go into new lists, but those lists hold the same requirement
        // objects and delegates as other's.
        if (other.requiredFlags != null) requiredFlags = new List<RequiredGenericFlag>(other.requiredFlags);
        if (other.requiredCounts != null) requiredCounts = new List<RequiredGenericCount>(other.requiredCounts);
    }

    /// <summary>
    /// Copies a preset from the loaded definitions keyed by the enum's int value.
    /// </summary>
    public void LoadPreset(VictoryConditionsPreset preset)
    {
        VictoryConditions data;
        // The lookup key is the enum's int value; when it is absent, the error is logged and the
        // current goals stay as they were.
        if (Data.Instance.victoryConditions.TryGetValue((int)preset, out data))
        {
            LoadFromData(data);
        }
        else
        {
            UnityEngine.Debug.LogError("NO VICTORY CONDITIONS FOUND FOR PRESET " + preset.ToString());
        }
    }

    /// <summary>
    /// Any other property changes nothing, and the flag and count goals are never cleared here.
    /// </summary>
    public void ClearProperty(CreateGameProperty property)
    {
        switch (property)
        {
            case CreateGameProperty.VictoryConditionHappiness: happinessRequirement = null; break;
            case CreateGameProperty.VictoryConditionBaseLevel: minBaseLevels = null; break;
            case CreateGameProperty.VictoryConditionTechLevel: techLevelRequirement = null; break;
            case CreateGameProperty.VictoryConditionBuildingCount: requiredBuildings = null; break;
            case CreateGameProperty.VictoryConditionWorkerCount: requiredWorkers = null; break;
            case CreateGameProperty.VictoryConditionItemCountOwned: requiredOwnedItems = null; break;
            case CreateGameProperty.VictoryConditionItemCountProduced: requiredProductionCounts = null; break;
            case CreateGameProperty.VictoryConditionItemCountSold: requiredItemSales = null; break;
        }
    }

    /// <summary>
    /// Marks these conditions as custom while keeping every goal.
    /// </summary>
    public void SetAsCustom()
    {
        id = (int)VictoryConditionsPreset.Custom;
        localizationKey = "Custom";
    }

    public void SetTechLevelRequirement(int level)
    {
        techLevelRequirement = new RequiredTechLevel(level);
    }

    public void ClearTechLevelRequirement()
    {
        techLevelRequirement = null;
    }

    public void SetBaseLevelRequirement(int level)
    {
        minBaseLevels = new RequiredMinBaseLevel(level);
    }

    public void ClearBaseLevelRequirement()
    {
        minBaseLevels = null;
    }

    public void SetHappinessRequirement(int value)
    {
        happinessRequirement = new RequiredMinHappiness(value);
    }

    public void ClearHappinessRequirement()
    {
        happinessRequirement = null;
    }

    /// <summary>
    /// Any earlier entry for the type is removed and the new one is appended, so setting a type
    /// again moves it to the end of AllRequirements order; the list is created on first use and the
    /// count is stored as given. The four Set methods below follow the same pattern with their own
    /// list and type key.
    /// </summary>
    public void SetBuildingCount(BuildingType type, int count)
    {
        if (requiredBuildings == null) requiredBuildings = new List<RequiredMinBuildingCount>();
        requiredBuildings.RemoveAll(r => r.buildingType == type);
        requiredBuildings.Add(new RequiredMinBuildingCount(type, count));
    }

    public void SetWorkerCount(ItemType type, int count)
    {
        if (requiredWorkers == null) requiredWorkers = new List<RequiredMinWorkerCount>();
        requiredWorkers.RemoveAll(r => r.workerType == type);
        requiredWorkers.Add(new RequiredMinWorkerCount(type, count));
    }

    public void SetRequiredOwnedItem(ItemType type, int count)
    {
        if (requiredOwnedItems == null) requiredOwnedItems = new List<RequiredPlayerInventory>();
        requiredOwnedItems.RemoveAll(r => r.itemType == type);
        requiredOwnedItems.Add(new RequiredPlayerInventory(type, count));
    }

    public void SetRequiredItemProduction(ItemType type, int count)
    {
        if (requiredProductionCounts == null) requiredProductionCounts = new List<RequiredProductionCount>();
        requiredProductionCounts.RemoveAll(r => r.itemType == type);
        requiredProductionCounts.Add(new RequiredProductionCount(type, count));
    }

    public void SetRequiredItemSales(ItemType type, int count)
    {
        if (requiredItemSales == null) requiredItemSales = new List<RequiredItemSales>();
        requiredItemSales.RemoveAll(r => r.itemType == type);
        requiredItemSales.Add(new RequiredItemSales(type, count));
    }

    /// <summary>
    /// Unlike the Set methods, this method and AddRequiredCount only append: adding the same
    /// evaluation twice gives two goals, and both must be met.
    /// </summary>
    public void AddRequiredFlag(RequiredGenericFlag.EvalDelegate evaluation, EntityId imageItem, string tooltipLocalizationKey)
    {
        if (requiredFlags == null) requiredFlags = new List<RequiredGenericFlag>();
        requiredFlags.Add(new RequiredGenericFlag(evaluation, imageItem, tooltipLocalizationKey));
    }

    public void AddRequiredCount(int numRequired, RequiredGenericCount.CountDelegate count, EntityId imageItem, string tooltipLocalizationKey)
    {
        if (requiredCounts == null) requiredCounts = new List<RequiredGenericCount>();
        requiredCounts.Add(new RequiredGenericCount(numRequired, count, imageItem, tooltipLocalizationKey));
    }
}
