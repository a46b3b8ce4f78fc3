/*
 * Outputs a fixed height from PerformProcess. With the default None blend it replaces the input.
 * The overload taking a blend combines it with the input instead: Add with 2 on input 5 gives 7,
 * and Min with 2 caps heights at 2.
 */
using UnityEngine;

public class TerrainGenFunctionConstant : TerrainGenFunction
{
	public static TerrainGenFunctionConstant Create(float constantValue)
	{
		TerrainGenFunctionConstant terrainGenFunctionConstant = new TerrainGenFunctionConstant();
		terrainGenFunctionConstant.Init();
		terrainGenFunctionConstant.functionType = TerrainFunctionType.Constant;
		terrainGenFunctionConstant.blend = TerrainGenBlend.None;
		terrainGenFunctionConstant.constantValue = constantValue;
		terrainGenFunctionConstant.displayName = TextDisplay.GetLabel(terrainGenFunctionConstant.functionType);
		return terrainGenFunctionConstant;
	}

	public static TerrainGenFunctionConstant Create(float constantValue, TerrainGenBlend blend)
	{
		TerrainGenFunctionConstant terrainGenFunctionConstant = new TerrainGenFunctionConstant();
		terrainGenFunctionConstant.Init();
		terrainGenFunctionConstant.functionType = TerrainFunctionType.Constant;
		terrainGenFunctionConstant.blend = blend;
		terrainGenFunctionConstant.constantValue = constantValue;
		terrainGenFunctionConstant.displayName = TextDisplay.GetLabel(terrainGenFunctionConstant.functionType);
		return terrainGenFunctionConstant;
	}

	protected override void PerformProcess(BiomeProcessResult input)
	{
		// The input height is ignored here; only the blend step brings it back in.
		this.processResult.height = this.constantValue;
	}

	public float constantValue;
}
