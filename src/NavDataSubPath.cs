using UnityEngine;

/// <summary>
/// One lane point of a road node, a quarter block from its centre toward side subIndex. It shares
/// its parent's grid position and block, and serializes as "position/index".
/// </summary>
public class NavDataSubPath : NavData
{
    public readonly NavData parentNode;
    public readonly int subIndex;

    public NavDataSubPath(NavData parent, int index) : base(parent.position)
    {
        parentNode = parent;
        subIndex = index;
        isSubNode = true;
    }

    public override NavData ParentNode()
    {
        return parentNode;
    }

    public override void CreateMetadata()
    {
        navMetadata = new NavMetadataGround();
    }

    public override NavDataType DataType()
    {
        return NavDataType.RoadSubNode;
    }

    public override Vector3 WorldVector()
    {
        return parentNode.WorldVector() + GridPos.VectorForBlockDir(subIndex) * .25f;
    }

    public override void CalcLocalMetadataNavHeights()
    {
        // Lanes lie on their parent's surface, so they take its centre and edge heights.
        var parentMetadata = parentNode.GetOrCreateLocalMetadata();
        navMetadata.pathNavCenter = parentMetadata.pathNavCenter;
        for (int i = 0; i < 4; i++)
        {
            navMetadata.SetGlobalNavEdge(i, parentMetadata.GetGlobalNavEdge(i));
        }
    }

    /// <summary>
    /// Toward its own side a lane leads off the tile, back toward the centre it leads to the
    /// parent, and sideways it zigzags to the neighbouring lane of the same tile.
    /// </summary>
    public override NavData CalcAgentPathNeighbor(int dirInt)
    {
        if (dirInt == subIndex)
            return parentNode.CalcAgentPathNeighbor(dirInt);

        if (dirInt == GridData.Inverse(subIndex))
            return parentNode;

        if (dirInt >= 0 && dirInt < 4)
        {
            var siblings = parentNode.SubNodes();
            return siblings?[dirInt];
        }

        return null;
    }

    public override void CalcNavNeighbors()
    {
        base.CalcNavNeighbors();

        if (!(navMetadata is NavMetadataGround g) || g.subNodeNeighbors == null)
            return;

        for (int i = 0; i < 4; i++)
        {
            g.subNodeNeighbors[i] = null;
        }

        // Leaving the tile on its own side, a lane meets the facing lane of a neighbouring road.
        var outward = navMetadata.navNeighbors[subIndex];
        var outwardSubNodes = outward?.SubNodes();
        if (outwardSubNodes != null)
            g.subNodeNeighbors[subIndex] = outwardSubNodes[GridData.Inverse(subIndex)];

        for (int i = 0; i < 4; i++)
        {
            if (i != subIndex && i != GridData.Inverse(subIndex))
                g.subNodeNeighbors[i] = navMetadata.navNeighbors[i];
        }
    }

    public override string SerializedValue()
    {
        return GridPos.Write(position) + "/" + subIndex;
    }

    public override string ToString()
    {
        return "SubNav " + position + "/" + subIndex;
    }
}
