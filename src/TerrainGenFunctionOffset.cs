using UnityEngine;

/// <summary>
/// Raises the input by the offset weighted by the mask; as blend is never set here, the weight is
/// effectively applied twice when the mask is partial.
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
		this.processResult.height = input.height + this.offsetAmount * this.processResult.maskValue;
	}

	private float offsetAmount;
}
