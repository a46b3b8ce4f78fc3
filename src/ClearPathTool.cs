/*
 * Clears auto movers from a square of grid positions around a center point. LoadState rebuilds the
 * reused tempGridPosSet on every call, and Perform walks that set. It calls ClearAutoMovers on
 * each nav node that exists and is occupied.
 */
using System.Collections.Generic;
using UnityEngine;

public class ClearPathTool
{
    static BlockManager bm { get {return BlockManager.Instance;}}
    /// <summary>
    /// Scratch set reused across calls and cleared at the start of every LoadState, so no positions
    /// carry over.
    /// </summary>
    readonly HashSet<GridPos> tempGridPosSet;

    public ClearPathTool()
    {
        tempGridPosSet = new HashSet<GridPos>();
    }

    public void LoadState(GridPos actionPos, int actionRadius)
    {
        tempGridPosSet.Clear();
        // Radius 0 adds the center even if its column is not purchased. Larger radii cover (2r+1)²
        // columns filtered by TerrainManager.HasPurchased, so radius 1 gives at most 9 positions,
        // all at actionPos.y. A negative radius leaves the set empty.
        if (actionRadius == 0)
        {
            tempGridPosSet.Add(actionPos);
        }
        else
        {
            for (int x = -actionRadius; x <= actionRadius; x++)
            {
                for (int z = -actionRadius; z <= actionRadius; z++)
                {
                    Coord coord = new Coord(actionPos.x + x, actionPos.z + z);
                    if (TerrainManager.HasPurchased(coord.x, coord.z))
                    {
                        int chosenY = actionPos.y;
                        if (actionPos.y >= 1000)
                        {
                            chosenY = actionPos.y;
                        }
                        else
                        {
                            chosenY = actionPos.y;
                        }
                        tempGridPosSet.Add(new GridPos(coord.x, chosenY, coord.z));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Positions with no nav data, or with nav data that is not occupied, are skipped.
    /// </summary>
    public void Perform(GridPos centerPos, int radius)
    {
        LoadState(centerPos, radius);
        foreach (GridPos pos in tempGridPosSet)
        {
            NavData navData = NavManager.Instance.GetData(pos);
            if (navData != null)
            {
                if (navData.isOccupied)
                {
                    navData.ClearAutoMovers();
                }
            }
        }
    }
}
