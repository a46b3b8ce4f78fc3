using System;
using UnityEngine;

/// <summary>
/// The saved form of one block: its position as "x,y,z" and the data of each entity in it.
/// Restoring runs in two passes, RestoreBlock for every block first and RestoreBlockObjects after,
/// so entities that look at neighbouring blocks find them.
/// </summary>
[Serializable]
public class BlockData
{
    public string positionString;
    public StructureData structure;
    public StructureData overlay;
    public StructureData pathStructure;
    public BuildingData building;
    public ItemSourceData itemSource;

    /// <summary>
    /// Water level of old saves; read by nothing now, kept so their key is recognised.
    /// </summary>
    public int water;

    [NonSerialized]
    private bool isLoadPosCached;
    [NonSerialized]
    private GridPos loadPos;

    public BlockData()
    {
    }

    public BlockData(Block b)
    {
        positionString = GridPos.Write(b.Position);
        structure = DataForStructure(b.structure);
        overlay = DataForStructure(b.overlayStructure);
        pathStructure = DataForStructure(b.pathStructure);
        building = b.building?.GetData();
        itemSource = b.itemSource?.GetData();
    }

    private static StructureData DataForStructure(Structure s)
    {
        if (s == null)
        {
            return null;
        }
        StructureData d = new StructureData();
        s.GetData(d);
        return d;
    }

    /// <summary>
    /// The position read from positionString, parsed once; an unreadable string gives the origin.
    /// </summary>
    public GridPos cachedLoadPos
    {
        get
        {
            if (!isLoadPosCached)
            {
                if (!GridPos.TryReadPosition(positionString, out loadPos))
                {
                    Debug.LogError("Unreadable block position '" + positionString + "'");
                }
                isLoadPosCached = true;
            }
            return loadPos;
        }
    }

    public void RestoreBlock()
    {
        BlockManager.Instance.CreateEmptyBlock(cachedLoadPos);
    }

    public void RestoreBlockObjects()
    {
        BlockManager bm = BlockManager.Instance;
        GridPos p = cachedLoadPos;
        RestoreStructure(structure, p);
        RestoreStructure(pathStructure, p);
        RestoreStructure(overlay, p);
        if (building != null)
        {
            Building b = bm.CreateBuilding(building.type, p, building.facingDir, building.targetID);
            b.PerformLoadFromData(building);
        }
        if (itemSource != null)
        {
            float grow;
            bool isGrown = !itemSource.TryGetFloat("grow", out grow);
            ItemSource source = bm.CreateItemSource(itemSource.item, p, isGrown, itemSource.targetID);
            source.PerformLoadFromData(itemSource);
        }
    }

    private static void RestoreStructure(StructureData data, GridPos p)
    {
        if (data == null)
        {
            return;
        }
        Structure s = BlockManager.Instance.CreateStructure(data.structureType, p, data.facingDir, data.targetID);
        s.PerformLoadFromData(data);
    }
}
