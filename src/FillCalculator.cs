/*
 * Sorts a ground cell into a fill state by comparing its four corner heights with a reference
 * height, and also gives a rotation for ramps. Both public methods read the shared corners buffer,
 * so FillDataForCurrentCorners can also be used on values already written there.
 */
using UnityEngine;

/// <summary>
/// corners is one shared static buffer that FillDataForCorners overwrites, so calls must not
/// overlap. Each GroundFillData is given this same array and keeps its own copy.
/// </summary>
public static class FillCalculator
{
	/// <summary>
	/// testCorners must hold at least four values, and only the first four are read.
	/// </summary>
	public static GroundFillData FillDataForCorners(float[] testCorners, float relativeToHeight)
	{
		for (int i = 0; i < 4; i++)
		{
			FillCalculator.corners[i] = testCorners[i];
		}
		return FillCalculator.FillDataForCurrentCorners(relativeToHeight);
	}

	/// <summary>
	/// Checks cases from full down: cells raised by 0.5 or more, cells crossing below the height,
	/// flat cells, falls over 1, and then paired-edge ramps. For example, with height 0 and corners
	/// {0,0,0.5,0.5}, both pairs of corners match, the span is 0.5 and the rotation is 1, which
	/// gives PartialRamp.
	/// </summary>
	public static GroundFillData FillDataForCurrentCorners(float relativeToHeight)
	{
		float minCorner = float.MaxValue;
		float maxCorner = float.MinValue;
		for (int i = 0; i < 4; i++)
		{
			if (FillCalculator.corners[i] < minCorner)
			{
				minCorner = FillCalculator.corners[i];
			}
			if (FillCalculator.corners[i] > maxCorner)
			{
				maxCorner = FillCalculator.corners[i];
			}
		}
		if (minCorner >= relativeToHeight + 0.5f)
		{
			return new GroundFillData(GroundFillState.Full, -1, FillCalculator.corners);
		}
		// With height 0, corners {-1,0,1,0} have min -1 and max 1 and give CliffSide. If every
		// corner is below 0 the result is None.
		if (minCorner < relativeToHeight)
		{
			if (maxCorner > relativeToHeight)
			{
				return new GroundFillData(GroundFillState.CliffSide, -1, FillCalculator.corners);
			}
			return new GroundFillData(GroundFillState.None, -1, FillCalculator.corners);
		}
		else
		{
			if (maxCorner == relativeToHeight && minCorner == relativeToHeight)
			{
				return new GroundFillData(GroundFillState.EmptyButSupported, -1, FillCalculator.corners);
			}
			if (maxCorner < relativeToHeight)
			{
				return new GroundFillData(GroundFillState.None, -1, FillCalculator.corners);
			}
			if (maxCorner - minCorner > 1f)
			{
				return new GroundFillData(GroundFillState.CliffBase, -1, FillCalculator.corners);
			}
			float corner0 = FillCalculator.corners[0];
			float corner1 = FillCalculator.corners[1];
			float corner2 = FillCalculator.corners[2];
			float corner3 = FillCalculator.corners[3];
			// Corners 0 and 1 form one edge and corners 2 and 3 the other, so a tilt along this
			// axis gives rotation 1 or 3, and a tilt across it gives 0 or 2.
			if (corner0 == corner1 && corner2 == corner3)
			{
				int rot = (corner0 > corner3) ? 3 : 1;
				if (maxCorner - minCorner > 0.5f)
				{
					return new GroundFillData(GroundFillState.SteepRamp, rot, FillCalculator.corners);
				}
				return new GroundFillData(GroundFillState.PartialRamp, rot, FillCalculator.corners);
			}
			else if (corner1 == corner2 && corner3 == corner0)
			{
				int rot2 = (corner0 < corner1) ? 0 : 2;
				if (maxCorner - minCorner > 0.5f)
				{
					return new GroundFillData(GroundFillState.SteepRamp, rot2, FillCalculator.corners);
				}
				return new GroundFillData(GroundFillState.PartialRamp, rot2, FillCalculator.corners);
			}
			else if (maxCorner - minCorner > 0.5f)
			{
				return new GroundFillData(GroundFillState.SteepUneven, -1, FillCalculator.corners);
			}
			else
			{
				return new GroundFillData(GroundFillState.PartialUneven, -1, FillCalculator.corners);
			}
		}
	}

	public static readonly float[] corners = new float[4];
}
