using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// A block position on the grid. x and z are whole world units; y counts half-unit steps, so y 4
/// sits at world height 2. Heights of 1000 and above hold the overlay layers. Grid directions
/// are 0 N (+z), 1 E (+x), 2 S, 3 W, 4 NE, 5 SE, 6 SW, 7 NW, 8 up and 9 down.
/// </summary>
[Serializable]
public struct GridPos : IEquatable<GridPos>
{
    public int x;
    public int y;
    public int z;

    public static readonly GridPos Zero = new GridPos(0, 0, 0);

    public GridPos(int x, int y, int z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    /// <summary>
    /// Rounds each axis, so a hit normal of (0, 1, 0) becomes the offset to the block above.
    /// </summary>
    public GridPos(Vector3 v)
    {
        x = Mathf.RoundToInt(v.x);
        y = Mathf.RoundToInt(v.y);
        z = Mathf.RoundToInt(v.z);
    }

    public float worldY => y * 0.5f;

    public Vector3 WorldVector => new Vector3(x, y * 0.5f, z);

    /// <summary>
    /// The raw axes, with y not scaled to world height.
    /// </summary>
    public Vector3 Vector => new Vector3(x, y, z);

    public bool isOverlay => y >= 1000;

    public Coord AsCoord => new Coord(x, z);

    public GridPos Up => new GridPos(x, y + 1, z);

    public GridPos Down => new GridPos(x, y - 1, z);

    public Coord GetCoord()
    {
        return new Coord(x, z);
    }

    public Vector3 WorldVectorPlus(float heightOffset)
    {
        return new Vector3(x, y * 0.5f + heightOffset, z);
    }

    public Vector3 VectorWithHeight(float worldHeight)
    {
        return new Vector3(x, worldHeight, z);
    }

    public Vector3 WithWorldHeight(float worldHeight)
    {
        return new Vector3(x, worldHeight, z);
    }

    public GridPos WithGridHeight(int gridY)
    {
        return new GridPos(x, gridY, z);
    }

    public GridPos Offset(GridPos offset)
    {
        return new GridPos(x + offset.x, y + offset.y, z + offset.z);
    }

    /// <summary>
    /// Steps one block in a grid direction; any other value leaves the position as it is.
    /// </summary>
    public GridPos Offset(int dir)
    {
        if (dir < 0 || dir > 9)
        {
            return this;
        }
        return new GridPos(x + GridData.offsetX[dir], y + GridData.offsetY[dir], z + GridData.offsetZ[dir]);
    }

    public GridPos Offset(MoveDir dir)
    {
        return Offset(GlobalDirForMoveDir(dir));
    }

    public GridPos Minus(GridPos other)
    {
        return new GridPos(x - other.x, y - other.y, z - other.z);
    }

    /// <summary>
    /// Turns this offset about the origin by quarter turns, clockwise seen from above: one step
    /// takes (0, 0, 1) to (1, 0, 0).
    /// </summary>
    public GridPos Rotated(int steps)
    {
        int rx = x;
        int rz = z;
        for (int i = ((steps % 4) + 4) % 4; i > 0; i--)
        {
            int t = rx;
            rx = rz;
            rz = -t;
        }
        return new GridPos(rx, y, rz);
    }

    /// <summary>
    /// The grid direction this offset names, or -1 when it is no single step.
    /// </summary>
    public int CalcDir()
    {
        return GridData.DirForOffset(x, y, z);
    }

    /// <summary>
    /// The direction whose step has the signs of the difference, so a position straight up gives 8
    /// and one north-east on the same level gives 4. A difference on y and another axis gives -1.
    /// </summary>
    public int DirTo(GridPos other)
    {
        return GridData.DirForOffset(Math.Sign(other.x - x), Math.Sign(other.y - y), Math.Sign(other.z - z));
    }

    /// <summary>
    /// N, E, S or W along the larger horizontal difference; -1 for the same column.
    /// </summary>
    public int CardinalDirTo(GridPos other)
    {
        int dx = other.x - x;
        int dz = other.z - z;
        if (dx == 0 && dz == 0)
        {
            return -1;
        }
        if (Math.Abs(dx) > Math.Abs(dz))
        {
            return dx > 0 ? 1 : 3;
        }
        return dz > 0 ? 0 : 2;
    }

    /// <summary>
    /// Steps along x, y and z added up.
    /// </summary>
    public int BlockDistance(GridPos other)
    {
        return Math.Abs(other.x - x) + Math.Abs(other.y - y) + Math.Abs(other.z - z);
    }

    /// <summary>
    /// Steps along x and z added up; height is ignored.
    /// </summary>
    public int CoordDistance(GridPos other)
    {
        return Math.Abs(other.x - x) + Math.Abs(other.z - z);
    }

    /// <summary>
    /// A square test on x and z with the radius included.
    /// </summary>
    public bool IsInRadius(GridPos origin, int radius)
    {
        return Math.Abs(x - origin.x) <= radius && Math.Abs(z - origin.z) <= radius;
    }

    public GridPos OverlayLayerPos(StructureOverlayLayer layer)
    {
        foreach (OverlayLayerConfig config in Data.Instance.visibleOverlayLayers)
        {
            if (config.layer == layer)
            {
                return WithGridHeight(config.gridY);
            }
        }
        return this;
    }

    /// <summary>
    /// None for a height that no overlay layer uses.
    /// </summary>
    public static StructureOverlayLayer OverlayLayerForGridHeight(int gridY)
    {
        foreach (OverlayLayerConfig config in Data.Instance.visibleOverlayLayers)
        {
            if (config.gridY == gridY)
            {
                return config.layer;
            }
        }
        return StructureOverlayLayer.None;
    }

    public static MoveDir MoveDirForGlobalDir(int dir)
    {
        if (dir >= 0 && dir < 4)
        {
            return (MoveDir)dir;
        }
        if (dir == 8)
        {
            return MoveDir.Up;
        }
        if (dir == 9)
        {
            return MoveDir.Down;
        }
        return MoveDir.None;
    }

    public static int GlobalDirForMoveDir(MoveDir dir)
    {
        switch (dir)
        {
            case MoveDir.N:
            case MoveDir.E:
            case MoveDir.S:
            case MoveDir.W:
                return (int)dir;
            case MoveDir.Up:
                return 8;
            case MoveDir.Down:
                return 9;
            default:
                return -1;
        }
    }

    /// <summary>
    /// One step in the direction; diagonals are (±1, 0, ±1), not normalized.
    /// </summary>
    public static Vector3 VectorForBlockDir(int dir)
    {
        if (dir < 0 || dir > 9)
        {
            return Vector3.zero;
        }
        return new Vector3(GridData.offsetX[dir], GridData.offsetY[dir], GridData.offsetZ[dir]);
    }

    public static Vector3 VectorForBlockDir(MoveDir dir)
    {
        return VectorForBlockDir(GlobalDirForMoveDir(dir));
    }

    /// <summary>
    /// True when the two sets share a position: a footprint touching a reach counts as in it.
    /// </summary>
    public static bool IsSetInSet(HashSet<GridPos> container, HashSet<GridPos> subset)
    {
        if (container == null || subset == null)
        {
            return false;
        }
        foreach (GridPos p in subset)
        {
            if (container.Contains(p))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Writes "x,y,z", which TryReadPosition reads back.
    /// </summary>
    public static string Write(GridPos p)
    {
        return p.x.ToString(CultureInfo.InvariantCulture) + "," + p.y.ToString(CultureInfo.InvariantCulture) + "," +
               p.z.ToString(CultureInfo.InvariantCulture);
    }

    public static bool TryReadPosition(string s, out GridPos p)
    {
        p = Zero;
        if (s == null)
        {
            return false;
        }
        string[] parts = s.Split(',');
        if (parts.Length != 3
            || !int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int px)
            || !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int py)
            || !int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out int pz))
        {
            return false;
        }
        p = new GridPos(px, py, pz);
        return true;
    }

    /// <summary>
    /// Reads "x,y,z" with decimals under the invariant culture.
    /// </summary>
    public static bool TryReadVector(string s, out Vector3 v)
    {
        v = Vector3.zero;
        if (s == null)
        {
            return false;
        }
        string[] parts = s.Split(',');
        if (parts.Length != 3
            || !float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float vx)
            || !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float vy)
            || !float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float vz))
        {
            return false;
        }
        v = new Vector3(vx, vy, vz);
        return true;
    }

    public bool Matches(GridPos other)
    {
        return x == other.x && y == other.y && z == other.z;
    }

    public bool Equals(GridPos other)
    {
        return x == other.x && y == other.y && z == other.z;
    }

    public override bool Equals(object obj)
    {
        return obj is GridPos other && Equals(other);
    }

    public override int GetHashCode()
    {
        return (x, y, z).GetHashCode();
    }

    public override string ToString()
    {
        return "(" + x + ", " + y + ", " + z + ")";
    }
}
