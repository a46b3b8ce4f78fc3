/*
 * Builds preset terrain stacks from noise layers with hand-tuned shaping values. Each stack runs
 * its layers in order, so each layer receives the height left by the previous one. Noise layers
 * default to the Add blend, while layers set to Max keep the higher of their own height and the
 * one below. The returned stacks are not seeded or cached. InitializeFromMasterSeed and
 * CacheCalculations must still run before the noise is shifted by a seed or the knee settings take
 * effect.
 */
using UnityEngine;

public class TerrainGenFunctionLoader
{
	public static TerrainGenFunctionStack GetStackPlateausAndLakes()
	{
		TerrainGenFunctionStack terrainGenFunctionStack = TerrainGenFunctionStack.CreateStack();
		terrainGenFunctionStack.displayName = "Plateaus";
		TerrainGenFunctionNoise terrainGenFunctionNoise = TerrainGenFunctionNoise.CreateNoise(21f, 9f);
		terrainGenFunctionNoise.displayName = "Noise";
		// A negative knee angle bends the curve into steps. Compression starting at 0.1 flattens
		// the lowest tenth to 0. localOffset 0.85 shifts the scaleV 9 band to -0.675..8.325, and
		// adding -1.2 gives -1.875..7.125.
		terrainGenFunctionNoise.kneeAngle = -0.9f;
		terrainGenFunctionNoise.kneeSize = 1f;
		terrainGenFunctionNoise.lowCompression = 0.1f;
		terrainGenFunctionNoise.localOffset = 0.85f;
		terrainGenFunctionNoise.globalOffset = -1.2f;
		terrainGenFunctionNoise.terrainTexture = TerrainGenPattern.Rock;
		terrainGenFunctionStack.functions.Add(terrainGenFunctionNoise);
		TerrainGenFunctionNoise terrainGenFunctionNoise2 = TerrainGenFunctionNoise.CreateNoise(42f, 2.5f);
		terrainGenFunctionNoise2.displayName = "Background Noise";
		// The background layer keeps whichever height is higher, and that side's pattern with it.
		// DarkGrass therefore shows only where the background is at least as high as the Rock
		// layer.
		terrainGenFunctionNoise2.blend = TerrainGenBlend.Max;
		terrainGenFunctionNoise2.terrainTexture = TerrainGenPattern.DarkGrass;
		terrainGenFunctionStack.functions.Add(terrainGenFunctionNoise2);
		return terrainGenFunctionStack;
	}

	/// <summary>
	/// Unlike the other presets this is an instance method. It returns an empty stack labelled
	/// SuperFlat, the same label GetStackSuperFlat uses.
	/// </summary>
	public TerrainGenFunctionStack GetStackFlat()
	{
		TerrainGenFunctionStack terrainGenFunctionStack = TerrainGenFunctionStack.CreateStack();
		terrainGenFunctionStack.displayName = "SuperFlat";
		return terrainGenFunctionStack;
	}

	public static TerrainGenFunctionStack GetStackArchipelago()
	{
		TerrainGenFunctionStack terrainGenFunctionStack = TerrainGenFunctionStack.CreateStack();
		terrainGenFunctionStack.displayName = "Archipelago";
		// The layers have no pattern of their own, so each one passes Beach along from its input.
		terrainGenFunctionStack.terrainTexture = TerrainGenPattern.Beach;
		TerrainGenFunctionNoise terrainGenFunctionNoise = TerrainGenFunctionNoise.CreateNoise(27f, 16.5f);
		terrainGenFunctionNoise.displayName = "Archipelago Noise";
		// Compression maps 0.49..0.64 to 0..1, and cutoffHigh stops the value at 0.48. With scaleV
		// 16.5 and offset 6, this layer's heights run from -2.25 to 5.67.
		terrainGenFunctionNoise.lowCompression = 0.49f;
		terrainGenFunctionNoise.highCompression = 0.64f;
		terrainGenFunctionNoise.cutoffHigh = 0.48f;
		terrainGenFunctionNoise.globalOffset = 6f;
		terrainGenFunctionStack.functions.Add(terrainGenFunctionNoise);
		TerrainGenFunctionNoise terrainGenFunctionNoise2 = TerrainGenFunctionNoise.CreateNoise(18f, 25f);
		terrainGenFunctionNoise2.displayName = "Archipelago Noise2";
		// This layer is kept by Max. Ridge 0.96 folds the noise near its top, and cutoffHigh 0.5
		// with offset 1 keeps its heights between -11.5 and 1.
		terrainGenFunctionNoise2.kneeAngle = -0.18f;
		terrainGenFunctionNoise2.kneePos = 0.36f;
		terrainGenFunctionNoise2.kneeSize = 0.59f;
		terrainGenFunctionNoise2.ridge = 0.96f;
		terrainGenFunctionNoise2.lowCompression = 0.6f;
		terrainGenFunctionNoise2.highCompression = 0.64f;
		terrainGenFunctionNoise2.cutoffHigh = 0.5f;
		terrainGenFunctionNoise2.globalOffset = 1f;
		terrainGenFunctionNoise2.blend = TerrainGenBlend.Max;
		terrainGenFunctionStack.functions.Add(terrainGenFunctionNoise2);
		TerrainGenFunctionNoise terrainGenFunctionNoise3 = TerrainGenFunctionNoise.CreateNoise(24f, 2.5f);
		terrainGenFunctionNoise3.displayName = "Archipelago Noise 3";
		// The third layer adds fine detail of up to ±1.25 with the default Add blend.
		terrainGenFunctionStack.functions.Add(terrainGenFunctionNoise3);
		return terrainGenFunctionStack;
	}

	public static TerrainGenFunctionStack GetStackMountainLakes2()
	{
		TerrainGenFunctionStack terrainGenFunctionStack = TerrainGenFunctionStack.CreateStack();
		terrainGenFunctionStack.displayName = "Mountain Lakes";
		TerrainGenFunctionNoise terrainGenFunctionNoise = TerrainGenFunctionNoise.CreateNoise(35f, 19f);
		terrainGenFunctionNoise.displayName = "Mountain Noise";
		// A knee angle near 1 flattens a shelf in the curve. Compression 0.3..0.75 with scaleV 19
		// and offset 6.4 gives heights from -3.1 to 15.9.
		terrainGenFunctionNoise.kneeAngle = 0.96f;
		terrainGenFunctionNoise.kneePos = -0.22f;
		terrainGenFunctionNoise.kneeSize = 0.33f;
		terrainGenFunctionNoise.lowCompression = 0.3f;
		terrainGenFunctionNoise.highCompression = 0.75f;
		terrainGenFunctionNoise.globalOffset = 6.4f;
		terrainGenFunctionStack.functions.Add(terrainGenFunctionNoise);
		TerrainGenFunctionNoise terrainGenFunctionNoise2 = TerrainGenFunctionNoise.CreateNoise(42f, 2.5f);
		terrainGenFunctionNoise2.displayName = "Mountain Noise 2";
		terrainGenFunctionStack.functions.Add(terrainGenFunctionNoise2);
		return terrainGenFunctionStack;
	}

	public static TerrainGenFunctionStack GetStackMountainLakes()
	{
		TerrainGenFunctionStack terrainGenFunctionStack = TerrainGenFunctionStack.CreateStack();
		// Differs from GetStackMountainLakes2 only in the first layer's values, yet shares its
		// display name.
		terrainGenFunctionStack.displayName = "Mountain Lakes";
		TerrainGenFunctionNoise terrainGenFunctionNoise = TerrainGenFunctionNoise.CreateNoise(27f, 19f);
		terrainGenFunctionNoise.displayName = "Mountain Noise";
		terrainGenFunctionNoise.kneeAngle = 0.9f;
		terrainGenFunctionNoise.kneePos = -0.1f;
		terrainGenFunctionNoise.kneeSize = 0.35f;
		terrainGenFunctionNoise.highCompression = 0.95f;
		terrainGenFunctionNoise.globalOffset = 6f;
		terrainGenFunctionStack.functions.Add(terrainGenFunctionNoise);
		TerrainGenFunctionNoise terrainGenFunctionNoise2 = TerrainGenFunctionNoise.CreateNoise(42f, 2.5f);
		terrainGenFunctionNoise2.displayName = "Mountain Noise 2";
		terrainGenFunctionStack.functions.Add(terrainGenFunctionNoise2);
		return terrainGenFunctionStack;
	}

	public static TerrainGenFunctionStack GetStackSuperFlat()
	{
		TerrainGenFunctionStack terrainGenFunctionStack = TerrainGenFunctionStack.CreateStack();
		terrainGenFunctionStack.displayName = "SuperFlat";
		// globalCutoffHigh 0 clamps this ±0.375 noise to at most 0, so it only lowers the input.
		TerrainGenFunctionNoise terrainGenFunctionNoise = TerrainGenFunctionNoise.CreateNoise(25f, 0.75f);
		terrainGenFunctionNoise.displayName = "SuperFlat noise";
		terrainGenFunctionNoise.globalCutoffHigh = 0f;
		terrainGenFunctionStack.functions.Add(terrainGenFunctionNoise);
		return terrainGenFunctionStack;
	}

	public static TerrainGenFunctionStack GetStackEmpty()
	{
		TerrainGenFunctionStack terrainGenFunctionStack = TerrainGenFunctionStack.CreateStack();
		terrainGenFunctionStack.displayName = "Empty";
		return terrainGenFunctionStack;
	}

	public static TerrainGenFunctionStack GetStackVolcanicIslands()
	{
		TerrainGenFunctionStack terrainGenFunctionStack = TerrainGenFunctionStack.CreateStack();
		terrainGenFunctionStack.displayName = "Volcanic Islands";
		// Layers pass TropicalShore along as their pattern. The first layer keeps its default
		// label because no displayName is set on it.
		terrainGenFunctionStack.terrainTexture = TerrainGenPattern.TropicalShore;
		TerrainGenFunctionNoise terrainGenFunctionNoise = TerrainGenFunctionNoise.CreateNoise(21.2f, 19f);
		terrainGenFunctionNoise.kneeAngle = 0.95f;
		terrainGenFunctionNoise.kneePos = 0.2f;
		terrainGenFunctionNoise.kneeSize = 0.85f;
		terrainGenFunctionNoise.ridge = 0.85f;
		terrainGenFunctionNoise.lowCompression = 0.35f;
		terrainGenFunctionNoise.highCompression = 0.85f;
		terrainGenFunctionStack.functions.Add(terrainGenFunctionNoise);
		TerrainGenFunctionNoise terrainGenFunctionNoise2 = TerrainGenFunctionNoise.CreateNoise(42f, 2.5f);
		terrainGenFunctionNoise2.displayName = "Background Noise";
		terrainGenFunctionStack.functions.Add(terrainGenFunctionNoise2);
		return terrainGenFunctionStack;
	}

	public static TerrainGenFunctionStack GetStackPlainsAndRivers()
	{
		TerrainGenFunctionStack terrainGenFunctionStack = TerrainGenFunctionStack.CreateStack();
		terrainGenFunctionStack.displayName = "Plains And Rivers";
		// A negative scaleV inverts the band, so the height is 9 minus 10 times the folded value.
		// Clamping at 0 leaves -1..0, and channels form only where the folded value is at least
		// 0.9, that is, near the ridge value 0.36.
		TerrainGenFunctionNoise terrainGenFunctionNoise = TerrainGenFunctionNoise.CreateNoise(55f, -10f);
		terrainGenFunctionNoise.displayName = "Rivers";
		terrainGenFunctionNoise.ridge = 0.36f;
		terrainGenFunctionNoise.globalOffset = 4f;
		terrainGenFunctionNoise.globalCutoffHigh = 0f;
		terrainGenFunctionStack.functions.Add(terrainGenFunctionNoise);
		TerrainGenFunctionStack terrainGenFunctionStack2 = TerrainGenFunctionStack.CreateStack();
		terrainGenFunctionStack2.displayName = "Plains";
		TerrainGenFunctionNoise terrainGenFunctionNoise2 = TerrainGenFunctionNoise.CreateNoise(35f, 2.5f);
		terrainGenFunctionNoise2.displayName = "Plains Noise";
		// localOffset 0.4 shifts this ±1.25 band to -0.75..1.75; the knee with kneePos -1 reshapes
		// the curve.
		terrainGenFunctionNoise2.kneeAngle = 0.5f;
		terrainGenFunctionNoise2.kneePos = -1f;
		terrainGenFunctionNoise2.kneeSize = 0.7f;
		terrainGenFunctionNoise2.localOffset = 0.4f;
		terrainGenFunctionStack2.functions.Add(terrainGenFunctionNoise2);
		terrainGenFunctionStack.functions.Add(terrainGenFunctionStack2);
		// The plains sub-stack keeps the higher of its own height and the rivers height below it.
		terrainGenFunctionStack2.blend = TerrainGenBlend.Max;
		// The mask gives 1 where the height reaching the plains sub-stack is at least 0, and 0
		// elsewhere. With a zero input height the rivers layer is 0 outside its channels. So
		// plains apply only there, and the channels keep the rivers height.
		TerrainGenFunctionComparator terrainGenFunctionComparator = TerrainGenFunctionComparator.CreateComparator(MathOperator.GreaterEqualThan, 0f);
		terrainGenFunctionComparator.displayName = "Plains Mask";
		terrainGenFunctionStack2.inputMask = terrainGenFunctionComparator;
		return terrainGenFunctionStack;
	}
}
