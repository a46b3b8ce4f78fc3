using UnityEngine;

/// <summary>
/// A stored amount of one item type, such as power, fuel or a boost charge. Listeners hear every
/// change, and separately whenever the value turns from empty to filled or back.
/// </summary>
public class ProgressValue
{
    public delegate void OnValueFlipped(ProgressValue sender);

    public ItemType progressType;
    // The value shown as full.
    public float maxValue = 1f;
    protected float _currentValue;
    public bool hasAnyFill { get; private set; }

    public OnChanged onChangedDelegate;
    public OnValueFlipped onValueFlippedDelegate;

    public float currentValue { get { return _currentValue; } }

    protected ProgressValue()
    {
    }

    public ProgressValue(ItemType progressType)
    {
        this.progressType = progressType;
        _currentValue = 0;
    }

    public virtual float GetProgress()
    {
        if (maxValue <= 0)
        {
            return 0;
        }
        return Mathf.Clamp01(_currentValue / maxValue);
    }

    /// <summary>
    /// Sets the value without notifying change listeners, as when loading; the fill state is still
    /// brought up to date.
    /// </summary>
    public virtual void InitializeValue(float value)
    {
        _currentValue = value;
        UpdateFillValue();
    }

    public virtual void SetValue(float value)
    {
        _currentValue = Mathf.Max(0, value);
        onChangedDelegate?.Invoke();
        UpdateFillValue();
    }

    /// <summary>
    /// Adds the amount. The value never drops below zero; it may pass maxValue, since stored
    /// charge counts whole units above one.
    /// </summary>
    public virtual void ModifyValue(float amount)
    {
        _currentValue = Mathf.Max(0, _currentValue + amount);
        onChangedDelegate?.Invoke();
        UpdateFillValue();
    }

    /// <summary>
    /// Tells flip listeners when the value turns from empty to filled, or from filled to empty.
    /// </summary>
    protected void UpdateFillValue()
    {
        bool fill = _currentValue > 0;
        if (fill != hasAnyFill)
        {
            hasAnyFill = fill;
            onValueFlippedDelegate?.Invoke(this);
        }
    }
}
