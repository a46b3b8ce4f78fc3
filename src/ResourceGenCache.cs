/*
 * Holds the item, its generation data, a sample position and two noise scales, and samples Unity
 * Perlin noise at that position with two separate offset pairs from the generation data.
 */
using UnityEngine;

public class ResourceGenCache
{
    public ItemType itemType;
    public int x;
    public int y;
    public int z;
    public float noiseThresholdAdjustment;
    public float scale;
    public float secondaryScale;
    public ResourceGenData resourceGenData;

    public TerrainType terrainType;

    public void Load(ItemType t, ResourceGenData genData)
    {
        itemType = t;
        resourceGenData = genData;
    }

    public float GetNoiseFloat()
    {
        // The offset is multiplied by scale and then divided by it again, so the sample point is
        // x/scale + offsetX: x 100, scale 50 and offset 3 give 5. The offset therefore shifts the
        // pattern by the same amount whatever the scale, which must be nonzero.
        var offsetX = resourceGenData.offsetX * scale;
        var offsetZ = resourceGenData.offsetZ * scale;
        return Mathf.PerlinNoise((x + offsetX) / scale, (z + offsetZ) / scale);
    }

    public float GetSecondaryNoiseFloat()
    {
        // Same calculation as GetNoiseFloat, using the second offset pair and secondaryScale, so
        // the two patterns are not aligned.
        var offsetX = resourceGenData.offsetX2 * secondaryScale;
        var offsetZ = resourceGenData.offsetZ2 * secondaryScale;
        return Mathf.PerlinNoise((x + offsetX) / secondaryScale, (z + offsetZ) / secondaryScale);
    }
}
