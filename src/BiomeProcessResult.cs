/*
 * Carries per-point biome processing output, with Clear resetting every field so an instance can
 * be reused.
 */
using System;
using UnityEngine;

using Random = UnityEngine.Random;

public class BiomeProcessResult
{
    public float x;
    public float z;
    public float height;
    public float maskValue;
    public TerrainGenPattern terrainGenPattern;

    public void Clear()
    {
        x = 0f;
        z = 0f;
        height = 0f;
        maskValue = 0f;
        // The pattern resets to None rather than to an arbitrary default, so a cleared result
        // carries no terrain choice.
        terrainGenPattern = TerrainGenPattern.None;
    }
}
