/*
 * Squares the input height while keeping its sign, so -3 becomes -9 and 0.5 becomes 0.25. The None
 * blend makes the result replace the input.
 */
using UnityEngine;

public class TerrainGenFunctionEaseSquare : TerrainGenFunction
{
	public static TerrainGenFunctionEaseSquare CreateEaseSquare()
	{
		TerrainGenFunctionEaseSquare terrainGenFunctionEaseSquare = new TerrainGenFunctionEaseSquare();
		terrainGenFunctionEaseSquare.Init();
		terrainGenFunctionEaseSquare.functionType = TerrainFunctionType.EaseSquare;
		terrainGenFunctionEaseSquare.blend = TerrainGenBlend.None;
		terrainGenFunctionEaseSquare.displayName = TextDisplay.GetLabel(terrainGenFunctionEaseSquare.functionType);
		return terrainGenFunctionEaseSquare;
	}

	protected override void PerformProcess(BiomeProcessResult input)
	{
		// The sign is taken separately because squaring drops it.
		float num = (input.height >= 0f) ? 1f : -1f;
		float p = Mathf.Pow(input.height, 2f) * num;
		this.processResult.height = p;
	}
}
