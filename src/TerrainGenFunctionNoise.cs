using System;
using UnityEngine;

/// <summary>
/// Seeded Perlin noise shaped by ridge, knee, compression and cutoffs, then scaled and offset to a
/// height.
/// </summary>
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
		// A zero horizontal scale would divide by zero when sampling, so 1 is used instead.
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
		// -1 marks that no seed has been drawn; rng stays null until InitializeFromMasterSeed
		// runs.
		terrainGenFunctionNoise.seed = -1;
		return terrainGenFunctionNoise;
	}

	/// <summary>
	/// Must be rerun after any knee field changes; PerformProcess reads only the cached thresholds.
	/// </summary>
	public override void CacheCalculations()
	{
		// Knee size 0.5 gives t = 0.25, so the middle segment spans 0.25..0.75 before position
		// shifts it.
		float t = Mathf.Lerp(0f, 0.5f, this.kneeSize);
		float value = Mathf.InverseLerp(-1f, 1f, this.kneePos);
		float num = this.kneeAngle;
		Vector2 vector;
		if (num > 0f)
		{
			vector = new Vector2(1f - t, Mathf.Lerp(1f - t, 1f, num));
		}
		else
		{
			vector = new Vector2(Mathf.Lerp(1f - t, 1f, -num), 1f - t);
		}
		Vector2 vector2;
		if (num > 0f)
		{
			vector2 = new Vector2(t, Mathf.Lerp(t, 0f, num));
		}
		else
		{
			vector2 = new Vector2(Mathf.Lerp(t, 0f, -num), t);
		}
		// With kneePos 0 (value 0.5) and kneeAngle 0, thresholds are 0.375 and 0.625 with equal
		// values, a straight line.
		this.bottomKneeThreshold = Mathf.Lerp(0f, vector.x, value);
		this.topKneeThreshold = Mathf.Lerp(vector2.x, 1f, value);
		this.bottomKneeValue = Mathf.Lerp(0f, vector.y, value);
		this.topKneeValue = Mathf.Lerp(vector2.y, 1f, value);
	}

	public override void InitializeFromMasterSeed()
	{
		this.seed = BlockManager.GetRandomTerrainSeed();
		this.rng = RepeatableRandom.SeededInstance(this.seed);
		this.ReRandomize();
	}

	public override void ReRandomize()
	{
		this.randomX = this.rng.Next(Data.rngMin, Data.rngMax);
		this.randomZ = this.rng.Next(Data.rngMin, Data.rngMax);
	}

	protected override void PerformProcess(BiomeProcessResult input)
	{
		// The random offsets are scaled by scaleH so they shift the sample by whole noise cells
		// after the division below.
		float num = (float)this.randomX * this.scaleH;
		float num2 = (float)this.randomZ * this.scaleH;
		float num3 = Mathf.PerlinNoise((this.processResult.x + num) / this.scaleH + this.gridOffsetX, (this.processResult.z + num2) / this.scaleH + this.gridOffsetZ);
		// Ridge below 1 folds the noise into a peak at ridge; ridge 0 just inverts it.
		if (this.ridge < 1f)
		{
			if (GameUtility.IsNotZero(this.ridge))
			{
				if (num3 <= this.ridge)
				{
					num3 = Mathf.InverseLerp(0f, this.ridge, num3);
				}
				else
				{
					num3 = 1f - Mathf.InverseLerp(this.ridge, 1f, num3);
				}
			}
			else
			{
				num3 = 1f - num3;
			}
		}
		// Maps 0..1 through three straight segments meeting at the cached knee points.
		if (GameUtility.IsNotZero(this.kneeAngle))
		{
			if (num3 < this.bottomKneeThreshold)
			{
				num3 = Mathf.Lerp(0f, this.bottomKneeValue, Mathf.InverseLerp(0f, this.bottomKneeThreshold, num3));
			}
			else if (num3 < this.topKneeThreshold)
			{
				float t = Mathf.InverseLerp(this.bottomKneeThreshold, this.topKneeThreshold, num3);
				num3 = Mathf.Lerp(this.bottomKneeValue, this.topKneeValue, t);
			}
			else
			{
				num3 = Mathf.Lerp(this.topKneeValue, 1f, Mathf.InverseLerp(this.topKneeThreshold, 1f, num3));
			}
		}
		// Stretches the lowCompression..highCompression band to 0..1; values outside clamp to the
		// ends.
		num3 = Mathf.InverseLerp(this.lowCompression, this.highCompression, num3);
		num3 = Mathf.Clamp(num3, this.cutoffLow, this.cutoffHigh);
		// localOffset shifts the output band: 0 centres it on zero, 1 gives 0..scaleV.
		float a = (-0.5f + this.localOffset * 0.5f) * this.scaleV;
		float b = (0.5f + this.localOffset * 0.5f) * this.scaleV;
		num3 = Mathf.Lerp(a, b, num3);
		num3 += this.globalOffset;
		num3 = Mathf.Clamp(num3, this.globalCutoffLow, this.globalCutoffHigh);
		this.processResult.height = num3;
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

	public float kneeAngle;

	public float kneePos;

	public float kneeSize;

	public float ridge;

	public float localOffset;

	public float globalOffset;

	private System.Random rng;

	public int seed;

	public int randomX;

	public int randomZ;

	private float bottomKneeThreshold;

	private float topKneeThreshold;

	private float bottomKneeValue;

	private float topKneeValue;
}
