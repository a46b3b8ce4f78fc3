/// <summary>
/// Seeks any building of the same type as seekBuilding, or the target node when one is set.
/// </summary>
public class NavSearchConditionBuildingType : NavSearchCondition
{
    public override bool MeetsRequirement(NavData n)
    {
        if (n == null)
            return false;

        if (targetNode != null)
            return n == targetNode;

        if (seekBuilding == null)
            return false;

        var building = n.GetObstructingBuilding();
        return building != null && building.type == seekBuilding.type;
    }
}
