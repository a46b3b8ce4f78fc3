/// <summary>
/// Finds the area a market or base serves: the search runs along house-market connectors (roads
/// and foot paths) within a squared radius and a height range of the origin. Nodes next to those
/// roads count as served too.
/// </summary>
public class NavSearchConditionMarketPath : NavSearchCondition
{
    // Nodes this many steps from the origin are walked whatever stands on them, so the search
    // can leave the building for its road.
    public int includeBlockDistance;
    // Off-road nodes within this square radius of a connector are served.
    public int includeRadius;
    public int maxHeightDiff;

    public override bool MeetsRequirement(NavData n)
    {
        if (n == null)
            return false;

        if (LimitResult(n) != WalkabilityResultType.Walkable)
            return false;

        if (IsConnector(n) || overrideIsWalkablePositions.Contains(n.position))
            return true;

        return IsNearConnector(n, includeRadius);
    }

    public override WalkabilityResultType WalkabilityResult(NavData n)
    {
        if (overrideIsWalkablePositions.Contains(n.position))
            return WalkabilityResultType.Walkable;

        var limitResult = LimitResult(n);
        if (limitResult != WalkabilityResultType.Walkable)
            return limitResult;

        if (includeBlockDistance > 0 && n.position.CoordDistance(origin) <= includeBlockDistance)
            return WalkabilityResultType.Walkable;

        if (!IsConnector(n))
            return WalkabilityResultType.UnwalkablePathType;

        return WalkabilityResultType.Walkable;
    }

    private WalkabilityResultType LimitResult(NavData n)
    {
        var rangeResult = RangeResult(n);
        if (rangeResult != WalkabilityResultType.Walkable)
            return rangeResult;

        if (maxHeightDiff > 0 && UnityEngine.Mathf.Abs(n.position.y - origin.y) > maxHeightDiff)
            return WalkabilityResultType.ExceedsMaxHeightDiff;

        return WalkabilityResultType.Walkable;
    }

    private static bool IsConnector(NavData n)
    {
        var path = n.pathStructure;
        return path != null && Structure.IsHouseMarketConnector(path.type);
    }

    private static bool IsNearConnector(NavData node, int radius)
    {
        if (radius <= 0)
            return false;

        // The node's own neighbours cover roads one step up or down a slope.
        var neighbors = node.navNeighborsDynamic;
        for (int i = 0; i < 4 && i < neighbors.Length; i++)
        {
            if (neighbors[i] != null && IsConnector(neighbors[i]))
                return true;
        }

        var p = node.position;
        for (int dx = -radius; dx <= radius; dx++)
        {
            for (int dz = -radius; dz <= radius; dz++)
            {
                if (dx == 0 && dz == 0)
                    continue;

                var n = NavManager.GetNode(new GridPos(p.x + dx, p.y, p.z + dz));
                if (n != null && IsConnector(n))
                    return true;
            }
        }

        return false;
    }
}
