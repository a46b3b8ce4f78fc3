/// <summary>
/// Passes when the highest displayed level among the cached bases reaches a required level;
/// IsPossibleToMeet separately checks the target against the crafting maximum, and the text helpers
/// format the required level for display.
/// </summary>
public class RequiredMinBaseLevel : Requirement
{
    public int requiredLevel;

    public RequiredMinBaseLevel(int level)
    {
        requiredLevel = level;
    }

    public int CurrentMaxLevel()
    {
        // Starting at 0 means an empty base list yields 0, so any requirement above 0 fails; bases
        // at levels 1, 3 and 2 yield 3.
        int maxLevel = 0;
        foreach (Base b in BuildingManager.Instance.cachedBases)
        {
            int level = b.displayedLevel;
            if (level > maxLevel)
                maxLevel = level;
        }
        return maxLevel;
    }

    public override bool IsMet()
    {
        return CurrentMaxLevel() >= requiredLevel;
    }

    public override string ToString()
    {
        return string.Format("Base Level " + requiredLevel.ToString());
    }

    public string DisplayedLevel()
    {
        return TextDisplay.LocalizedNumber(requiredLevel, true);
    }

    public bool IsPossibleToMeet()
    {
        return requiredLevel <= Crafting.maxBaseLevel;
    }

    public override RequirementData GetData()
    {
        RequirementData d = new RequirementData(RequirementType.MinBaseLevel);
        d.SetInt("minLevel", requiredLevel);
        return d;
    }

    public static RequiredMinBaseLevel FromData(RequirementData d)
    {
        return new RequiredMinBaseLevel(d.GetInt("minLevel"));
    }
}
