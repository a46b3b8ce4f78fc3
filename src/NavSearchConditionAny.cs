/// <summary>
/// Collects every node in reach of the origin, for areas of effect and building borders. With no
/// path cost the search does not leave the override positions (the foundation), so only the
/// nodes right around them are found. With targetRequiresWalkability the search only spreads
/// over ground a worker can walk, so results are what can be reached on foot or stood next to;
/// without it, it floods everything in range.
/// </summary>
public class NavSearchConditionAny : NavSearchCondition
{
    public bool requireLand;
    public bool targetRequiresWalkability;

    public void Clear()
    {
        Reset();
        requireLand = false;
        targetRequiresWalkability = false;
    }

    public override bool MeetsRequirement(NavData n)
    {
        if (n == null)
            return false;

        // Override positions are walked through but never part of the result.
        if (overrideIsWalkablePositions.Contains(n.position))
            return false;

        if (RangeResult(n) != WalkabilityResultType.Walkable)
            return false;

        if (requireLand && IsOcean(n))
            return false;

        return true;
    }

    public override WalkabilityResultType WalkabilityResult(NavData n)
    {
        if (overrideIsWalkablePositions.Contains(n.position))
            return WalkabilityResultType.Walkable;

        if (maxPathCost <= 0)
            return WalkabilityResultType.ExceedsMaxRadius;

        var rangeResult = RangeResult(n);
        if (rangeResult != WalkabilityResultType.Walkable)
            return rangeResult;

        if (requireLand && IsOcean(n))
            return WalkabilityResultType.RequiresLand;

        if (!targetRequiresWalkability)
            return WalkabilityResultType.Walkable;

        if (n.isBuildingObstructed)
            return WalkabilityResultType.BuildingObstructed;

        return n.GetWalkabilityPotential(WalkabilityFilter);
    }

    // Without an agent filter, reach is measured for a worker on foot.
    private ItemType WalkabilityFilter => agentWalkabilityFilter != ItemType.None ? agentWalkabilityFilter : ItemType.Worker;
}
