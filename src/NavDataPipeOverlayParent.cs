using UnityEngine;

/// <summary>
/// A pipe node of a flat overlay layer. Pipes there cannot pass over one another, so where a pipe
/// crosses straight through on both axes this node carries the north-south flow and an alt node
/// at the same position carries the east-west flow. The alt node serializes as "position/alt".
/// </summary>
public class NavDataPipeOverlayParent : NavData
{
    private NavDataPipeOverlayParent altNode;
    private readonly NavDataPipeOverlayParent crossingParent;

    public NavDataPipeOverlayParent(GridPos p) : base(p)
    {
    }

    private NavDataPipeOverlayParent(NavDataPipeOverlayParent parent) : base(parent.position)
    {
        crossingParent = parent;
        isAltNode = true;
    }

    public override NavDataType DataType()
    {
        return isAltNode ? NavDataType.PipeOverlayAlt : NavDataType.PipeOverlayParent;
    }

    public override NavData AltNode()
    {
        return altNode;
    }

    public override NavData ParentNode()
    {
        return crossingParent;
    }

    public override void LoadBlockAttributes(Block b, NavPathType precalculatedPathType)
    {
        base.LoadBlockAttributes(b, precalculatedPathType);

        if (isAltNode)
            return;

        if (IsCrossing())
        {
            if (altNode == null)
                altNode = new NavDataPipeOverlayParent(this);
            altNode.LoadBlockAttributes(b, precalculatedPathType);
        }
        else if (altNode != null)
        {
            // An alt node still carrying an agent stays until the agent has left.
            if (altNode.IsOccupiedRecursive())
            {
                altNode.QueueForReAssess();
            }
            else
            {
                altNode.RemoveDependentData();
                altNode = null;
            }
        }
    }

    /// <summary>
    /// True when the pipe here runs straight through on both axes, one inlet and one outlet each.
    /// </summary>
    private bool IsCrossing()
    {
        var pipe = pathStructure as PipePath ?? GetStructure() as PipePath;
        if (pipe == null)
            return false;

        return IsFlowThroughAxis(pipe, MoveDir.N, MoveDir.S) && IsFlowThroughAxis(pipe, MoveDir.E, MoveDir.W);
    }

    private static bool IsFlowThroughAxis(PipePath pipe, MoveDir a, MoveDir b)
    {
        return (pipe.HasPathInletFacing(a) && pipe.HasPathOutletFacing(b)) ||
               (pipe.HasPathInletFacing(b) && pipe.HasPathOutletFacing(a));
    }

    private bool IsCrossingLaneDir(int dirInt)
    {
        if (isAltNode)
            return dirInt == 1 || dirInt == 3;

        if (altNode != null)
            return dirInt == 0 || dirInt == 2;

        return true;
    }

    public override NavData CalcAgentPathNeighbor(int dirInt)
    {
        if (!IsCrossingLaneDir(dirInt))
            return null;

        var n = base.CalcAgentPathNeighbor(dirInt);

        // East-west movers enter a crossing neighbour through its alt node.
        if (n is NavDataPipeOverlayParent neighbor && neighbor.altNode != null && (dirInt == 1 || dirInt == 3))
            return neighbor.altNode;

        return n;
    }

    public override void CalcLocalMetadata()
    {
        base.CalcLocalMetadata();

        if (altNode?.navMetadata != null)
            altNode.CalcLocalMetadata();
    }

    public override void CalcNavNeighbors()
    {
        base.CalcNavNeighbors();

        altNode?.CalcOrCreateMatchingNeighborsIfNecessary();
    }

    public override bool IsOccupiedRecursive()
    {
        return isOccupied || (altNode != null && altNode.isOccupied);
    }

    public override void ClearOccupyingAgentsRecursive()
    {
        base.ClearOccupyingAgentsRecursive();
        altNode?.ClearOccupyingAgentsRecursive();
    }

    public override void RemoveDependentData()
    {
        base.RemoveDependentData();
        altNode?.RemoveDependentData();
    }

    public override string SerializedValue()
    {
        if (isAltNode)
            return GridPos.Write(position) + "/alt";

        return base.SerializedValue();
    }
}
