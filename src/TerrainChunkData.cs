/*
 * Snapshots one terrain chunk for saving and writes it back to its TerrainContainer on load. The
 * constructor packs the heightmap and the grass-and-planting grid into Base64 byte strings and
 * keeps references to the chunk's resource maps. RestoreTerrain unpacks the heightmap and hands
 * the maps back, while LoadDetail unpacks the grass and planting values separately. Both find the
 * container by chunkCoord and return if none exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TerrainChunkData {
	public int[] chunkCoord;
	public string columnDataString;
	public string detailDataString;
	public bool hasFullResourceMap;
	/// <summary>
	/// These map fields are kept out of default serialization; TerrainChunkDataConverter writes
	/// them instead.
	/// </summary>
	[NonSerialized]
	public Dictionary<Coord,ItemType> resourceMap;
	[NonSerialized]
	public Dictionary<Coord,ItemType> miningMap;
	[NonSerialized]
	public Dictionary<Coord,ItemType> affinityMap;
	[NonSerialized]
	public HashSet<Coord> testedMap;
	[NonSerialized]
	public Dictionary<Coord,int> affinityGrowthMap;
	public TerrainChunkData () { }

	public TerrainChunkData (TerrainContainer container) {
		chunkCoord = new int[]{container.coord.x,container.coord.z};
		affinityMap = container.affinityMap;
		affinityGrowthMap = container.affinityGrowthMap;
		hasFullResourceMap = container.hasFullResourceMap;
		// Purchased chunks save no resource or mining map, and the tested set is dropped once the
		// chunk is purchased or fully mapped.
		if (container.isPurchased) {
			resourceMap = null;
			miningMap = null;
		} else {
			resourceMap = container.resourceMap;
			miningMap = container.miningMap;
		}
		if (container.isPurchased || hasFullResourceMap) {
			testedMap = null;
		} else {
			testedMap = container.testedMap;
		}
		int terrainSize = TerrainManager.terrainSize;
		// Heights are sampled at (terrainSize + 1) squared points. With terrainSize 64 that is
		// 4225 bytes, and point i = 2, j = 1 lands at index 1 * 65 + 2 = 67.
		byte[] columnCondenser = new byte[(terrainSize + 1) * (terrainSize + 1)];
		for (int i = 0; i <= terrainSize; i++) {
			for (int j = 0; j <= terrainSize; j++) {
				int index = (j * (terrainSize + 1)) + i;
				columnCondenser [index] = container.heightmapCondensed [i, j];
			}
		}
		columnDataString = Convert.ToBase64String (columnCondenser);
		byte[] detailCondenser = new byte[terrainSize * terrainSize];
		int layer = 0;
		int[,] detailMap = container.terrain.terrainData.GetDetailLayer (0, 0, terrainSize, terrainSize, layer);
		for (int x = 0; x < terrainSize; x++) {
			for (int z = 0; z < terrainSize; z++) {
				int index = ((z * terrainSize) + x);
				int grassChunkValue = detailMap [x, z];
				//planting level
				int planting = container.terrainTypeArray[x,z];
				// The low 4 bits hold the grass detail amount and the high 4 bits the planting
				// level, so each must stay below 16; grass 3 with planting 2 packs to 3 | 32 = 35.
				grassChunkValue |= planting << 4;
				detailCondenser [index] = (byte)grassChunkValue;
			}
		}
		detailDataString = Convert.ToBase64String (detailCondenser);
	}

	public Coord GetRestoredCoord() {
		return new Coord (chunkCoord [0], chunkCoord [1]);
	}

	public void RestoreTerrain () {
		Coord restoredCoord = GetRestoredCoord ();
		TerrainContainer container = TerrainManager.Instance.TerrainForCoord (restoredCoord);
		if (container == null) {
			Debug.LogError ("No container found at coord " + restoredCoord);
			return;
		}

		int terrainSize = TerrainManager.terrainSize;
		byte[] columnDecondenser = Convert.FromBase64String (columnDataString);
		for (int i = 0; i <= terrainSize; i++) {
			for (int j = 0; j <= terrainSize; j++) {
				int index = (j * (terrainSize + 1)) + i;
				byte tinyHeight = columnDecondenser [index];
				container.heightmapCondensed [i, j] = tinyHeight;
			}
		}
		// Runs only after every condensed height has been written, so it works on the complete
		// grid.
		container.FinalizeHeightmapData ();
		
		container.miningMap = miningMap;
		container.resourceMap = resourceMap;
		container.affinityMap = affinityMap;
		container.affinityGrowthMap = affinityGrowthMap;
		// A null tested set leaves the container's current one in place, while the other maps are
		// replaced even when they are null.
		if (testedMap != null) {
			container.testedMap = testedMap;
		}
		container.hasFullResourceMap = hasFullResourceMap;

	}

	public void LoadDetail () {
		int terrainSize = TerrainManager.terrainSize;
		Coord restoredCoord = GetRestoredCoord ();
		TerrainContainer container = TerrainManager.Instance.TerrainForCoord (restoredCoord);
		if (container == null) {
			return;
		}
		if (detailDataString == null) {
			return;
		} else {
			byte[] detailDecondenser = Convert.FromBase64String (detailDataString);
			for (int x = 0; x < terrainSize; x++) {
				for (int z = 0; z < terrainSize; z++) {
					int index = ((z * terrainSize) + x);
					byte detailAndPlantingVal = detailDecondenser [index];
					// Reverses the packing in the constructor: 35 gives grass 35 % 16 = 3 and
					// planting 35 >> 4 = 2.
					int grassModeled = detailAndPlantingVal % 16;
					container.grassAmountArray [x, z] = grassModeled;
					int planting = detailAndPlantingVal >> 4;
					container.terrainTypeArray[x,z] = (byte)planting;
				}
			}
		}
	}
}
