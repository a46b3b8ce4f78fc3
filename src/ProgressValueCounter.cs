/// <summary>
/// A whole-number count towards maxValue, such as delivered offerings or finished requests.
/// </summary>
public class ProgressValueCounter : ProgressValue
{
    public ProgressValueCounter()
    {
        progressType = ItemType.None;
        maxValue = 1;
        _currentValue = 0;
    }

    public ProgressValueCounter(ItemType progressType, int maxValue)
    {
        this.progressType = progressType;
        this.maxValue = maxValue;
        _currentValue = 0;
    }

    public bool IsFull()
    {
        return _currentValue >= maxValue;
    }
}
