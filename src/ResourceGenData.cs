/*
 * Describes how a resource is placed during map generation. ResourceGenBase holds the tuning
 * shared with other generation types and a terrain adjustment table. ResourceGenData adds noise
 * offsets, thresholds and derived values. Construction from a ResourceGenDef copies the base
 * fields, derives terrain compatibility flags and patch radii, and converts percentage thresholds
 * to fractions. RandomizeOffset then draws the noise offsets from a caller-supplied generator.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResourceGenBase
{
    public ItemType itemType;
    public int capacity;
    public int density;
    public int inverseThreshold;
    public bool affinityOnly;
    public float scale;
    public float secondaryScale;
    public int minDistanceFromBase;
    public int patchSize;
    public int minMapAmount;
    public int yield;
    /// <summary>
    /// Per-terrain adjustment values, created lazily by AddAdjustment and keyed with
    /// TerrainTextureEqualityComparer.
    /// </summary>
    public Dictionary<TerrainType, float> terrainAdjustments;

    /// <summary>
    /// Copies scalar fields and merges the other object's adjustments into this one: an existing
    /// entry for the same terrain is overwritten, and other entries already here are kept.
    /// </summary>
    protected void CopyDataFrom(ResourceGenBase other)
    {
        itemType = other.itemType;
        scale = other.scale;
        secondaryScale = other.secondaryScale;
        capacity = other.capacity;
        yield = other.yield;
        density = other.density;
        inverseThreshold = other.inverseThreshold;
        affinityOnly = other.affinityOnly;
        minDistanceFromBase = other.minDistanceFromBase;
        minMapAmount = other.minMapAmount;
        patchSize = other.patchSize;
        if (other.terrainAdjustments != null)
        {
            foreach (KeyValuePair<TerrainType, float> kvp in other.terrainAdjustments)
            {
                AddAdjustment(kvp.Key, kvp.Value);
            }
        }
    }

    public void AddAdjustment(TerrainType terrainType, float adjustment)
    {
        if (terrainAdjustments == null)
        {
            terrainAdjustments =
                new Dictionary<TerrainType, float>(new TerrainTextureEqualityComparer());
        }

        terrainAdjustments[terrainType] = adjustment;
    }
}

public class ResourceGenData : ResourceGenBase
{
    public float offsetX;
    public float offsetZ;
    public float threshold;
    public float offsetX2;
    public float offsetZ2;
    public float secondaryThreshold;
    public int version;

    /// <summary>
    /// Bitmask of terrain kinds this resource may appear on, filled by CalcDerivedFlags.
    /// </summary>
    public int terrainCompatibilityFlags;

    //block size from the center that a placed resource entity should consider claiming this resource supply
    public int preferredPatchRadius;
    public int maximumPatchRadius;

    public ResourceGenData()
    {
    }

    /// <summary>
    /// Rebuilds the mask from zero. Fish sets only flag 5. For other items, flags 0 and 2 are set
    /// unless the item is CactusFruit, flag 3 marks mine outputs, and flags 1 and 4 mark mine
    /// outputs or CactusFruit.
    /// </summary>
    public void CalcDerivedFlags()
    {
        terrainCompatibilityFlags = 0;
        if (itemType == ItemType.Fish)
        {
            GameUtility.SetFlag(ref terrainCompatibilityFlags, 5);
        }
        else
        {
            GameUtility.SetFlag(ref terrainCompatibilityFlags, 0,
                itemType != ItemType.CactusFruit);
            GameUtility.SetFlag(ref terrainCompatibilityFlags, 2,
                itemType != ItemType.CactusFruit);
            GameUtility.SetFlag(ref terrainCompatibilityFlags, 1,
                Item.MatchesFilterCache(itemType, ItemType.FilterMineOutput) || itemType == ItemType.CactusFruit);
            GameUtility.SetFlag(ref terrainCompatibilityFlags, 3,
                Item.MatchesFilterCache(itemType, ItemType.FilterMineOutput));
            GameUtility.SetFlag(ref terrainCompatibilityFlags, 4,
                Item.MatchesFilterCache(itemType, ItemType.FilterMineOutput) || itemType == ItemType.CactusFruit);
        }

        // Example: patchSize 20 gives sqrt about 4.47, so the preferred radius is 4 and the
        // maximum radius is 8.
        preferredPatchRadius = Mathf.RoundToInt(Mathf.Sqrt(patchSize));
        maximumPatchRadius = preferredPatchRadius * 2;
    }

    public ResourceGenData(ResourceGenDef def)
    {
        // CalcDerivedFlags reads itemType and patchSize, so it must run after CopyDataFrom.
        CopyDataFrom(def);
        CalcDerivedFlags();
        // Converts percentages to fractions. Example: inverseThreshold 30 gives threshold 0.7, and
        // secondaryThreshold 40 gives 0.4.
        threshold = (100 - def.inverseThreshold) / 100f;
        secondaryThreshold = (def.secondaryThreshold) / 100f;
        // Offsets start at zero until RandomizeOffset is called.
        offsetX = 0;
        offsetZ = 0;
        offsetX2 = 0;
        offsetZ2 = 0;
    }

    /// <summary>
    /// Draws four values in the fixed order X, Z, X2, Z2, each in the range [rngMin, rngMax) with
    /// the upper bound excluded. Reusing the same generator state therefore reproduces the same
    /// offsets.
    /// </summary>
    public void RandomizeOffset(System.Random persistentRandom)
    {
        Vector2 offset = new Vector2(
            persistentRandom.Next(Data.rngMin, Data.rngMax),
            persistentRandom.Next(Data.rngMin, Data.rngMax));
        offsetX = offset.x;
        offsetZ = offset.y;
        Vector2 offset2 = new Vector2(
            persistentRandom.Next(Data.rngMin, Data.rngMax),
            persistentRandom.Next(Data.rngMin, Data.rngMax));
        offsetX2 = offset2.x;
        offsetZ2 = offset2.y;
    }
}
