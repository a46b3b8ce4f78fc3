using UnityEngine;

/// <summary>
/// A node of an overlay layer (y of 1000 or more) that stands for the ground beneath it, such as a
/// mine shaft. It lies at the ground height of its column rather than at the overlay height.
/// </summary>
public class NavDataOverlay : NavData
{
    public NavDataOverlay(GridPos p) : base(p)
    {
    }

    public override NavDataType DataType()
    {
        return NavDataType.Overlay;
    }

    public override Vector3 WorldVector()
    {
        var groundY = TerrainManager.MinBlockYForGlobalCoord(position.x, position.z);
        return new Vector3(position.x, groundY * .5f, position.z);
    }

    public override void CalcLocalMetadataNavHeights()
    {
        navMetadata.pathNavCenter = navMetadata.worldVector.y;
        navMetadata.SetGlobalNavEdges(navMetadata.pathNavCenter);
    }
}
