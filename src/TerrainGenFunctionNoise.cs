/*
 * Produces a height from 2D Perlin noise sampled at the point. The value is shaped in a fixed
 * order: ridge folding, a three-segment knee curve, compression to 0..1, cutoffs, mapping into a
 * vertical band of size scaleV, a global offset and a global clamp. InitializeFromMasterSeed draws
 * a seed and picks whole-number shifts of the sampling grid. CacheCalculations turns the knee
 * settings into the thresholds PerformProcess reads. Both must run before processing, and
 * CacheCalculations must run again after any knee setting changes.
 */
using System;
using UnityEngine;

public class TerrainGenFunctionNoise : TerrainGenFunction
{
	public static TerrainGenFunctionNoise CreateNoise(float scaleH, float scaleV)
	{
		TerrainGenFunctionNoise terrainGenFunctionNoise = new TerrainGenFunctionNoise();
		terrainGenFunctionNoise.Init();
		terrainGenFunctionNoise.functionType = TerrainFunctionType.Noise;
		terrainGenFunctionNoise.blend = TerrainGenBlend.Add;
		terrainGenFunctionNoise.globalOffset = 0f;
		terrainGenFunctionNoise.lowCompression = 0f;
		terrainGenFunctionNoise.highCompression = 1f;
		terrainGenFunctionNoise.cutoffLow = 0f;
		terrainGenFunctionNoise.cutoffHigh = 1f;
		terrainGenFunctionNoise.globalCutoffLow = -100f;
		terrainGenFunctionNoise.globalCutoffHigh = 100f;
		terrainGenFunctionNoise.scaleV = scaleV;
		terrainGenFunctionNoise.ridge = 1f;
		terrainGenFunctionNoise.kneeAngle = 0f;
		terrainGenFunctionNoise.kneeSize = 0.5f;
		terrainGenFunctionNoise.kneePos = 0f;
		terrainGenFunctionNoise.localOffset = 0f;
		// scaleH divides the sample coordinates, so 0 is replaced by 1.
		if (scaleH == 0f)
		{
			terrainGenFunctionNoise.scaleH = 1f;
		}
		else
		{
			terrainGenFunctionNoise.scaleH = scaleH;
		}
		terrainGenFunctionNoise.gridOffsetX = 0.5f;
		terrainGenFunctionNoise.gridOffsetZ = 0.5f;
		terrainGenFunctionNoise.displayName = TextDisplay.GetLabel(terrainGenFunctionNoise.functionType);
		// -1 marks a noise not yet seeded; InitializeFromMasterSeed replaces it.
		terrainGenFunctionNoise.seed = -1;
		return terrainGenFunctionNoise;
	}

	public override void CacheCalculations()
	{
		// Knee size 0.5 gives kneeInset = 0.25, so the middle segment spans 0.25..0.75 before position
		// shifts it.
		float kneeInset = Mathf.Lerp(0f, 0.5f, this.kneeSize);
		// kneePos -1..1 becomes 0..1, sliding both knees from the low end toward the high end.
		float normalizedPos = Mathf.InverseLerp(-1f, 1f, this.kneePos);
		float angle = this.kneeAngle;
		Vector2 bottomKnee;
		// A positive angle lifts the bottom knee and lowers the top one. Angle 1, size 0.5 and
		// position 0 give a flat step at 0.5 between 0.375 and 0.625. Angle -1 instead jumps from
		// 0.375 to 0.625 at input 0.5.
		if (angle > 0f)
		{
			bottomKnee = new Vector2(1f - kneeInset, Mathf.Lerp(1f - kneeInset, 1f, angle));
		}
		else
		{
			bottomKnee = new Vector2(Mathf.Lerp(1f - kneeInset, 1f, -angle), 1f - kneeInset);
		}
		Vector2 topKnee;
		if (angle > 0f)
		{
			topKnee = new Vector2(kneeInset, Mathf.Lerp(kneeInset, 0f, angle));
		}
		else
		{
			topKnee = new Vector2(Mathf.Lerp(kneeInset, 0f, -angle), kneeInset);
		}
		// With kneePos 0 (normalizedPos 0.5) and kneeAngle 0, thresholds are 0.375 and 0.625 with equal
		// values, a straight line.
		this.bottomKneeThreshold = Mathf.Lerp(0f, bottomKnee.x, normalizedPos);
		this.topKneeThreshold = Mathf.Lerp(topKnee.x, 1f, normalizedPos);
		this.bottomKneeValue = Mathf.Lerp(0f, bottomKnee.y, normalizedPos);
		this.topKneeValue = Mathf.Lerp(topKnee.y, 1f, normalizedPos);
	}

	public override void InitializeFromMasterSeed()
	{
		this.seed = BlockManager.GetRandomTerrainSeed();
		this.rng = RepeatableRandom.SeededInstance(this.seed);
		this.ReRandomize();
	}

	/// <summary>
	/// Needs rng, so InitializeFromMasterSeed must have run first. Each call draws new shifts from
	/// the same generator, moving the terrain without a new seed.
	/// </summary>
	public override void ReRandomize()
	{
		this.randomX = this.rng.Next(Data.rngMin, Data.rngMax);
		this.randomZ = this.rng.Next(Data.rngMin, Data.rngMax);
	}

	protected override void PerformProcess(BiomeProcessResult input)
	{
		// Offsets are multiplied by scaleH and then divided by it again, so the sample point moves
		// by exactly randomX and randomZ noise cells. gridOffset adds half a cell on top.
		float offsetX = (float)this.randomX * this.scaleH;
		float offsetZ = (float)this.randomZ * this.scaleH;
		float height = Mathf.PerlinNoise((this.processResult.x + offsetX) / this.scaleH + this.gridOffsetX, (this.processResult.z + offsetZ) / this.scaleH + this.gridOffsetZ);
		// A ridge below 1 folds the value into a peak at the ridge: with ridge 0.36, both 0.18 and
		// 0.68 become 0.5. Ridge 0 simply inverts the value.
		if (this.ridge < 1f)
		{
			if (GameUtility.IsNotZero(this.ridge))
			{
				if (height <= this.ridge)
				{
					height = Mathf.InverseLerp(0f, this.ridge, height);
				}
				else
				{
					height = 1f - Mathf.InverseLerp(this.ridge, 1f, height);
				}
			}
			else
			{
				height = 1f - height;
			}
		}
		// Piecewise linear through (0,0), the two cached knees and (1,1). It is skipped when
		// kneeAngle is zero, since the line is then straight.
		if (GameUtility.IsNotZero(this.kneeAngle))
		{
			if (height < this.bottomKneeThreshold)
			{
				height = Mathf.Lerp(0f, this.bottomKneeValue, Mathf.InverseLerp(0f, this.bottomKneeThreshold, height));
			}
			else if (height < this.topKneeThreshold)
			{
				float t = Mathf.InverseLerp(this.bottomKneeThreshold, this.topKneeThreshold, height);
				height = Mathf.Lerp(this.bottomKneeValue, this.topKneeValue, t);
			}
			else
			{
				height = Mathf.Lerp(this.topKneeValue, 1f, Mathf.InverseLerp(this.topKneeThreshold, 1f, height));
			}
		}
		// InverseLerp clamps, so values at or below lowCompression become 0 and values at or above
		// highCompression become 1.
		height = Mathf.InverseLerp(this.lowCompression, this.highCompression, height);
		height = Mathf.Clamp(height, this.cutoffLow, this.cutoffHigh);
		// localOffset moves the band: 0 centres it on zero, so scaleV 9 gives -4.5..4.5, while 1
		// gives 0..scaleV.
		float bandLow = (-0.5f + this.localOffset * 0.5f) * this.scaleV;
		float bandHigh = (0.5f + this.localOffset * 0.5f) * this.scaleV;
		height = Mathf.Lerp(bandLow, bandHigh, height);
		height += this.globalOffset;
		height = Mathf.Clamp(height, this.globalCutoffLow, this.globalCutoffHigh);
		this.processResult.height = height;
	}

	public override void Print()
	{
		Debug.Log(string.Concat(new string[]
		{
			this.displayName,
			" Noise rX:",
			this.randomX.ToString(),
			" rZ:",
			this.randomZ.ToString(),
			" seed:",
			this.seed.ToString()
		}));
	}

	public string DebugInfo()
	{
		return "Knee " + this.bottomKneeValue.ToString();
	}

	public float gridOffsetX;

	public float gridOffsetZ;

	public float scaleH;

	public float scaleV;

	public float lowCompression;

	public float highCompression;

	public float cutoffLow;

	public float cutoffHigh;

	public float globalCutoffLow;

	public float globalCutoffHigh;

	/// <summary>
	/// The sign selects a flat shelf (positive) or a steep step (negative); zero disables the knee.
	/// </summary>
	public float kneeAngle;

	public float kneePos;

	public float kneeSize;

	public float ridge;

	public float localOffset;

	public float globalOffset;

	/// <summary>
	/// Created by InitializeFromMasterSeed; ReRandomize draws from it.
	/// </summary>
	private System.Random rng;

	public int seed;

	public int randomX;

	public int randomZ;

	/// <summary>
	/// Cached by CacheCalculations from kneeAngle, kneePos and kneeSize.
	/// </summary>
	private float bottomKneeThreshold;

	private float topKneeThreshold;

	private float bottomKneeValue;

	private float topKneeValue;
}
