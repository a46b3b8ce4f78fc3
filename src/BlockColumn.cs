using System;
using System.Collections.Generic;
using UnityEngine;

using Random = UnityEngine.Random;

/// <summary>
/// Blocks in one x/z column keyed by y; blockMaxY tracks the highest registered y below
/// BlockManager.maxY.
/// </summary>
public class BlockColumn
{
    public readonly Dictionary<int, Block> blocks;

    public int blockMaxY;

    public BlockColumn()
    {
        blocks = new Dictionary<int, Block>();
    }

    public void Register(Block b, int y)
    {
        blocks[y] = b;

        // Don't recalc every time we register during gen
        // that's a real perf hit I/O when we generate the
        // initial world
        if (!GameManager.isLoading)
        {
            CalcColumnMetadata();
        }
    }

    public void Remove(int y)
    {
        blocks.Remove(y);

        // See note in Register
        if (!GameManager.isLoading)
        {
            CalcColumnMetadata();
        }
    }

    public void CalcColumnMetadata()
    {
        if (blocks.Count == 0)
        {
            // An empty column reports maxY as its top.
            blockMaxY = BlockManager.maxY;
            return;
        }

        // If every y is at or above maxY, blockMaxY stays int.MinValue.
        blockMaxY = int.MinValue;

        foreach (KeyValuePair<int, Block> kvp in blocks)
        {
            int y = kvp.Key;
            // y at or above maxY is excluded, e.g. overlay rows at 1000+ when maxY is lower.
            if (y < BlockManager.maxY && y > blockMaxY)
            {
                blockMaxY = y;
            }
        }
    }
}
