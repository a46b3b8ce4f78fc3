using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A set of world entities picked by the cursor: the hover group or the selection. Each entity
/// added or removed is reported through onEntityStateChanged, which the cursor wires to the
/// highlight or the selection handler, and each change of the group through onGroupStateChanged.
/// </summary>
public class CursorTargetGroup
{
    public readonly List<WorldEntity> worldEntities;
    public bool containsBehaviorAgent;
    public bool debug;

    public delegate void EntityStateChangedDelegate(WorldEntity entity, bool state);
    public delegate void GroupStateChangedDelegate();
    public EntityStateChangedDelegate onEntityStateChanged;
    public GroupStateChangedDelegate onGroupStateChanged;

    /// <summary>
    /// Set while the group is one whole train picked by SetTrainSelected; the cart clicked is
    /// then the first entity and counts as the primary one.
    /// </summary>
    bool isTrainSelection;

    public CursorTargetGroup()
    {
        worldEntities = new List<WorldEntity>();
    }

    public bool isAssigned => worldEntities.Count > 0;

    #region Changing the group

    public void Clear()
    {
        if (worldEntities.Count == 0)
        {
            return;
        }
        foreach (WorldEntity e in worldEntities)
        {
            onEntityStateChanged?.Invoke(e, false);
        }
        worldEntities.Clear();
        isTrainSelection = false;
        containsBehaviorAgent = false;
        onGroupStateChanged?.Invoke();
    }

    public void SetTarget(WorldEntity next)
    {
        Clear();
        AddEntity(next);
    }

    public void AddEntity(WorldEntity e)
    {
        if (e == null || worldEntities.Contains(e))
        {
            return;
        }
        worldEntities.Add(e);
        isTrainSelection = false;
        if (e is ItemAgent)
        {
            containsBehaviorAgent = true;
        }
        if (debug)
        {
            Debug.Log("Added to group: " + e.Title());
        }
        onEntityStateChanged?.Invoke(e, true);
        onGroupStateChanged?.Invoke();
    }

    public void RemoveEntity(WorldEntity e)
    {
        if (!worldEntities.Remove(e))
        {
            return;
        }
        onEntityStateChanged?.Invoke(e, false);
        RecalcContainsFlags();
        onGroupStateChanged?.Invoke();
    }

    /// <summary>
    /// Adds everything in the block: building, structures and resource.
    /// </summary>
    public void AddBlock(Block block)
    {
        AddEntity(block.building);
        AddEntity(block.structure);
        AddEntity(block.pathStructure);
        AddEntity(block.overlayStructure);
        AddEntity(block.itemSource);
    }

    /// <summary>
    /// The target's primary object becomes the whole group; a target without one empties it.
    /// </summary>
    public void SetFromTarget(CursorTarget target)
    {
        WorldEntity next = target.PrimaryTargetObject();
        if (worldEntities.Count == 1 && worldEntities[0] == next)
        {
            return;
        }
        Clear();
        AddEntity(next);
    }

    /// <summary>
    /// While a block or column region is dragged the group holds the region, so hovering leaves
    /// it alone.
    /// </summary>
    public void SetFromCursorHover(CustomCursor c)
    {
        if (c.selectionTool.isBlockOrColumnMode && c.selectionTool.isDraggingRegion)
        {
            return;
        }
        SetFromTarget(c.highlightedTarget);
    }

    public void ToggleFromTarget(CursorTarget target)
    {
        WorldEntity e = target.PrimaryTargetObject();
        if (e == null)
        {
            return;
        }
        if (worldEntities.Contains(e))
        {
            RemoveEntity(e);
        }
        else
        {
            AddEntity(e);
        }
    }

    public void CopyFromGroup(CursorTargetGroup other)
    {
        Clear();
        foreach (WorldEntity e in other.worldEntities)
        {
            AddEntity(e);
        }
    }

    /// <summary>
    /// Picks the cart's whole train, the clicked cart first. With clearExisting false the train
    /// is added to the group.
    /// </summary>
    public void SetTrainSelected(ItemConveyor cart, bool clearExisting)
    {
        if (clearExisting)
        {
            Clear();
        }
        AddEntity(cart);
        ItemConveyor head = cart;
        while (head.parentMover != null && head.parentMover != cart)
        {
            head = head.parentMover;
        }
        for (ItemConveyor c = head; c != null; c = c.childMover)
        {
            AddEntity(c);
            if (c.childMover == head)
            {
                break;
            }
        }
        isTrainSelection = clearExisting;
    }

    /// <summary>
    /// Entities added straight to worldEntities get their state and the group flags here.
    /// </summary>
    public void RecalcAllFlags()
    {
        foreach (WorldEntity e in worldEntities)
        {
            onEntityStateChanged?.Invoke(e, true);
        }
        RecalcContainsFlags();
        onGroupStateChanged?.Invoke();
    }

    void RecalcContainsFlags()
    {
        containsBehaviorAgent = false;
        foreach (WorldEntity e in worldEntities)
        {
            if (e is ItemAgent)
            {
                containsBehaviorAgent = true;
                break;
            }
        }
    }

    #endregion

    #region State handlers

    public void HighlightChangeDelegate(WorldEntity entity, bool state)
    {
        if (entity.isHighlighted != state)
        {
            entity.isHighlighted = state;
            entity.OnHighlightStateChanged();
        }
    }

    public void SelectionChangeDelegate(WorldEntity entity, bool state)
    {
        if (entity.isSelected != state)
        {
            entity.isSelected = state;
            entity.OnSelectedStateChanged();
        }
    }

    public void OnGroupHighlightChanged()
    {
        if (TileHighlightManager.Instance != null)
        {
            TileHighlightManager.Instance.isHighlightStale = true;
        }
    }

    public void OnGroupSelectionChanged()
    {
        if (TileHighlightManager.Instance != null)
        {
            TileHighlightManager.Instance.isHighlightStale = true;
            TileHighlightManager.Instance.areStaticHighlightsStale = true;
        }
    }

    #endregion

    #region Queries

    public WorldEntity SingleSelectedEntity()
    {
        return worldEntities.Count == 1 ? worldEntities[0] : null;
    }

    public Building SingleBuilding()
    {
        return SingleSelectedEntity() as Building;
    }

    public bool TryGetSingleEntity<T>(out T result) where T : WorldEntity
    {
        result = SingleSelectedEntity() as T;
        return result != null;
    }

    /// <summary>
    /// The one selected entity, or the clicked cart of a selected train.
    /// </summary>
    public bool TryGetPrimaryEntity(out WorldEntity result)
    {
        if (worldEntities.Count == 1 || (isTrainSelection && worldEntities.Count > 0))
        {
            result = worldEntities[0];
            return true;
        }
        result = null;
        return false;
    }

    public ItemAgent GetAnyAgent()
    {
        foreach (WorldEntity e in worldEntities)
        {
            if (e is ItemAgent agent)
            {
                return agent;
            }
        }
        return null;
    }

    public LogicStructure GetAnyLogicStructure()
    {
        foreach (WorldEntity e in worldEntities)
        {
            LogicStructure s = e.GetLogicStructure();
            if (s != null)
            {
                return s;
            }
        }
        return null;
    }

    public bool HasBoatSelected()
    {
        foreach (WorldEntity e in worldEntities)
        {
            if (e is ItemAgent agent && agent.type.IsBoat())
            {
                return true;
            }
        }
        return false;
    }

    public bool IncludesEntityOtherThan(WorldEntity testEntity)
    {
        foreach (WorldEntity e in worldEntities)
        {
            if (e != testEntity)
            {
                return true;
            }
        }
        return false;
    }

    public bool ContainsMatch(Predicate<WorldEntity> match)
    {
        return worldEntities.Exists(match);
    }

    public static bool IsHouse(WorldEntity e)
    {
        return e is House;
    }

    public static bool IsMarket(WorldEntity e)
    {
        return e is Market;
    }

    public static bool IsMine(WorldEntity e)
    {
        return e is Mine;
    }

    public Vector3 AverageEntityArrowPosition()
    {
        if (worldEntities.Count == 0)
        {
            return Vector3.zero;
        }
        Vector3 sum = Vector3.zero;
        foreach (WorldEntity e in worldEntities)
        {
            sum += e.ArrowTargetPosition();
        }
        return sum / worldEntities.Count;
    }

    /// <summary>
    /// The anchor a copy of the group is placed by: the middle of its x and z range at its lowest
    /// y.
    /// </summary>
    public GridPos GetBase()
    {
        GridBounds bounds = new GridBounds();
        bool found = false;
        foreach (WorldEntity e in worldEntities)
        {
            if (TryGetEntityPosition(e, out GridPos p))
            {
                bounds.Assess(p);
                found = true;
            }
        }
        if (!found)
        {
            return GridPos.Zero;
        }
        return new GridPos((bounds.minX + bounds.maxX) / 2, bounds.minY, (bounds.minZ + bounds.maxZ) / 2);
    }

    static bool TryGetEntityPosition(WorldEntity e, out GridPos p)
    {
        Block block = null;
        if (e is Building building)
        {
            block = building.block;
        }
        else if (e is Structure structure)
        {
            block = structure.block;
        }
        else if (e is ItemSource source)
        {
            block = source.block;
        }
        if (block != null)
        {
            p = block.Position;
            return true;
        }
        if (e is ItemConveyor conveyor && conveyor.occupiedNode != null)
        {
            p = conveyor.occupiedNode.position;
            return true;
        }
        p = GridPos.Zero;
        return false;
    }

    #endregion
}
