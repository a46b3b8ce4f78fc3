/// <summary>
/// Water soaked up from nearby water positions; rate is set from the linked water count.
/// </summary>
public class ProgressValueAbsorbWater : ProgressValue
{
    public float rate;

    public ProgressValueAbsorbWater() : base(ItemType.UtilityNearbyWater)
    {
    }

    /// <summary>
    /// Adds water for the elapsed time. Returns true when at least a full unit is stored.
    /// </summary>
    public bool Absorb(float deltaTime)
    {
        if (rate > 0)
        {
            ModifyValue(rate * deltaTime);
        }
        return _currentValue >= 1f;
    }
}
