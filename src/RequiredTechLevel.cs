/// <summary>
/// Compares a one-based tech level against a required level; IsPossibleToMeet checks the target
/// against the crafting maximum, and GetData saves it under the minLevel key.
/// </summary>
public class RequiredTechLevel : Requirement
{
    public int requiredLevel;

    public RequiredTechLevel(int requiredLevel)
    {
        this.requiredLevel = requiredLevel;
    }

    public override bool IsMet()
    {
        int level = CurrentLevel();
        return level >= requiredLevel;
    }

    public int CurrentLevel()
    {
        // Adds 1 so a game with no levels gained reports level 1; two gained levels give 3,
        // meeting a requirement of 3.
        return GameManager.Instance.numTechLevelsGained + 1;
    }

    public override string ToString()
    {
        return string.Format("Tech Levels Gained " + requiredLevel.ToString());
    }

    public string DisplayedLevel()
    {
        return TextDisplay.LocalizedNumber(requiredLevel, true);
    }

    public bool IsPossibleToMeet()
    {
        return requiredLevel <= Crafting.maxTechLevel;
    }

    public override RequirementData GetData()
    {
        RequirementData d = new RequirementData(RequirementType.MinTechLevelsGained);
        d.SetInt("minLevel", requiredLevel);
        return d;
    }

    public static RequiredTechLevel FromData(RequirementData d)
    {
        return new RequiredTechLevel(d.GetInt("minLevel"));
    }
}
