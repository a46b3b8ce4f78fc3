/// <summary>
/// Seeks the nearest node, road lanes included, that holds a worker on foot within the radius.
/// </summary>
public class NavSearchConditionBoostableWorker : NavSearchCondition
{
    public override bool MeetsRequirement(NavData n)
    {
        if (n == null || !n.isOccupied)
            return false;

        if (RangeResult(n) != WalkabilityResultType.Walkable)
            return false;

        return n.occupyingAgent != null && n.occupyingAgent.type == ItemType.Worker;
    }

    public override WalkabilityResultType WalkabilityResult(NavData n)
    {
        if (overrideIsWalkablePositions.Contains(n.position))
            return WalkabilityResultType.Walkable;

        var rangeResult = RangeResult(n);
        if (rangeResult != WalkabilityResultType.Walkable)
            return rangeResult;

        return n.GetWalkabilityPotential(ItemType.Worker);
    }
}
