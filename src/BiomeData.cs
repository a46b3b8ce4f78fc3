/*
 * Copies a biome's fields into this serializable form and back. LoadFromBiome turns the terrain
 * function stack into compressed JSON with FullSerializer, and RestoredBiome parses it back. A
 * failure in either direction is logged and the function is left out rather than stopping the save
 * or load.
 */
using System;
using System.Collections.Generic;
using FullSerializer;
using UnityEngine;

/// <summary>
/// The saved form of a biome: its function stack as JSON in dataString and its plain fields.
/// Restoring always builds new objects, so a restored biome shares nothing with its source.
/// </summary>
[Serializable]
public class BiomeData
{
    public string dataString;
    public Dictionary<ItemType, int> resourceAdjustments;
    public bool isEmpty;
    public TerrainGenPattern legacyOverrideTerrain;

    public static BiomeData LoadFromBiome(Biome biome)
    {
        BiomeData data = new BiomeData();
        data.isEmpty = biome.isEmpty;
        data.legacyOverrideTerrain = biome.legacyOverrideTerrain;
        // A new dictionary is made, so later edits to the live biome's adjustments do not change
        // the saved data.
        data.resourceAdjustments = new Dictionary<ItemType, int>(biome.resourceAdjustments);
        if (biome.genFunction != null)
        {
            fsSerializer serializer = new fsSerializer();
            fsResult result = serializer.TrySerialize(typeof(TerrainGenFunctionStack), biome.genFunction, out fsData json);
            if (result.Succeeded)
            {
                data.dataString = fsJsonPrinter.CompressedJson(json);
            }
            else
            {
                // dataString stays null here, so RestoredBiome later gives a biome with no
                // function.
                Debug.LogError("Could not store biome function " + biome.genFunction.displayName);
            }
        }
        return data;
    }

    /// <summary>
    /// A biome without a readable stack comes back with no function.
    /// </summary>
    public Biome RestoredBiome()
    {
        TerrainGenFunctionStack stack = null;
        // A string of "null" holds no stack, so it is treated like an empty one and not parsed.
        if (!string.IsNullOrEmpty(dataString) && dataString != "null")
        {
            fsSerializer serializer = new fsSerializer();
            object deserialized = null;
            fsResult result = serializer.TryDeserialize(fsJsonParser.Parse(dataString), typeof(TerrainGenFunctionStack), ref deserialized);
            if (result.Succeeded)
            {
                stack = (TerrainGenFunctionStack)deserialized;
                // The stack's cached values are worked out before the new biome uses it.
                stack.CacheCalculations();
            }
            else
            {
                Debug.LogError("Could not read biome function");
            }
        }
        Biome biome = stack != null ? new Biome(stack) : new Biome();
        biome.isEmpty = isEmpty;
        biome.legacyOverrideTerrain = legacyOverrideTerrain;
        // Entries are written one by one into the new biome's own dictionary, so any key not saved
        // keeps its default value.
        if (resourceAdjustments != null)
        {
            foreach (KeyValuePair<ItemType, int> kv in resourceAdjustments)
            {
                biome.resourceAdjustments[kv.Key] = kv.Value;
            }
        }
        return biome;
    }
}
