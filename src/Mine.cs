using System;
using System.Collections.Generic;

/// <summary>
/// Draws ore from the deposits its mine shafts reach. The shafts joined to the mine, directly or
/// through other shafts, form its network; deposits under that network are linked to it.
/// </summary>
public class Mine : Building
{
    [NonSerialized]
    public HashSet<GridPos> cachedMineShaftNetwork;
    [NonSerialized]
    public bool isMineShaftNetworkStale = true;
    [NonSerialized]
    public bool isResourceNetworkStale = true;

    public override void AwakeEntity()
    {
        base.AwakeEntity();
        cachedMineShaftNetwork = new HashSet<GridPos>(new GridPosEqualityComparer());
    }

    /// <summary>
    /// The top terrain positions within the mine's reach.
    /// </summary>
    public static void LoadMineShaftInfluenceGrid(HashSet<GridPos> targetList, GridPos origin)
    {
        int radius = AreaOfEffectRadius(BuildingType.Mine);
        for (int x = -radius; x <= radius; x++)
        {
            for (int z = -radius; z <= radius; z++)
            {
                Block top = BlockManager.Instance.TopTerrainBlock(origin.x + x, origin.z + z);
                if (top != null)
                {
                    targetList.Add(top.Position);
                }
            }
        }
    }

    /// <summary>
    /// Of the given positions, those holding a deposit a mine may link.
    /// </summary>
    public static void LoadMiningLinkedPositions(HashSet<GridPos> targetList, GridPos origin, HashSet<GridPos> sourcePositions)
    {
        foreach (GridPos p in sourcePositions)
        {
            Block b = BlockManager.Instance.GetBlock(p);
            if (b != null && b.itemSource != null && ShouldLinkPosition(p, BuildingType.Mine, origin))
            {
                targetList.Add(p);
            }
        }
    }

    /// <summary>
    /// Walks the mine shafts joined to the mine, then links every deposit in reach of the mine or
    /// of one of its shafts.
    /// </summary>
    public void CalcMineLinkedPositions()
    {
        if (isMineShaftNetworkStale || cachedMineShaftNetwork.Count == 0)
        {
            CalcMineShaftNetwork();
        }

        var reach = new HashSet<GridPos>(new GridPosEqualityComparer());
        LoadMineShaftInfluenceGrid(reach, block.Position);
        foreach (GridPos shaftPos in cachedMineShaftNetwork)
        {
            for (int dir = 0; dir < 4; dir++)
            {
                reach.Add(shaftPos.Offset(dir));
            }
            reach.Add(shaftPos);
        }

        var linked = new HashSet<GridPos>(new GridPosEqualityComparer());
        LoadMiningLinkedPositions(linked, block.Position, reach);
        foreach (GridPos p in linked)
        {
            Block b = BlockManager.Instance.GetBlock(p);
            linkedItemSources.AddChild(b.itemSource, true);
        }
        foreach (GridPos shaftPos in cachedMineShaftNetwork)
        {
            Block b = BlockManager.Instance.GetBlock(shaftPos);
            if (b != null && b.pathStructure != null)
            {
                linkedStructures.AddChild(b.pathStructure, true);
            }
        }

        isResourceNetworkStale = false;
    }

    /// <summary>
    /// Collects the shafts reached from the mine's footprint edge, stepping from shaft to shaft.
    /// </summary>
    void CalcMineShaftNetwork()
    {
        cachedMineShaftNetwork.Clear();
        var open = new Queue<GridPos>();

        var footprint = new HashSet<GridPos>(new GridPosEqualityComparer());
        LoadBuildingFootprint(type, footprint, block.Position, facingDir);
        foreach (GridPos p in footprint)
        {
            for (int dir = 0; dir < 4; dir++)
            {
                TryAddShaft(p.Offset(dir), open);
            }
        }
        while (open.Count > 0)
        {
            GridPos p = open.Dequeue();
            for (int dir = 0; dir < 4; dir++)
            {
                TryAddShaft(p.Offset(dir), open);
            }
        }
        isMineShaftNetworkStale = false;
    }

    void TryAddShaft(GridPos p, Queue<GridPos> open)
    {
        if (cachedMineShaftNetwork.Contains(p))
        {
            return;
        }
        Block top = BlockManager.Instance.TopTerrainBlock(p.x, p.z);
        if (top != null && top.pathStructure is MineShaft)
        {
            cachedMineShaftNetwork.Add(top.Position);
            open.Enqueue(top.Position);
        }
    }

    /// <summary>
    /// A mine with nothing to dig is flagged.
    /// </summary>
    protected override EntityAlertType GetCurrentEntityAlertState()
    {
        if (!GameManager.isLoading && linkedItemSources.childEntities.Count == 0)
        {
            return EntityAlertType.NoNearbyMinerals;
        }
        return base.GetCurrentEntityAlertState();
    }
}
