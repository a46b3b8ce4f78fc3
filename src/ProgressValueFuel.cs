/// <summary>
/// Fuel burnt by a vehicle: one fuel item refills it by one unit.
/// </summary>
public class ProgressValueFuel : ProgressValue
{
    public float burnRate;

    public ProgressValueFuel(ItemType progressType, float burnRate) : base(progressType)
    {
        this.burnRate = burnRate;
    }

    /// <summary>
    /// Burns fuel for the elapsed time; returns false once the tank is empty.
    /// </summary>
    public bool Burn(float deltaTime)
    {
        if (_currentValue <= 0)
        {
            return false;
        }
        ModifyValue(-burnRate * deltaTime);
        return true;
    }
}
