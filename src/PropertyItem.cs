/*
 * Wraps one value of type T. Changing it through ChangeValue, ChangeObject or SetFromObject raises
 * onChangedDelegate, while InitializeValue and TryInitEnumFromProperty set it silently. Static
 * helpers read from an item that may be null.
 */
using System;

public class PropertyItem<T> : IPropertyItem
{
    private T _value;
    public T value => _value;
    
    public event OnChanged onChangedDelegate;
    public event OnChanged onRemovedDelegate;

    public bool isFixed;

    public PropertyItem()
    {
    }

    public PropertyItem(T initialValue)
    {
        _value = initialValue;
    }

    public PropertyItem(OnChanged changeDelegate)
    {
        onChangedDelegate = changeDelegate;
    }

    public void ChangeObject(object obj)
    {
        // Null and objects of another type are ignored here. SetFromObject instead casts directly,
        // so a mismatched type throws there.
        if (obj is T t)
        {
            ChangeValue(t);
        }
    }

    public bool MatchesObject(object obj)
    {
        if (obj is T t)
        {
            // A null argument never matches, even when the stored value is null.
            return t.Equals(_value);
        }

        return false;
    }

    public void ChangeValue(T nextValue)
    {
        // The event fires even when the new value equals the old one.
        _value = nextValue;
        onChangedDelegate?.Invoke();
    }

    public void InitializeValue(T initialValue)
    {
        _value = initialValue;
    }

    public void TryInitEnumFromProperty(string propertyString)
    {
        if (propertyString == null)
        {
            return;
        }

        // Enum.IsDefined throws when T is not an enum, and it matches names case-sensitively. An
        // unknown name leaves the value unchanged and raises no event.
        if (Enum.IsDefined(typeof(T), propertyString))
        {
            _value = (T)Enum.Parse(typeof(T), propertyString);
        }
    }

    public void SetFromObject(object obj)
    {
        ChangeValue((T)obj);
    }

    public static T GetValueNullSafe(PropertyItem<T> propertyItem)
    {
        if (propertyItem == null)
        {
            return default;
        }

        return propertyItem.value;
    }

    ~PropertyItem()
    {
        // Runs only when the garbage collector finalizes the item, at a time the collector
        // chooses.
        onRemovedDelegate?.Invoke();
    }

    public static bool TryGetValue(PropertyItem<T> propertyItem, out T value)
    {
        if (propertyItem == null)
        {
            value = default;
            return false;
        }

        value = propertyItem.value;
        return true;
    }
}
