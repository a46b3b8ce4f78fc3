using UnityEngine;

/// <summary>
/// How the ground fills one block: its fill state, the ramp direction (-1 for none) and the four
/// world corner heights (0 NE, 1 SE, 2 SW, 3 NW). The corners are copied at construction, so later
/// changes to the array passed in (FillCalculator's shared buffer) do not reach this data.
/// </summary>
public class GroundFillData
{
    public readonly GroundFillState fillState;

    public readonly int rampDir;

    private readonly float[] corners = new float[4];

    public GroundFillData(GroundFillState fillState, int rampDir, float[] sourceCorners)
    {
        this.fillState = fillState;
        this.rampDir = rampDir;
        if (sourceCorners != null)
        {
            for (int i = 0; i < 4 && i < sourceCorners.Length; i++)
            {
                corners[i] = sourceCorners[i];
            }
        }
    }

    /// <summary>
    /// No fill, no ramp and all corners at zero.
    /// </summary>
    public static GroundFillData Empty()
    {
        return new GroundFillData(GroundFillState.None, -1, null);
    }

    public float GetGlobalCornerHeight(int cornerIndex)
    {
        return corners[((cornerIndex % 4) + 4) % 4];
    }

    /// <summary>
    /// Uneven and cliff fills, where the corners do not form a flat top or a single ramp.
    /// </summary>
    public bool IsIrregular()
    {
        return fillState == GroundFillState.PartialUneven
            || fillState == GroundFillState.SteepUneven
            || fillState == GroundFillState.CliffBase
            || fillState == GroundFillState.CliffSide;
    }

    public bool IsFoundationFill()
    {
        return Block.IsBaseFillState(fillState);
    }

    /// <summary>
    /// Side dir (0 N to 3 W) has the corners dir and dir + 3: north is NE and NW, east NE and SE.
    /// </summary>
    public float MaxCornerInDirection(int dir)
    {
        int side = ((dir % 4) + 4) % 4;
        return Mathf.Max(corners[side], corners[(side + 3) % 4]);
    }

    public float MinCornerInDirection(int dir)
    {
        int side = ((dir % 4) + 4) % 4;
        return Mathf.Min(corners[side], corners[(side + 3) % 4]);
    }

    /// <summary>
    /// The highest corner on that side in grid steps of half a unit.
    /// </summary>
    public int MaxBlockHeightInDirection(int dir)
    {
        return Mathf.RoundToInt(MaxCornerInDirection(dir) * 2f);
    }

    public override string ToString()
    {
        return fillState + " ramp " + rampDir + " [" + corners[0] + ", " + corners[1] + ", " + corners[2] + ", " + corners[3] + "]";
    }
}
