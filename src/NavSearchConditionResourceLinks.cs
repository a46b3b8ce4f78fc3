/// <summary>
/// Finds the resources a building can link to: the search runs over nodes of one path type (such
/// as mine shafts) and every node holding a resource within the limits is a result.
/// </summary>
public class NavSearchConditionResourceLinks : NavSearchCondition
{
    public int includeRadius;
    public bool requireLand;
    public NavPathType walkableNavPathType = NavPathType.None;

    public override bool MeetsRequirement(NavData n)
    {
        if (n == null)
            return false;

        if (LimitResult(n) != WalkabilityResultType.Walkable)
            return false;

        if (n.potentialResourceItem != ItemType.None)
            return true;

        // Nodes this close to the origin are linked whatever they hold.
        return includeRadius > 0 && n.position.IsInRadius(origin, includeRadius);
    }

    public override WalkabilityResultType WalkabilityResult(NavData n)
    {
        if (overrideIsWalkablePositions.Contains(n.position))
            return WalkabilityResultType.Walkable;

        var limitResult = LimitResult(n);
        if (limitResult != WalkabilityResultType.Walkable)
            return limitResult;

        if (walkableNavPathType != NavPathType.None && n.navPathType != walkableNavPathType)
            return WalkabilityResultType.UnwalkablePathType;

        return WalkabilityResultType.Walkable;
    }

    private WalkabilityResultType LimitResult(NavData n)
    {
        var rangeResult = RangeResult(n);
        if (rangeResult != WalkabilityResultType.Walkable)
            return rangeResult;

        if (requireLand && IsOcean(n))
            return WalkabilityResultType.RequiresLand;

        return WalkabilityResultType.Walkable;
    }
}
