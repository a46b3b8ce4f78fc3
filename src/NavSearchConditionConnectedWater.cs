/// <summary>
/// Finds water sources joined to the origin: the search runs through water pipes and open water,
/// and every water node it meets is a result.
/// </summary>
public class NavSearchConditionConnectedWater : NavSearchCondition
{
    public override bool MeetsRequirement(NavData n)
    {
        if (n == null)
            return false;

        if (RangeResult(n) != WalkabilityResultType.Walkable)
            return false;

        return n.resourceItem == ItemType.Water;
    }

    public override WalkabilityResultType WalkabilityResult(NavData n)
    {
        if (overrideIsWalkablePositions.Contains(n.position))
            return WalkabilityResultType.Walkable;

        var rangeResult = RangeResult(n);
        if (rangeResult != WalkabilityResultType.Walkable)
            return rangeResult;

        if (n.navPathType == NavPathType.WaterPower || IsOcean(n))
            return WalkabilityResultType.Walkable;

        return WalkabilityResultType.UnwalkablePathType;
    }

    // Water is drawn through a water pipe whichever way its pieces run.
    public override bool IsNavigableDirectionOut(NavData n, MoveDir moveDir)
    {
        return n.navPathType == NavPathType.WaterPower || base.IsNavigableDirectionOut(n, moveDir);
    }

    public override bool IsNavigableDirectionIn(NavData n, MoveDir moveDir)
    {
        return n.navPathType == NavPathType.WaterPower || base.IsNavigableDirectionIn(n, moveDir);
    }
}
