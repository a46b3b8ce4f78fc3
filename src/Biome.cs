/*
 * Describes one terrain biome: its generation function stack, source, id and per-resource
 * adjustments. GetResourceAdjustment turns those stored integers into fractional modifiers.
 */
using System.Collections.Generic;
using UnityEngine;


public class Biome
{
    public int id;

    public FileSource fileSource;

    public TerrainGenFunctionStack genFunction;

    public Dictionary<ItemType, int> resourceAdjustments;

    public bool isEmpty;

    public TerrainGenPattern legacyOverrideTerrain;

    public Biome()
    {
        // Both constructors build the adjustments dictionary with the shared comparer, so every
        // lookup goes through the same ItemType equality.
        resourceAdjustments = new Dictionary<ItemType, int>(GameUtility.SharedEqualityComparer);
        isEmpty = false;
    }

    public Biome(TerrainGenFunctionStack sourceFunction)
    {
        isEmpty = false;
        resourceAdjustments = new Dictionary<ItemType, int>(GameUtility.SharedEqualityComparer);
        genFunction = sourceFunction;
    }

    public float GetResourceAdjustment(ItemType t)
    {
        int val;
        if (resourceAdjustments.TryGetValue(t, out val))
        {
            // Stored integers act as negated percentages: a stored 25 returns -0.25, a stored -10
            // returns 0.1, and a missing type returns 0.
            return val * -0.01f;
        }

        return 0f;
    }

    public override string ToString()
    {
        // Without a generation function the biome prints as "Empty".
        if (null != genFunction)
        {
            return string.Format("{0} (id:{1})", genFunction.displayName, id);
        }

        return "Empty";
    }

    public void PrintDebug()
    {
        // Requires genFunction to be set; the parameterless constructor leaves it null.
        genFunction.Print();
    }
}
