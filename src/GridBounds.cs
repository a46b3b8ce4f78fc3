using UnityEngine;

/// <summary>
/// The box of grid positions between two or more corners, with every bound included.
/// </summary>
public class GridBounds
{
    public int minX;
    public int minY;
    public int minZ;
    public int maxX;
    public int maxY;
    public int maxZ;

    public GridBounds()
    {
        Reset();
    }

    /// <summary>
    /// Empties the box, so the first Assess sets every bound.
    /// </summary>
    public void Reset()
    {
        minX = minY = minZ = int.MaxValue;
        maxX = maxY = maxZ = int.MinValue;
    }

    public void Assess(GridPos p)
    {
        if (p.x < minX) minX = p.x;
        if (p.y < minY) minY = p.y;
        if (p.z < minZ) minZ = p.z;
        if (p.x > maxX) maxX = p.x;
        if (p.y > maxY) maxY = p.y;
        if (p.z > maxZ) maxZ = p.z;
    }

    /// <summary>
    /// From the world position of the lowest corner block to that of the highest, so one block
    /// gives a box of size zero.
    /// </summary>
    public Bounds GetWorldBounds()
    {
        Bounds b = new Bounds();
        b.SetMinMax(new GridPos(minX, minY, minZ).WorldVector, new GridPos(maxX, maxY, maxZ).WorldVector);
        return b;
    }
}
