/// <summary>
/// How well one satisfaction category is supplied to a house: how many of its items are being
/// consumed against the most it can consume, and the happiness they give against the most they
/// can give, with the progress of the current consumption and happiness timers.
/// </summary>
public class SatisfactionCategoryState
{
    public int numConsuming;
    public int maxConsuming;
    public int happinessValue;
    public int maxHappiness;
    public float consumptionProgress;
    public float happinessProgress;
}
