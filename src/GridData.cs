using UnityEngine;

/// <summary>
/// Grid directions and the fill data of one block. Directions: 0 N (+z), 1 E (+x), 2 S, 3 W, then
/// the corners 4 NE, 5 SE, 6 SW, 7 NW, then 8 up and 9 down. One rotation step turns clockwise
/// seen from above (N to E); corner indices 0 to 3 rotate the same way as 4 to 7.
/// </summary>
public class GridData
{
    public static readonly int[] offsetX = { 0, 1, 0, -1, 1, 1, -1, -1, 0, 0 };
    public static readonly int[] offsetY = { 0, 0, 0, 0, 0, 0, 0, 0, 1, -1 };
    public static readonly int[] offsetZ = { 1, 0, -1, 0, 1, -1, -1, 1, 0, 0 };

    /// <summary>
    /// The four sides and the faces above and below.
    /// </summary>
    public static readonly int[] faceDirections = { 0, 1, 2, 3, 8, 9 };

    /// <summary>
    /// Indexed by horizontal grid direction.
    /// </summary>
    public static readonly MoveDir[] moveDirections = { MoveDir.N, MoveDir.E, MoveDir.S, MoveDir.W };

    private readonly float[] corners = new float[4];

    /// <summary>
    /// Terrain under the block raised by the structures in it and in the block below.
    /// </summary>
    public GroundFillData combinedFillData;

    public void LoadLocalFillMetadata(Block block)
    {
        GridPos pos = block.Position;
        TerrainManager.LoadCornersForPos(pos.x, pos.z, corners);
        RaiseCornersForStructure(block.structure);
        Block below = BlockManager.Instance.GetBlock(pos.Down);
        if (below != null)
        {
            RaiseCornersForStructure(below.structure);
        }
        combinedFillData = FillCalculator.FillDataForCorners(corners, pos.y * 0.5f);
    }

    private void RaiseCornersForStructure(Structure structure)
    {
        if (structure == null)
        {
            return;
        }
        float baseHeight = structure.block.Position.y * 0.5f;
        for (int i = 0; i < 4; i++)
        {
            float h = structure.NavEdgeHeightForWorldDir(i + 4) + baseHeight;
            if (h > corners[i])
            {
                corners[i] = h;
            }
        }
    }

    /// <summary>
    /// The direction of the step (dx, dy, dz), or -1 when it is none of the ten.
    /// </summary>
    public static int DirForOffset(int dx, int dy, int dz)
    {
        for (int i = 0; i < 10; i++)
        {
            if (offsetX[i] == dx && offsetY[i] == dy && offsetZ[i] == dz)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Sides and corners turn by quarter steps within their own group; up, down and other values
    /// are returned unchanged.
    /// </summary>
    public static int Rotate(int dir, int steps)
    {
        if (dir >= 0 && dir < 4)
        {
            return (((dir + steps) % 4) + 4) % 4;
        }
        if (dir >= 4 && dir < 8)
        {
            return 4 + (((dir - 4 + steps) % 4) + 4) % 4;
        }
        return dir;
    }

    public static int Inverse(int dir)
    {
        if (dir == 8)
        {
            return 9;
        }
        if (dir == 9)
        {
            return 8;
        }
        return Rotate(dir, 2);
    }

    /// <summary>
    /// The direction as seen by something facing facingDir, where its front is 0.
    /// </summary>
    public static int LocalDirFromGlobalFacing(int globalDir, int facingDir)
    {
        return Rotate(globalDir, -facingDir);
    }

    public static MoveDir InverseMove(MoveDir dir)
    {
        switch (dir)
        {
            case MoveDir.N:
                return MoveDir.S;
            case MoveDir.S:
                return MoveDir.N;
            case MoveDir.E:
                return MoveDir.W;
            case MoveDir.W:
                return MoveDir.E;
            case MoveDir.Up:
                return MoveDir.Down;
            case MoveDir.Down:
                return MoveDir.Up;
            default:
                return MoveDir.None;
        }
    }

    public static MoveDir RotateMoveDir(MoveDir dir, int steps)
    {
        if (dir < MoveDir.N || dir > MoveDir.W)
        {
            return dir;
        }
        return (MoveDir)Rotate((int)dir, steps);
    }

    public static MoveDir RotatedMoveDir(MoveDir dir, bool reverse)
    {
        return RotateMoveDir(dir, reverse ? -1 : 1);
    }

    /// <summary>
    /// Turn about y from north, clockwise; sides are quarter turns and corners sit between them.
    /// Up, down and other values give 0.
    /// </summary>
    public static float RadiansForDir(int dir)
    {
        if (dir >= 0 && dir < 4)
        {
            return dir * Mathf.PI * 0.5f;
        }
        if (dir >= 4 && dir < 8)
        {
            return (dir - 4) * Mathf.PI * 0.5f + Mathf.PI * 0.25f;
        }
        return 0f;
    }

    public static Quaternion RotationForDir(int dir)
    {
        return Quaternion.Euler(0f, RadiansForDir(dir) * Mathf.Rad2Deg, 0f);
    }

    public static Quaternion RotationForDir(MoveDir dir)
    {
        return RotationForDir(GridPos.GlobalDirForMoveDir(dir));
    }

    /// <summary>
    /// The corner's side on each axis: corner 0 (NE) is (1, 1), then clockwise; 4 to 7 name the
    /// same corners.
    /// </summary>
    public static Coord OffsetForCorner(int corner)
    {
        int dir = 4 + (((corner % 4) + 4) % 4);
        return new Coord(offsetX[dir], offsetZ[dir]);
    }
}
