/// <summary>
/// A merge point that favours the input from behind: while a mover from behind is held up waiting
/// for the sorter, movers from the sides may not enter.
/// </summary>
public class PrioritySorter : PathLogicStructure
{
    private ItemConveyor waitingPriorityAgent;

    /// <summary>
    /// Side inputs wait while a mover from behind is queued; nothing enters against the facing.
    /// </summary>
    public bool IsNavigableDirectionIn(MoveDir movementDirectionIntoNode)
    {
        int side = LocalEntrySide(movementDirectionIntoNode);
        if (side == 2)
        {
            return false;
        }
        if (side == 0)
        {
            return true;
        }
        return waitingPriorityAgent == null || waitingPriorityAgent.isBeingRemoved;
    }

    /// <summary>
    /// A mover from behind that finds the sorter occupied is queued ahead of the sides.
    /// </summary>
    public void OnAgentBlocked(ItemConveyor agent)
    {
        if (agent.occupiedNode == null)
        {
            return;
        }
        if (IsFromBehind(agent))
        {
            waitingPriorityAgent = agent;
        }
    }

    public void OnAgentEntered(ItemConveyor agent)
    {
        if (agent == waitingPriorityAgent || (waitingPriorityAgent != null && waitingPriorityAgent.isBeingRemoved))
        {
            waitingPriorityAgent = null;
        }
    }

    bool IsFromBehind(ItemConveyor agent)
    {
        GridPos behind = block.Position.Offset(GridData.Inverse(facingDir));
        GridPos agentPos = agent.occupiedNode.position;
        return agentPos.x == behind.x && agentPos.z == behind.z;
    }
}
