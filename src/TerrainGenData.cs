/*
 * Captures the world generation setup, meaning resource generation records and biomes, for saving,
 * and pushes it back into the game managers on load. StoreCurrentGameState appends from
 * BlockManager and the map settings, so it expects empty lists. PushToGameState upgrades old
 * resource records by version and refills the resource config. It then rebuilds the biome list and
 * the primary biome from the stored data.
 */
using FullSerializer;
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TerrainGenData {
	public List<ResourceGenData> resourceGenRecords;
	public String terrainGenFunctionString;
	public List<BiomeData> biomes;
	public BiomeData optionalPrimaryBiome;
	public int primaryBiomeIndex;

	public TerrainGenData () {
		resourceGenRecords = new List<ResourceGenData> ();
		biomes = new List<BiomeData> ();
	}

	public void StoreCurrentGameState () {
		BlockManager blockManager = BlockManager.Instance;
		GameManager manager = GameManager.Instance;

		foreach (KeyValuePair<ItemType, ResourceGenData> resourceEntry in blockManager.cachedResourceConfig) {
			resourceGenRecords.Add (resourceEntry.Value);
		}
		primaryBiomeIndex = manager.mapGenSettings.primaryBiomeIndex;
		foreach (var biomeType in GameManager.Instance.mapGenSettings.availableBiomes) {
			var biomeData = BiomeData.LoadFromBiome (biomeType);
			biomes.Add (biomeData);
		}
		if (manager.mapGenSettings.primaryBiome != null) {
			optionalPrimaryBiome = BiomeData.LoadFromBiome (manager.mapGenSettings.primaryBiome);
		} else {
			optionalPrimaryBiome = null;
		}
	}

	public void PushToGameState () {
		BlockManager blockManager = BlockManager.Instance;
		GameManager manager = GameManager.Instance;

		// A saved record overwrites any config entry for the same item type.
		foreach (var genData in resourceGenRecords) {
			blockManager.cachedResourceConfig [genData.itemType] = genData;
			genData.CalcDerivedFlags ();
			// Version 0 records take their capacity from the default resource definition, or 100
			// when there is none.
			if (genData.version == 0) {
				var genDef = Data.Instance.DefaultResourceDef (genData.itemType);
				if (genDef != null) {
					genData.capacity = genDef.capacity;
				} else {
					genData.capacity = 100;
				}
			}
			// raise the old grain yield of 5 to 10
			if (genData.version < 2 && genData.itemType == ItemType.Grain) {
				if (genData.yield == 5) {
					genData.yield = 10;
				}
			}
			// A zero yield falls back to the default definition's yield, or to 20 when there is no
			// definition.
			if (genData.yield == 0) {
				var genDef = Data.Instance.DefaultResourceDef (genData.itemType);
				if (genDef != null) {
					genData.yield = genDef.yield;
				} else {
					genData.yield = 20;
				}
			}
		}
		blockManager.AddMissingGenData ();
		blockManager.LoadGenDataReferences ();

		ResourceBalancer.Instance.LoadDefaultRequirements (blockManager.cachedResourceConfig);

		// Available biomes and the biome index cache are cleared before rebuilding, so no biome
		// from the previous map remains.
		GameManager.Instance.mapGenSettings.availableBiomes.Clear ();
		blockManager.biomeIndexCache.Clear ();

		manager.mapGenSettings.primaryBiome = null;
		manager.mapGenSettings.primaryBiomeIndex = primaryBiomeIndex;

		fsSerializer serializer = new fsSerializer ();
		if (biomes != null) {
			foreach (var biomeData in biomes) {
				Biome newBiome;
				// A dataString other than null or the JSON text "null" holds a serialized
				// TerrainGenFunctionStack; otherwise the biome is rebuilt through RestoredBiome.
				if (biomeData.dataString != null && biomeData.dataString != "null") {
					fsData sourceData = fsJsonParser.Parse (biomeData.dataString);
					object storeParam = null;
					serializer.TryDeserialize (sourceData, typeof(TerrainGenFunctionStack), ref storeParam);
					newBiome = new Biome ((TerrainGenFunctionStack)storeParam);
				} else {
					newBiome = biomeData.RestoredBiome ();
				}
				// Biomes without a function stack are logged and left out of availableBiomes.
				if (newBiome.genFunction == null) {
					Debug.LogError ("Got null function stack");
				} else {
					newBiome.genFunction.CacheCalculations ();
					GameManager.Instance.mapGenSettings.availableBiomes.Add (newBiome);
				}
			}
		}
		// optionalPrimaryBiome takes precedence, and terrainGenFunctionString is read only when it
		// is absent. A primary biome built from that string sets primaryBiomeIndex to -1.
		if (optionalPrimaryBiome != null) {
			manager.mapGenSettings.primaryBiome = optionalPrimaryBiome.RestoredBiome ();
		} else if (terrainGenFunctionString != null && terrainGenFunctionString != "null") {
			fsData jsonData = fsJsonParser.Parse (terrainGenFunctionString);
			object deserParam = null;
			var success = serializer.TryDeserialize (jsonData, typeof(TerrainGenFunctionStack), ref deserParam);
			if (success.Succeeded) {
				var terrainGenFunctionStack = (TerrainGenFunctionStack)deserParam;
				terrainGenFunctionStack.CacheCalculations ();
				Biome newBiome = new Biome (terrainGenFunctionStack);
				manager.mapGenSettings.primaryBiome = newBiome;
				manager.mapGenSettings.primaryBiomeIndex = -1;
			}
		}
	}
}
