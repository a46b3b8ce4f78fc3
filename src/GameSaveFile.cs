/*
 * Holds paused state and camera placement for a save, and can reset terrain generation to an empty
 * map.
 */
using UnityEngine;

[System.Serializable]
public class GameSaveFile
{
	public bool isPaused;

	public TransformData cameraTransform;

	public float cameraElevation;

	public float cameraZoom;

	public float cameraRotation;

	public string controllerCursorGridPosString;

	protected GameManager gm => GameManager.Instance;

	protected BlockManager bm => BlockManager.Instance;

	/// <summary>
	/// Uses an empty biome, then clears resource zones before reloading the first resource
	/// configuration with the block manager's seed, and turns terrain purchases off.
	/// </summary>
	protected void InitDefaultTerrainGenData()
	{
		Biome biome = new Biome();
		biome.isEmpty = true;
		biome.genFunction = TerrainGenFunctionLoader.GetStackEmpty();
		biome.genFunction.CacheCalculations();
		gm.mapGenSettings.primaryBiome = biome;
		gm.mapGenSettings.primaryBiomeIndex = -1;
		BlockManager.Instance.ClearResourceZoneData();
		ResourceConfig.RandomizeAndLoad(Data.Instance.resourceConfigurations[0].resourceGenRecords, bm.cachedResourceConfig, bm.randomSeed);
		gm.allowTerrainPurchases = false;
	}
}
