/*
 * Chooses which resource each map zone gets. While any entry in an ordered list of minimum supply
 * requirements is unmet and has an item usable in the zone, picks are steered toward that list;
 * otherwise a weighted pick is made from a seed based on the zone's position.
 * LoadDefaultRequirements builds the requirement list and the global weights, LoadProbabilityCache
 * narrows those weights to one terrain type, and NextResourceForZone then asks NextPriorityItem
 * for the first usable unmet requirement before falling back to the weights. Callers report placed
 * amounts through AddAssignment, and later requirement checks count against those totals.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

using Debug = UnityEngine.Debug;

public class ResourceBalancer
{
    /// <summary>
    /// Mixed list of ItemCount and ResourceList entries, kept in priority order; NextPriorityItem
    /// deletes entries once they are met, so the list shrinks until LoadDefaultRequirements
    /// rebuilds it.
    /// </summary>
    private readonly List<object> requirements;
    /// <summary>
    /// Running totals per item from AddAssignment, the only amounts that requirement checks compare
    /// against.
    /// </summary>
    private readonly ItemList assignedResources;
    /// <summary>
    /// Terrain-filtered copy of globalProbabilities; an item missing here or with a non-positive
    /// count is treated as unavailable for priority picks.
    /// </summary>
    private readonly ItemList probabilityCache;
    private readonly ItemList globalProbabilities;
    /// <summary>
    /// Scratch list rebuilt for each ResourceList check, holding each candidate item with weight 1
    /// so the random pick among candidates is even.
    /// </summary>
    private readonly ItemList optionalItemCache;

    /// <summary>
    /// Set by every constructor, so Instance refers to the most recently built balancer.
    /// </summary>
    private static ResourceBalancer _instance;
    public static ResourceBalancer Instance => _instance;

    private RepeatableRandom repeatableRandom;

    /// <summary>
    /// When set, halves count requirements and minimum base distances with integer division, e.g.
    /// Grain 75 becomes 37.
    /// </summary>
    public bool isSmallMap;

    public ResourceBalancer()
    {
        requirements = new List<object>();
        assignedResources = new ItemList();
        probabilityCache = new ItemList();
        globalProbabilities = new ItemList();
        optionalItemCache = new ItemList();
        repeatableRandom = new RepeatableRandom();
        _instance = this;
    }

    /// <summary>
    /// Leaves repeatableRandom and isSmallMap untouched; with both caches empty,
    /// NextResourceForZone returns None until the load methods run again.
    /// </summary>
    public void Clear()
    {
        requirements.Clear();
        assignedResources.Clear();
        probabilityCache.Clear();
        globalProbabilities.Clear();
        optionalItemCache.Clear();
    }

    /// <summary>
    /// The order of the Add calls is the priority order. An unmet entry with no available item in a
    /// zone is skipped, so later entries can still be chosen while earlier ones remain unmet.
    /// </summary>
    public void LoadDefaultRequirements(Dictionary<ItemType, ResourceGenData> dataRecords)
    {
        requirements.Clear();

        // Restarts the random source used for picks among list candidates from the game's
        // specified seed on every load.
        repeatableRandom = new RepeatableRandom(GameManager.Instance.specifiedRandomSeed);

        // Require a minimum of each basic resource
        requirements.Add(new ItemCount(ItemType.Wood, 20));
        // Wood appears twice as separate entries; both compare against the same assigned total, so
        // the 20 entry is met and removed before the 100 entry.
        requirements.Add(new ItemCount(ItemType.Grain, 30));
        requirements.Add(new ItemCount(ItemType.Stone, 20));
        requirements.Add(new ItemCount(ItemType.Cotton, 20));

        // Denote that a good supply of Wood, Grain, and Stone is required
        requirements.Add(new ItemCount(ItemType.Wood, 100));
        requirements.Add(new ItemCount(ItemType.Grain, 75));
        requirements.Add(new ItemCount(ItemType.Stone, 100));

        // Add a list of optional early items from which one will be selected to be prioritized
        requirements.Add(new ResourceList(false)
                .With(ItemType.Carrot, 20)
                .With(ItemType.Potato, 20)
                .With(ItemType.Tomato, 20));

        // False means meeting any single count in the list satisfies the whole entry.
        requirements.Add(new ResourceList(false)
            .With(ItemType.Apple, 20)
            .With(ItemType.Pear, 20)
            .With(ItemType.Berries, 20)
            .With(ItemType.Sugar, 30));

        // True means every count must be met; Stone here shares the Stone total with the
        // single-item entries, so assigning 100 Stone also covers this 60.
        requirements.Add(new ResourceList(true)
            .With(ItemType.Coal, 50)
            .With(ItemType.IronOre, 50)
            .With(ItemType.Stone, 60));

        requirements.Add(new ResourceList(true)
            .With(ItemType.Herb, 50)
            .With(ItemType.Cotton, 50)
            .With(ItemType.Sugar, 60));

        // Require some grain for planting
        requirements.Add(new ItemCount(ItemType.Grain, 200));

        // Item lists for Seed Catalog
        requirements.Add(new ResourceList(true)
            .With(ItemType.Carrot, 50)
            .With(ItemType.Potato, 50)
            .With(ItemType.Tomato, 50));

        requirements.Add(new ResourceList(true)
            .With(ItemType.Apple, 50)
            .With(ItemType.Pear, 50)
            .With(ItemType.Berries, 50));

        requirements.Add(new ResourceList(true)
            .With(ItemType.CactusFruit, 50)
            .With(ItemType.DragonFruit, 50));
        
        requirements.Add(new ResourceList(true)
            .With(ItemType.Coal, 100)
            .With(ItemType.IronOre, 100)
            .With(ItemType.Mana, 100)
            .With(ItemType.GoldOre, 5));
        
        requirements.Add(new ResourceList(true)
            .With(ItemType.GemRed, 10)
            .With(ItemType.GemYellow, 10)
            .With(ItemType.GemAqua, 10)
            .With(ItemType.GemPurple, 10));

        requirements.Add(new ResourceList(true)
            .With(ItemType.Coal, 250)
            .With(ItemType.IronOre, 250)
            .With(ItemType.Mana, 250)
            .With(ItemType.Stone, 250));
        
        requirements.Add(new ResourceList(true)
            .With(ItemType.GemRed, 100)
            .With(ItemType.GemYellow, 100)
            .With(ItemType.GemAqua, 100)
            .With(ItemType.GemPurple, 100));

        // Needs all eighteen counts at once, so on a small map the halved amounts apply, e.g. Coal
        // 500 becomes 250.
        requirements.Add(new ResourceList(true)
            .With(ItemType.Coal, 500)
            .With(ItemType.IronOre, 500)
            .With(ItemType.GoldOre, 50)
            .With(ItemType.Mana, 500)
            .With(ItemType.Stone, 500)
            .With(ItemType.Wood, 500)
            .With(ItemType.Grain, 500)
            .With(ItemType.Carrot, 100)
            .With(ItemType.Potato, 100)
            .With(ItemType.Tomato, 100)
            .With(ItemType.Apple, 50)
            .With(ItemType.Pear, 50)
            .With(ItemType.Berries, 100)
            .With(ItemType.Herb, 100)
            .With(ItemType.Sugar, 100)
            .With(ItemType.Cotton, 100)
            .With(ItemType.CactusFruit, 100)
            .With(ItemType.DragonFruit, 100));
            

        // Resource scores are the chance that they will be placed in neighboring bases/zones
        var probabilities = globalProbabilities;
        // Cleared before refilling so repeated loads don't add to previous weights; the values act
        // as relative weights for the zone picks.
        probabilities.Clear();

        probabilities.AddItem(ItemType.Wood, 100);
        probabilities.AddItem(ItemType.Grain, 100);
        probabilities.AddItem(ItemType.Stone, 100);
        probabilities.AddItem(ItemType.Cotton, 100);

        probabilities.AddItem(ItemType.Apple, 50);
        probabilities.AddItem(ItemType.Pear, 50);
        probabilities.AddItem(ItemType.Berries, 50);

        probabilities.AddItem(ItemType.Carrot, 75);
        probabilities.AddItem(ItemType.Potato, 75);
        probabilities.AddItem(ItemType.Tomato, 75);

        probabilities.AddItem(ItemType.Coal, 80);
        probabilities.AddItem(ItemType.IronOre, 80);
        probabilities.AddItem(ItemType.Sugar, 50);
        probabilities.AddItem(ItemType.Herb, 50);
        probabilities.AddItem(ItemType.Mana, 80);
        probabilities.AddItem(ItemType.GoldOre, 25);
        probabilities.AddItem(ItemType.GemRed, 25);
        probabilities.AddItem(ItemType.GemYellow, 25);
        probabilities.AddItem(ItemType.GemAqua, 25);
        probabilities.AddItem(ItemType.GemPurple, 25);

        probabilities.AddItem(ItemType.CactusFruit, 50);
        probabilities.AddItem(ItemType.DragonFruit, 50);
    }

    /// <summary>
    /// Must run after LoadDefaultRequirements has filled globalProbabilities and before zones are
    /// assigned for this terrain; any removals made by RemoveFromProbabilities are undone here.
    /// </summary>
    public void LoadProbabilityCache(TerrainType textureType)
    {
        probabilityCache.Clear();

        foreach (var pent in globalProbabilities.items)
        {
            if (Item.IsTerrainCompatibile(textureType, pent.Key))
            {
                probabilityCache.AddItem(pent.Key, pent.Value);
            }
        }
    }

    /// <summary>
    /// Returns None when the terrain cache is empty. With testPriority, a priority item wins;
    /// otherwise, or when none qualifies, the pick comes from the cache weights.
    /// </summary>
    public ItemType NextResourceForZone(MapZone zone, bool testPriority)
    {
        if (probabilityCache.Count() == 0)
            return ItemType.None;

        if (testPriority)
        {
            ItemType priorityItem = NextPriorityItem(zone);

            if (priorityItem != ItemType.None)
            {
                return priorityItem;
            }
        }

        // The noise is derived only from the zone origin's x and z, so the same zone position
        // gives the same weighted pick for the same cache.
        int noise = GameUtility.GetWhiteNoise(zone.origin.x, zone.origin.z);
        return probabilityCache.SequentialFromProbabilities(noise);
    }

    /// <summary>
    /// Compares the assigned total with the needed count, halved on small maps: Stone 20 on a small
    /// map is met at 10 assigned.
    /// </summary>
    private bool HasSufficientResources(ItemCount c)
    {
        var requirement = isSmallMap ? (c.count / 2) : c.count;
        return (assignedResources.Count(c.itemType) >= requirement);
    }

    /// <summary>
    /// An ItemCount needs its own count; a ResourceList needs all of its counts or any one of them,
    /// depending on requireAll.
    /// </summary>
    private bool IsRequirementMet(System.Object r)
    {
        if (r is ItemCount ic)
        {
            return HasSufficientResources(ic);
        }

        var rl = r as ResourceList;

        if (rl != null)
        {
            if (rl.requireAll)
            {
                foreach (var c in rl.itemCounts)
                {
                    if (!HasSufficientResources(c))
                        return false;
                }

                return true;
            }

            foreach (var c in rl.itemCounts)
            {
                if (HasSufficientResources(c))
                    return true;
            }

            return false;
        }

        // An unknown entry type counts as unmet, so it stays in the list and this error repeats on
        // every later scan.
        Debug.LogError("Encountered unexpected requirement type " + r);
        return false;
    }

    [Conditional("UNITY_EDITORx")]
    public void Log(string s)
    {
        Debug.Log("RESOURCE BALANCER: " + s);
    }

    /// <summary>
    /// Walks the requirements front to back, removing met entries and returning the first item
    /// offered by an unmet entry that has something available in this zone.
    /// </summary>
    private ItemType NextPriorityItem(MapZone zone)
    {
        int index = 0;

        while (index < requirements.Count)
        {
            var requirement = requirements[index];

            if (IsRequirementMet(requirement))
            {
                // Not incrementing index after RemoveAt is deliberate: the next entry has shifted
                // into this slot and would otherwise be skipped.
                requirements.RemoveAt(index);
                continue;
            }

            if (IsPriorityAndAvailable(requirement, zone, out var itemType))
            {
                if (itemType != ItemType.None)
                    return itemType;
            }

            index++;
        }

        return ItemType.None;
    }

    /// <summary>
    /// An item qualifies only if it is in the terrain cache and, when the map has a base region,
    /// the zone is at least the item's minimum distance from the origin.
    /// </summary>
    private bool IsItemAvailable(ItemType itemType, MapZone zone)
    {
        if (probabilityCache.Count(itemType) <= 0)
            return false;

        if (BlockManager.Instance.cachedResourceConfig.TryGetValue(
            itemType,
            out var resourceGenData)
        )
        {
            // Halved on small maps: a minimum distance of 10 becomes 5, so a zone at distance 4 is
            // rejected and one at distance 5 is accepted.
            int distanceRequirement = isSmallMap ? (resourceGenData.minDistanceFromBase / 2) : resourceGenData.minDistanceFromBase;

            if (BlockManager.Instance.cachedMapGenSettings.generateMapWithBaseRegion
                && zone.distanceFromOrigin < distanceRequirement)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Reports the item this requirement would place in the zone. Single counts offer their item;
    /// lists offer an even random choice among candidate items, and priorityItem stays None when
    /// there is none.
    /// </summary>
    private bool IsPriorityAndAvailable(System.Object requirement, MapZone zone, out ItemType priorityItem)
    {
        priorityItem = ItemType.None;

        if (requirement is ItemCount ic)
        {
            if (IsItemAvailable(ic.itemType, zone))
            {
                priorityItem = ic.itemType;
                return true;
            }

            // No available item found
            return false;
        }

        var rl = requirement as ResourceList;

        if (rl != null)
        {
            optionalItemCache.Clear();

            // For lists that need every count, only items still below their count are candidates,
            // so already-satisfied members don't take priority picks.
            if (rl.requireAll)
            {
                foreach (var c in rl.itemCounts)
                {
                    if (IsItemAvailable(c.itemType, zone)
                        && !HasSufficientResources(c))
                    {
                        optionalItemCache.AddItem(c.itemType, 1);
                    }
                }
            }
            else
            {
                // For any-of lists, every available member is a candidate, even those already
                // satisfied; in practice a satisfied member would already have caused the entry to
                // be removed as met.
                foreach (var c in rl.itemCounts)
                {
                    if (IsItemAvailable(c.itemType, zone))
                    {
                        optionalItemCache.AddItem(c.itemType, 1);
                    }
                }
            }

            // Draws from repeatableRandom, so the choice depends on how many random draws were
            // made since the last reseed.
            priorityItem = optionalItemCache.RandomFromProbabilities(repeatableRandom);
            return (priorityItem != ItemType.None);
        }

        Debug.LogError("Encountered unexpected requirement type " + requirement);
        return false;
    }

    /// <summary>
    /// Totals accumulate here and are never cleared except by Clear, so each reported placement
    /// counts toward every requirement that uses that item.
    /// </summary>
    public void AddAssignment(ItemType itemType, int count)
    {
        assignedResources.AddItem(itemType, count);
    }

    /// <summary>
    /// Removes the item from the current terrain pool only; the next LoadProbabilityCache restores
    /// it from globalProbabilities.
    /// </summary>
    public void RemoveFromProbabilities(ItemType itemType)
    {
        probabilityCache.RemoveAll(itemType);
    }

    public void PrintAssigned()
    {
        foreach (var pair in assignedResources.items)
        {
        }
    }
}
