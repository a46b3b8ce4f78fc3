/// <summary>
/// Passes when the happiness the game currently provides reaches a required value; GetData saves
/// that value under the single key value, and FromData reads it back from the same key.
/// </summary>
public class RequiredMinHappiness : Requirement
{
    public int requiredValue;

    public RequiredMinHappiness(int minRequiredHappiness)
    {
        requiredValue = minRequiredHappiness;
    }

    public int CurrentCount()
    {
        return GameManager.Instance.happinessProvided;
    }

    public override bool IsMet()
    {
        int count = CurrentCount();
        // Inclusive: provided happiness of 5 meets a required 5.
        return count >= requiredValue;
    }

    public override RequirementData GetData()
    {
        RequirementData d = new RequirementData(RequirementType.MinHappiness);
        d.SetInt("value", requiredValue);
        return d;
    }

    public static RequiredMinHappiness FromData(RequirementData d)
    {
        return new RequiredMinHappiness(d.GetInt("value"));
    }
}
