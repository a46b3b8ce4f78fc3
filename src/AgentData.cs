using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Saved state of a worker, vehicle or moving item: what it is, where it stands, what it carries
/// and its behaviors. Everything else is kept in the property table.
/// </summary>
[Serializable]
public class AgentData : PropertyList
{
    public ItemType agentType;
    public int targetID;
    public List<BehaviorData> behaviors;
    public List<ItemSlot> inventory;
    public MoveDir moveDir;
    public string moveState;
    public string occupiedNodeString;
    public string recalcCooldown;

    public AgentData()
    {
        targetID = int.MaxValue;
    }

    /// <summary>
    /// Turns the facing with the clipboard, one step at a time.
    /// </summary>
    public override void RotateData(bool reverse)
    {
        if (moveDir != MoveDir.None && moveDir != MoveDir.Up && moveDir != MoveDir.Down)
        {
            moveDir = GridData.RotatedMoveDir(moveDir, reverse);
        }
        RotateDirProperty("lastMoveDir", reverse);
        RotateDirProperty("queuedMoveDir", reverse);
    }

    void RotateDirProperty(string key, bool reverse)
    {
        if (TryGetMoveDir(key, out MoveDir dir) && dir != MoveDir.None && dir != MoveDir.Up && dir != MoveDir.Down)
        {
            SetMoveDir(key, GridData.RotatedMoveDir(dir, reverse));
        }
    }

    /// <summary>
    /// Writes a placement worked out by the cursor over the saved position, so the agent is created
    /// where it is placed rather than where it was copied.
    /// </summary>
    public void ApplyAttachData(AttachData attachData)
    {
        if (attachData == null || attachData.occupiedNode == null)
        {
            return;
        }

        occupiedNodeString = attachData.occupiedNode.SerializedValue();
        moveDir = attachData.moveDir;
        SetNodeProperty("lastPathNode", attachData.previousNode);
        SetNodeProperty("nextPathNode", attachData.nextPathNode ?? attachData.occupiedNode);
        SetNodeProperty("queuedPathNode", attachData.queuedPathNode);
        SetNodeProperty("occ2", attachData.secondaryOccupied);
        SetNodeProperty("prev2", attachData.secondaryPreviousNode);
        SetFloat("prog", attachData.progressToNextNode);
        SetMoveDirOrRemove("lastMoveDir", attachData.lastMoveDir);
        SetMoveDirOrRemove("queuedMoveDir", attachData.queuedMoveDir);

        // Links are kept only to units that exist; a link to nothing is dropped.
        SetTargetIdOrRemove("parentMover", attachData.parentMoverId);
        SetTargetIdOrRemove("childMover", attachData.childMoverId);
    }

    void SetMoveDirOrRemove(string key, MoveDir dir)
    {
        if (dir == MoveDir.None)
        {
            RemoveProperty(key);
        }
        else
        {
            SetMoveDir(key, dir);
        }
    }

    void SetTargetIdOrRemove(string key, int id)
    {
        if (id == int.MaxValue)
        {
            RemoveProperty(key);
        }
        else
        {
            SetTargetId(key, id);
        }
    }

    /// <summary>
    /// Creates the agent or vehicle and loads this state into it. Behaviors are loaded separately
    /// by LoadBehavior, once every agent they may refer to exists. Returns null when the saved node
    /// cannot be found.
    /// </summary>
    public ItemConveyor CreateAgent()
    {
        NavData node = NavData.DeserializedNode(occupiedNodeString);
        if (node == null)
        {
            Debug.LogError("Unable to create " + agentType + " at missing node " + occupiedNodeString);
            return null;
        }

        ItemConveyor conveyor;
        if (agentType.IsItemAgent())
        {
            int id = targetID == int.MaxValue ? TargetManager.GetNextID() : targetID;
            conveyor = AgentManager.Instance.CreateAgentWithID(agentType, node.position, id);
        }
        else
        {
            conveyor = AgentManager.Instance.CreateItemConveyor(agentType, node.position);
            if (conveyor == null)
            {
                return null;
            }
            if (conveyor is ITargetable targetable)
            {
                if (targetID == int.MaxValue)
                {
                    TargetManager.Add(targetable);
                }
                else
                {
                    TargetManager.Add(targetable, targetID);
                }
            }
            // Moving items are only simulated while on the active list.
            if (conveyor is AutoMover mover && !(conveyor is RailCart))
            {
                AgentManager.Instance.SetAsActiveMover(mover);
            }
        }

        conveyor.LoadFromData(this);
        // Loading removes a unit whose node is gone, which leaves it without an occupied node.
        if (conveyor.occupiedNode == null)
        {
            return null;
        }
        conveyor.MoveToCurrentPositionAndRotation();
        return conveyor;
    }

    /// <summary>
    /// Rebuilds the behaviors of the agent created from this data, found by its id.
    /// </summary>
    public void LoadBehavior()
    {
        if (targetID == int.MaxValue)
        {
            return;
        }

        ItemAgent agent = TargetManager.Get(targetID) as ItemAgent;
        if (agent == null || agent.isBeingRemoved)
        {
            return;
        }

        agent.LoadBehaviorFromData(behaviors);
        // An agent whose current behavior was not restored picks one again straight away.
        if (agent.currentBehavior == null && agent.commandBehaviors.Count > 0)
        {
            agent.QueueBehaviorRecalc(0f);
        }
    }

    public override void Clear()
    {
        base.Clear();
        agentType = ItemType.None;
        targetID = int.MaxValue;
        behaviors = null;
        inventory = null;
        moveDir = MoveDir.None;
        moveState = null;
        occupiedNodeString = null;
        recalcCooldown = null;
    }
}
