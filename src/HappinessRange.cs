/// <summary>
/// One step of the town's happiness rewards: the production bonus a worker gets while happiness is
/// in [minHappinessInclusive, maxHappinessExclusive).
/// </summary>
[System.Serializable]
public class HappinessRange
{
    public int minHappinessInclusive;
    public int maxHappinessExclusive;
    public float productionBonus;
}
