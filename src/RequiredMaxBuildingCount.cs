/// <summary>
/// Caps how many completed player buildings of one type may exist: it passes while the current
/// count is at or below the maximum, the reverse of the minimum-count requirement.
/// </summary>
public class RequiredMaxBuildingCount : Requirement
{
    private BuildingType buildingType;
    private int maxBuildingsAllowed;

    public RequiredMaxBuildingCount(BuildingType type, int maxCount)
    {
        buildingType = type;
        maxBuildingsAllowed = maxCount;
    }

    public override bool IsMet()
    {
        int count = BuildingManager.Instance.NumPlayerCompletedBuildingsOfType(buildingType);
        // With a maximum of 1, one existing building still passes; a second one fails it.
        return count <= maxBuildingsAllowed;
    }

    public override RequirementData GetData()
    {
        RequirementData d = new RequirementData(RequirementType.MaxBuildingCount);
        d.SetInt("buildingType", (int)buildingType);
        d.SetInt("count", maxBuildingsAllowed);
        return d;
    }

    public static RequiredMaxBuildingCount FromData(RequirementData d)
    {
        return new RequiredMaxBuildingCount((BuildingType)d.GetInt("buildingType"), d.GetInt("count"));
    }
}
