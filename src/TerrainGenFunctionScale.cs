/*
 * Linearly remaps the input height from inMin..inMax to outMin..outMax. The None blend makes the
 * result replace the input.
 */
using UnityEngine;

public class TerrainGenFunctionScale : TerrainGenFunction
{
	public static TerrainGenFunctionScale Create(float inMin, float inMax, float outMin, float outMax)
	{
		TerrainGenFunctionScale terrainGenFunctionScale = new TerrainGenFunctionScale();
		terrainGenFunctionScale.Init();
		terrainGenFunctionScale.blend = TerrainGenBlend.None;
		terrainGenFunctionScale.functionType = TerrainFunctionType.Scale;
		terrainGenFunctionScale.inMin = inMin;
		terrainGenFunctionScale.inMax = inMax;
		terrainGenFunctionScale.outMin = outMin;
		terrainGenFunctionScale.outMax = outMax;
		terrainGenFunctionScale.displayName = TextDisplay.GetLabel(terrainGenFunctionScale.functionType);
		return terrainGenFunctionScale;
	}

	protected override void PerformProcess(BiomeProcessResult input)
	{
		// InverseLerp clamps, so with 0..10 mapped to -1..1, input 5 gives 0 and input 20 gives 1.
		float num = Mathf.Lerp(this.outMin, this.outMax, Mathf.InverseLerp(this.inMin, this.inMax, input.height));
		this.processResult.height = num;
	}

	public float inMin;

	public float inMax;

	public float outMin;

	public float outMax;
}
