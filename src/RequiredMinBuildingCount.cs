/// <summary>
/// Requires at least a number of completed player buildings of one type, defaulting to one; the
/// three constructors differ only in which fields they take from arguments and which they default.
/// The required count and the town-only flag travel through GetData and FromData, and ToString
/// builds the label shown for the requirement.
/// </summary>
public class RequiredMinBuildingCount : Requirement
{
    public BuildingType buildingType;
    public int numBuildingsRequired;
    public bool isTownCount;

    public RequiredMinBuildingCount(BuildingType type)
    {
        buildingType = type;
        numBuildingsRequired = 1;
        isTownCount = false;
    }

    public RequiredMinBuildingCount(BuildingType type, int count)
    {
        buildingType = type;
        numBuildingsRequired = count;
        isTownCount = false;
    }

    public RequiredMinBuildingCount(BuildingType type, int count, bool useTownBuildingsOnly)
    {
        buildingType = type;
        numBuildingsRequired = count;
        isTownCount = useTownBuildingsOnly;
    }

    public int CurrentCount()
    {
        return BuildingManager.Instance.NumPlayerCompletedBuildingsOfType(buildingType);
    }

    public override bool IsMet()
    {
        int count = CurrentCount();
        // Inclusive: 3 buildings meet a requirement of 3.
        return count >= numBuildingsRequired;
    }

    public override string ToString()
    {
        // A count of one shows just the building name; otherwise the count is appended in
        // parentheses, so a requirement of 3 reads as the label followed by (3).
        if (numBuildingsRequired == 1)
            return TextDisplay.LabelForBuilding(buildingType);
        else
            return string.Format("{0} ({1})", TextDisplay.LabelForBuilding(buildingType), numBuildingsRequired);
    }

    public override RequirementData GetData()
    {
        RequirementData d = new RequirementData(RequirementType.MinBuildingCount);
        d.SetInt("buildingType", (int)buildingType);
        d.SetInt("count", numBuildingsRequired);
        // The flag is written only when true, so saved data for ordinary counts carries no
        // isTownCount key.
        if (isTownCount)
            d.SetBool("isTownCount", true);
        return d;
    }

    public static RequiredMinBuildingCount FromData(RequirementData d)
    {
        return new RequiredMinBuildingCount((BuildingType)d.GetInt("buildingType"), d.GetInt("count"), d.GetBool("isTownCount"));
    }
}
