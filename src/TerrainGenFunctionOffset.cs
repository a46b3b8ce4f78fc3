using UnityEngine;

/// <summary>
/// Raises the input by the offset; the base class weights the change by the mask.
/// </summary>
public class TerrainGenFunctionOffset : TerrainGenFunction
{
	public static TerrainGenFunctionOffset Create(float offsetAmount)
	{
		TerrainGenFunctionOffset terrainGenFunctionOffset = new TerrainGenFunctionOffset();
		terrainGenFunctionOffset.Init();
		terrainGenFunctionOffset.offsetAmount = offsetAmount;
		return terrainGenFunctionOffset;
	}

	protected override void PerformProcess(BiomeProcessResult input)
	{
		this.processResult.height = input.height + this.offsetAmount;
	}

	private float offsetAmount;
}
