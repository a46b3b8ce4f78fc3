/// <summary>
/// Checks that a given building has reached at least a minimum upgrade level for one recipe type;
/// the parameterless IsMet passes unconditionally, so the real test needs a building passed to
/// IsBuildingMet.
/// </summary>
public class RequiredBuildingLevel : Requirement
{
    public int minLevel;

    public RecipeType upgradeRecipeType;

    public override bool IsMet() { return true; }

    public bool IsBuildingMet(Building b)
    {
        // Inclusive bound: a building at level 2 passes a minLevel of 2.
        return b.LevelOfUpgrade(upgradeRecipeType) >= minLevel;
    }

    public RequiredBuildingLevel(RecipeType upgradeType, int min)
    {
        upgradeRecipeType = upgradeType;
        minLevel = min;
    }

    public override RequirementData GetData()
    {
        RequirementData d = new RequirementData(RequirementType.BuildingLevel);
        d.SetInt("minLevel", minLevel);
        d.SetInt("upgradeRecipe", (int)upgradeRecipeType);
        return d;
    }

    public static RequiredBuildingLevel FromData(RequirementData d)
    {
        return new RequiredBuildingLevel((RecipeType)d.GetInt("upgradeRecipe"), d.GetInt("minLevel"));
    }
}
