/*
 * Base node of a terrain height graph. Process copies a point's input height and pattern into the
 * node's reused processResult. It skips the work when the node is bypassed or fully masked.
 * Otherwise a subclass computes a height in PerformProcess, which is then combined with the input
 * by the node's blend and faded by the mask. Masks and child nodes are themselves functions: each
 * is evaluated at the same x and z and read back through its own processResult after its Process
 * call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TerrainGenFunction
{
	protected virtual void Init()
	{
		this.blend = TerrainGenBlend.None;
	}

	private float GetMask(BiomeProcessResult input)
	{
		// A mask equal to this node is ignored; calling its Process here would overwrite the
		// processResult being built.
		if (this.inputMask == null || this.inputMask.bypass || this.inputMask == this)
		{
			return 1f;
		}
		this.inputMask.Process(this.processResult.x, this.processResult.z, input);
		// Mask output is clamped, so a comparator's 0 or 1, or any other height, becomes a weight
		// in 0..1.
		return Mathf.Clamp01(this.inputMask.processResult.height);
	}

	public virtual void CacheCalculations()
	{
	}

	public virtual void InitializeFromMasterSeed()
	{
	}

	public virtual void ReRandomize()
	{
	}

	public virtual TerrainType GetTexture(float x, float z)
	{
		return TerrainType.Grass;
	}

	public void Process(float x, float z, BiomeProcessResult input)
	{
		// processResult is created on first use and then reused. It is not serialized, and each
		// call overwrites it.
		if (this.processResult == null)
		{
			this.processResult = new BiomeProcessResult();
		}
		this.processResult.x = x;
		this.processResult.z = z;
		this.processResult.height = input.height;
		this.processResult.terrainGenPattern = input.terrainGenPattern;
		// Bypassed and zero-masked nodes leave the input height and pattern as their result.
		if (this.bypass)
		{
			return;
		}
		this.processResult.maskValue = this.GetMask(input);
		if (this.processResult.maskValue <= 0f)
		{
			return;
		}
		// The node's own pattern is applied before blending; BlendResultWithInput may replace it
		// with the input's.
		this.processResult.terrainGenPattern = this.terrainTexture;
		this.PerformProcess(input);
		this.BlendResultWithInput(input);
		if (this.processResult.maskValue < 1f)
		{
			// A partial mask fades the blended result toward the input: mask 0.25, input 2 and
			// result 6 give 3.
			this.processResult.height = Mathf.Lerp(input.height, this.processResult.height, this.processResult.maskValue);
		}
	}

	protected virtual void PerformProcess(BiomeProcessResult input)
	{
	}

	private void BlendResultWithInput(BiomeProcessResult input)
	{
		// Pattern choice uses the height from PerformProcess, before the height blend below. With
		// Min the lower side's pattern wins. With Add the input's pattern is kept where the sum is
		// at most 0. With any other blend the higher side's pattern wins.
		if (input.terrainGenPattern != TerrainGenPattern.None)
		{
			if (this.processResult.terrainGenPattern == TerrainGenPattern.None)
			{
				this.processResult.terrainGenPattern = input.terrainGenPattern;
			}
			else
			{
				TerrainGenBlend terrainGenBlend = this.blend;
				if (terrainGenBlend != TerrainGenBlend.Add)
				{
					if (terrainGenBlend != TerrainGenBlend.Min)
					{
						if (input.height > this.processResult.height)
						{
							this.processResult.terrainGenPattern = input.terrainGenPattern;
						}
					}
					else if (input.height < this.processResult.height)
					{
						this.processResult.terrainGenPattern = input.terrainGenPattern;
					}
				}
				else if (this.processResult.height + input.height <= 0f)
				{
					this.processResult.terrainGenPattern = input.terrainGenPattern;
				}
			}
		}
		TerrainGenBlend terrainGenBlend2 = this.blend;
		switch (terrainGenBlend2)
		{
		// None, and any blend not listed here, keeps the height PerformProcess wrote, replacing
		// the input.
		default:
			return;
		// Add example: node height 3 on input 5 gives 8.
		case TerrainGenBlend.Add:
			this.processResult.height += input.height;
			return;
		case TerrainGenBlend.Multiply:
			this.processResult.height *= input.height;
			return;
		case TerrainGenBlend.Min:
			if (input.height < this.processResult.height)
			{
				this.processResult.height = input.height;
			}
			return;
		case TerrainGenBlend.Max:
			break;
		}
		if (input.height > this.processResult.height)
		{
			this.processResult.height = input.height;
		}
	}

	public static TerrainGenFunction CreateFunction(TerrainFunctionType functionType)
	{
		// Only Stack, Noise and Comparator can be built here; any other type logs an error and
		// yields null.
		switch (functionType)
		{
		case TerrainFunctionType.Stack:
			return TerrainGenFunctionStack.CreateStack();
		case TerrainFunctionType.Noise:
			return TerrainGenFunctionNoise.CreateNoise(30f, 5f);
		case TerrainFunctionType.Comparator:
			return TerrainGenFunctionComparator.CreateComparator(MathOperator.GreaterEqualThan, 0f);
		default:
			Debug.LogError("Terrain type not defined: " + functionType.ToString());
			return null;
		}
	}

	public TerrainGenFunction AddMask(TerrainFunctionType functionType)
	{
		// Replaces any existing mask, and the new mask is seeded immediately.
		this.inputMask = TerrainGenFunction.CreateFunction(functionType);
		this.inputMask.InitializeFromMasterSeed();
		return this.inputMask;
	}

	public virtual void Print()
	{
		Debug.Log(this.functionType.ToString() + " " + this.displayName);
	}

	public virtual void Destroy()
	{
	}

	public TerrainFunctionType functionType;

	public string displayName;

	public TerrainGenFunction inputMask;

	public TerrainGenBlend blend;

	public TerrainGenPattern terrainTexture;

	public bool bypass;

	[NonSerialized]
	public BiomeProcessResult processResult;
}
