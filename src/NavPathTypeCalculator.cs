/*
 * Classifies a grid position into a NavPathType by checking, in order, the block there (buildings,
 * the height 1300, grown unwalkable item sources, path structures), then the terrain column's
 * height range, the structure in the block below, and finally ocean level. Intermediate state
 * lives in public static fields shared by all calls, so one calculation must finish before another
 * starts. The two GetSummaryNavPathType overloads set the position and block, compute, then Clear.
 * GetSummaryNavPathTypePreserve computes from whatever the fields already hold and keeps them
 * afterwards.
 */
using System;
using UnityEngine;
using WorldCoord = System.ValueTuple<int, int>;

public static class NavPathTypeCalculator
{
    public static GridPos p;
    public static Block block;
    public static TerrainContainer chunk;
    public static bool isBlockColumnEmpty;
    public static int terrainMinY;
    public static int terrainMaxY;

    /// <summary>
    /// Resets block, chunk and isBlockColumnEmpty but leaves p and the terrain heights, which are
    /// overwritten the next time a chunk is loaded.
    /// </summary>
    public static void Clear()
    {
        block = null;
        chunk = null;
        isBlockColumnEmpty = false;
    }
    
    public static NavPathType GetSummaryNavPathType(GridPos pos)
    {
        // Setup initial values
        p = pos;
        
        block = BlockManager.Instance.GetBlock(p);

        var ret = CalculateFromCurrent();
        Clear();
        return ret;
    }

    /// <summary>
    /// The caller must set p and block first. Because chunk is not cleared, a later call reuses the
    /// previously loaded chunk and its heights instead of looking up the new column, so Clear is
    /// needed before moving to a different x,z.
    /// </summary>
    public static NavPathType GetSummaryNavPathTypePreserve()
    {
        return CalculateFromCurrent();
    }
    
    public static NavPathType GetSummaryNavPathType(GridPos pos, Block b)
    {
        // Setup initial values
        p = pos;
        
        block = b;

        var ret = CalculateFromCurrent();
        Clear();
        return ret;
    }

    private static bool TryLoadChunk()
    {
        if (!TerrainManager.TryGetContainerForGlobalCoord(p.x, p.z, out var testChunk))
        {
            return false;
        }

        chunk = testChunk;
        // The two items are stored in terrainMinY and terrainMaxY, which drive the below-terrain,
        // grass and ocean tests.
        var minMax = chunk.MinMaxForGlobalCoord(p.x, p.z);
        terrainMinY = minMax.Item1;
        terrainMaxY = minMax.Item2;


        return chunk != null;
    }
    
    private static NavPathType CalculateFromCurrent()
    {
        // underground test
        if (p.y >= 1000)
        {
            // At y of 1000 or more only the block is consulted: the terrain and ocean tests never
            // run, and a missing block means None.
            if (block == null) return NavPathType.None;

            // Checking for precise mine shaft node
            if (block.Position.y == 1300 && 
                block.pathStructure is MineShaft)
            {
                return NavPathType.MineShaft;
            }
            
            var navpathResult = block.DerivedPathTypeFromStructures();

            if (navpathResult != NavPathType.None)
            {
                return navpathResult;
            }

            return NavPathType.None;
        }
        if (block != null)
        {
            if (block.obstructingBuilding != null)
            {
                // Checking for building node that is a mine shaft
                if (block.Position.y == 1300 && 
                    block.obstructingBuilding.type == BuildingType.Mine)
                {
                    return NavPathType.MineShaft;
                }
                
                // test for roof
                var obs = block.obstructingBuilding;
                
                // Roof applies only on the building's anchor column at its top layer. An anchor at
                // y 5 with blockHeight 3 gives a roof at y 7, while y 5 and 6 there return
                // Building.
                if (p.x == obs.block.Position.x && 
                    p.z == obs.block.Position.z && 
                    p.y == obs.block.Position.y + obs.def.blockHeight - 1)
                {
                    return NavPathType.Roof;
                }

                return NavPathType.Building;
            }
            
            // Checking for precise mine shaft node
            if (block.Position.y == 1300 && 
                block.pathStructure is MineShaft)
            {
                return NavPathType.MineShaft;
            }

            // Test for unwalkable item source
            if (block.itemSource != null && block.itemSource.IsGrown() && Item.IsUnwalkableWhenGrown(block.itemSource.item))
            {
                return NavPathType.Unwalkable;
            }

            var nr = block.DerivedPathTypeFromStructures();

            if (nr != NavPathType.None)
            {
                return nr;
            }
        }
        
        // Still going, need chunk for final tests
        if (chunk == null && !TryLoadChunk()) return NavPathType.None;

        if (p.y < terrainMinY)
        {
            return NavPathType.None;
        }
        
        if (p.y == terrainMinY)
        {
            return NavPathType.TerrainGrass;
        }

        if (!isBlockColumnEmpty)
        {
            // Not exact y-pos, check below now (we rejected below terrain already)
            if (BlockManager.Blocks.TryGetValue(p.Down, out var b))
            {
                // no block but has structure (river?), check for top of river
                if (b.structure != null)
                {
                    var nr = Structure.PathTypeForStructureTop(b.structure.type);
                    if (nr != NavPathType.None) return nr;
                }
            }
        }
        
        // This is an ocean block of some kind, so base the result on what type of ocean
        
        if (p.y == 0)
        {
            // Only y 0 can be ocean: a column whose terrainMaxY is 0 or higher gives OceanShore, a
            // lower one gives OceanSurface.
            return terrainMaxY >= 0 ? NavPathType.OceanShore : NavPathType.OceanSurface;
        }

        return NavPathType.None;
    }
}
