using System.Collections.Generic;

/// <summary>
/// What a nav search looks for and where it may go. The base condition seeks a target node, a
/// resource or a structure type, and walks wherever the filter agent may walk. Subclasses change
/// the goal and the walkable set for area searches.
/// </summary>
public class NavSearchCondition
{
    public GridPos origin;
    public NavData targetNode;
    public Building seekBuilding;
    public ItemType seekResourceType = ItemType.None;
    public StructureType seekStructureType = StructureType.None;
    public ItemType agentHarvestFilter = ItemType.None;
    public ItemType agentWalkabilityFilter = ItemType.None;

    public bool excludeOccupied;
    public bool isBlockedByIdleOccupied;
    public bool searchSubNodes;
    public bool testWalkabilityDirection;

    // Zero turns each limit off. Block distance counts x and z steps from the origin, block radius
    // is a square around it, square radius a circle (squared x and z distance), and path cost is
    // the number of steps walked.
    public int maxBlockDistance;
    public int maxBlockRadius;
    public int maxSqrRadius;
    public int maxPathCost;

    /// <summary>
    /// Positions walked through whatever stands on them, such as the foundation a search starts
    /// from.
    /// </summary>
    public readonly HashSet<GridPos> overrideIsWalkablePositions = new HashSet<GridPos>();

    public virtual void Reset()
    {
        origin = GridPos.Zero;
        targetNode = null;
        seekBuilding = null;
        seekResourceType = ItemType.None;
        seekStructureType = StructureType.None;
        agentHarvestFilter = ItemType.None;
        agentWalkabilityFilter = ItemType.None;
        excludeOccupied = false;
        isBlockedByIdleOccupied = false;
        searchSubNodes = false;
        testWalkabilityDirection = false;
        maxBlockDistance = 0;
        maxBlockRadius = 0;
        maxPathCost = 0;
        overrideIsWalkablePositions.Clear();
    }

    /// <summary>
    /// A set target node is the only goal. Without one the node must hold the sought resource or
    /// structure.
    /// </summary>
    public virtual bool MeetsRequirement(NavData n)
    {
        if (n == null)
            return false;

        // A building's own cells all count as reaching it; its centre node can't be walked to.
        if (seekBuilding != null && n.GetObstructingBuilding() == seekBuilding)
            return true;

        if (targetNode != null)
            return n == targetNode;

        if (excludeOccupied && n.isOccupied)
            return false;

        if (seekResourceType != ItemType.None)
            return IsSoughtResource(n);

        if (seekStructureType != StructureType.None)
        {
            var s = n.GetStructure();
            return s != null && s.type == seekStructureType;
        }

        return false;
    }

    protected bool IsSoughtResource(NavData n)
    {
        var item = n.resourceItem;
        if (item == ItemType.None)
            return false;

        if (!Item.MatchesFilterCache(item, seekResourceType))
            return false;

        // An agent only seeks what it is able to harvest.
        if (agentHarvestFilter != ItemType.None && !Item.MatchesFilterCache(item, agentHarvestFilter))
            return false;

        return true;
    }

    public virtual WalkabilityResultType WalkabilityResult(NavData n)
    {
        if (overrideIsWalkablePositions.Contains(n.position))
            return WalkabilityResultType.Walkable;

        var rangeResult = RangeResult(n);
        if (rangeResult != WalkabilityResultType.Walkable)
            return rangeResult;

        if (n.isBuildingObstructed)
            return WalkabilityResultType.BuildingObstructed;

        return n.GetWalkabilityPotential(agentWalkabilityFilter);
    }

    /// <summary>
    /// Walkable when the node lies inside the distance and radius limits around the origin.
    /// </summary>
    protected virtual WalkabilityResultType RangeResult(NavData n)
    {
        if (maxBlockDistance > 0 && n.position.CoordDistance(origin) > maxBlockDistance)
            return WalkabilityResultType.ExceedsMaxBlockDistance;

        if (maxBlockRadius > 0 && !n.position.IsInRadius(origin, maxBlockRadius))
            return WalkabilityResultType.ExceedsMaxBlockRadius;

        if (maxSqrRadius > 0 && SqrDistanceFromOrigin(n) > maxSqrRadius)
            return WalkabilityResultType.ExceedsMaxSqrRadius;

        return WalkabilityResultType.Walkable;
    }

    public bool IsValidWalkabilityResult(NavData n)
    {
        return WalkabilityResult(n) == WalkabilityResultType.Walkable;
    }

    public virtual bool IsNavigableDirectionOut(NavData n, MoveDir moveDir)
    {
        if (overrideIsWalkablePositions.Contains(n.position))
            return true;

        return n.IsNavigableDirectionOut(moveDir);
    }

    public virtual bool IsNavigableDirectionIn(NavData n, MoveDir moveDir)
    {
        if (overrideIsWalkablePositions.Contains(n.position))
            return true;

        return n.IsNavigableDirectionIn(moveDir);
    }

    protected static bool IsOcean(NavData n)
    {
        return n.navPathType == NavPathType.OceanSurface || n.navPathType == NavPathType.OceanShore;
    }

    protected int SqrDistanceFromOrigin(NavData n)
    {
        var dx = n.position.x - origin.x;
        var dz = n.position.z - origin.z;
        return dx * dx + dz * dz;
    }

    public override string ToString()
    {
        return GetType().Name + " origin:" + origin + " target:" + targetNode;
    }
}
