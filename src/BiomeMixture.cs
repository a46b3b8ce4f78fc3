/*
 * Holds one biome's share at a sample point: index, raw and normalized amounts, height and
 * distance. Clear zeroes it all for reuse.
 */
using System;
using UnityEngine;


using Random = UnityEngine.Random;

[Serializable]
public class BiomeMixture
{
    public int biomeIndex;
    public float normalizedAmount;

    public float rawAmount;
    public float rawHeight;
    public float distance;

    public void Clear()
    {
        biomeIndex = 0;
        normalizedAmount = 0f;
        rawAmount = 0f;
        rawHeight = 0f;
        distance = 0f;
    }

    public override string ToString()
    {
        // Formats as index, raw amount and normalized amount joined by colons, for example
        // "2:0.5:0.25".
        return biomeIndex.ToString() + ":" + rawAmount.ToString() + ":" + normalizedAmount.ToString();
    }
}
