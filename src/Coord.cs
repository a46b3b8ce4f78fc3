using System;
using UnityEngine;

/// <summary>
/// A column on the grid (x and z), used both for global block columns and for terrain chunk
/// indices. Directions follow GridPos: 0 N (+z), 1 E (+x), 2 S, 3 W, then the diagonals 4 to 7.
/// </summary>
[Serializable]
public struct Coord : IEquatable<Coord>
{
    public int x;
    public int z;

    public Coord(int x, int z)
    {
        this.x = x;
        this.z = z;
    }

    public Coord Offset(Coord offset)
    {
        return new Coord(x + offset.x, z + offset.z);
    }

    /// <summary>
    /// Steps one column in a horizontal direction; up, down and other values leave it as it is.
    /// </summary>
    public Coord Offset(int dir)
    {
        if (dir < 0 || dir > 7)
        {
            return this;
        }
        return new Coord(x + GridData.offsetX[dir], z + GridData.offsetZ[dir]);
    }

    /// <summary>
    /// The direction whose step has the signs of the difference, or -1 for the same column.
    /// </summary>
    public int DirTo(Coord other)
    {
        return GridData.DirForOffset(Math.Sign(other.x - x), 0, Math.Sign(other.z - z));
    }

    /// <summary>
    /// Steps along x and z added up.
    /// </summary>
    public int GridDistanceFrom(Coord other)
    {
        return Math.Abs(other.x - x) + Math.Abs(other.z - z);
    }

    /// <summary>
    /// Distance from the map origin, steps along x and z added up: (64, -64) gives 128.
    /// </summary>
    public int Magnitude()
    {
        return Math.Abs(x) + Math.Abs(z);
    }

    public Vector3 WorldVectorWithHeight(float worldHeight)
    {
        return new Vector3(x, worldHeight, z);
    }

    /// <summary>
    /// Terrain whose lowest point is below sea level, or whose corners spread more than one world
    /// unit (two grid steps, where the fill turns into a cliff).
    /// </summary>
    public bool IsUnderwaterOrCliff()
    {
        (int minY, int maxY) = TerrainManager.MinMaxForGlobalCoord(x, z);
        return minY < Data.seaLevel || maxY - minY > 2;
    }

    public bool Equals(Coord other)
    {
        return x == other.x && z == other.z;
    }

    public override bool Equals(object obj)
    {
        return obj is Coord other && Equals(other);
    }

    public override int GetHashCode()
    {
        return x * 100000 + z;
    }

    public override string ToString()
    {
        return "(" + x + ", " + z + ")";
    }
}
