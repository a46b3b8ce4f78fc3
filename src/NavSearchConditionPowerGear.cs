/// <summary>
/// Follows chains of power gears from the origin: gears are walked, and each gear met is a
/// result.
/// </summary>
public class NavSearchConditionPowerGear : NavSearchCondition
{
    public override bool MeetsRequirement(NavData n)
    {
        if (n == null)
            return false;

        return n.GetObstructingBuilding() is PowerGear && RangeResult(n) == WalkabilityResultType.Walkable;
    }

    public override WalkabilityResultType WalkabilityResult(NavData n)
    {
        if (overrideIsWalkablePositions.Contains(n.position))
            return WalkabilityResultType.Walkable;

        var rangeResult = RangeResult(n);
        if (rangeResult != WalkabilityResultType.Walkable)
            return rangeResult;

        if (!(n.GetObstructingBuilding() is PowerGear))
            return WalkabilityResultType.UnwalkablePathType;

        return WalkabilityResultType.Walkable;
    }
}
