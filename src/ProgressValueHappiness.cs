/*
 * Tracks an item's fill level and a separate happiness level, both meant to run from 0 to 1.
 * Consume refills both. Deplete drains the fill at the item's consumption rate and, once the fill
 * is empty, fades happiness at its decay rate. Both rates come from Crafting.houseSellData for the
 * item type and are reloaded after deserializing. The state is saved as the item type number plus
 * optional Base64 float data.
 */
using UnityEngine;

public class ProgressValueHappiness : ProgressValue
{
    public delegate bool PriorityAssigner(ItemType consumedItem);

    public float happinessValue; // 0 - 1
    float consumptionRate; // - per second
    float happinessDecayRate;
    public int happinessPerItem;

    public PriorityAssigner priorityAssigner;

    public ProgressValueHappiness(ItemType type)
    {
        progressType = type;
        _currentValue = 0;
        // At this point priorityAssigner is still null, so the tenfold priority rate can only
        // apply on later reloads from LoadFromSerialized.
        LoadMetadataFromCurrentItem();
    }

    public override float GetProgress()
    {
        return Mathf.Clamp01(currentValue / 1f);
    }

    public bool Deplete(float delta)
    {
        var excess = delta;
        if (delta <= 0)
        {
            return false;
        }

        bool survived = false;
        if (_currentValue > 0)
        {
            excess = 0;

            _currentValue -= consumptionRate * delta;
            if (_currentValue <= 0)
            {
                survived = true;
                // Example: rate 0.1, fill 0.05 and delta 1 take the fill to -0.05, so excess
                // becomes 0.05 and the call returns true.
                excess = -_currentValue / delta;
                _currentValue = 0;
            }
        }

        // Happiness fades only when the fill was already empty or ran out during this call. It
        // loses the decay rate times the whole delta, not just the excess. The call returns true
        // when happiness reaches zero; otherwise it returns true only if the fill ran out.
        if (excess > 0)
        {
            if (happinessValue > 0) // gradual happiness fade
            {
                happinessValue -= happinessDecayRate * delta;
                if (happinessValue <= 0)
                {
                    happinessValue = 0;
                    return true;
                }
            }
        }

        return survived;
    }

    public int HappinessValue()
    {
        if (happinessValue > 0)
        {
            return 1;
        }

        return 0;
    }

    public void Consume()
    {
        _currentValue = 1;
        happinessValue = 1;
    }

    void LoadMetadataFromCurrentItem()
    {
        // A missing item, or a zero or negative duration, sets the rate to float.MaxValue. The
        // first Deplete step that reaches that value then empties it.
        if (progressType == ItemType.None)
        {
            consumptionRate = float.MaxValue;
            happinessDecayRate = float.MaxValue;
            return;
        }

        // Item types missing from the table keep whatever rates were loaded before.
        if (Crafting.houseSellData.TryGetValue(progressType, out HouseSellData sellData))
        {
            happinessPerItem = sellData.happinessValue;

            if (sellData.consumptionDuration <= 0)
            {
                consumptionRate = float.MaxValue;
            }
            else
            {
                consumptionRate = 1f / sellData.consumptionDuration * Crafting.consumptionSpeedMultiplier;

                if (priorityAssigner != null && priorityAssigner(progressType))
                {
                    consumptionRate *= 10;
                }
            }

            if (sellData.happinessDuration <= 0)
            {
                happinessDecayRate = float.MaxValue;
            }
            else
            {
                happinessDecayRate = 1f / sellData.happinessDuration * Crafting.happinessDecayMultiplier;
            }
        }
    }

    public string SerializedValue()
    {
        // An empty state is saved as the item type number alone, so loading it leaves the current
        // values untouched.
        if (currentValue <= 0 && happinessValue <= 0)
        {
            return ((int)progressType).ToString();
        }

        var floats = new[]
        {
            currentValue,
            happinessValue
        };

        return ((int)progressType).ToString() + "," + GameUtility.ToBase64String(floats); // "ItemType, PROPERTIES"
    }

    public void LoadFromSerialized(string storedValue)
    {
        string[] components = storedValue.Split(',');
        if (components.Length == 0)
        {
            return;
        }

        // [0] is Item Type

        if (int.TryParse(components[0], out int itemTypeParsed))
        {
            // Reached only when the first part parses; otherwise the earlier item type stays.
            progressType = (ItemType)itemTypeParsed;
        }

        // Only a string with exactly two comma parts is decoded. The bytes are copied into floats,
        // and at least two floats are needed before fill and happiness are replaced.
        if (components.Length == 2) // [1] is full property data, if present
        {
            string floatDataString = components[1];

            byte[] bytes = System.Convert.FromBase64String(floatDataString);
            var floatLength = bytes.Length / sizeof(float);
            var propertyData = new float[floatLength];

            System.Buffer.BlockCopy(bytes, 0, propertyData, 0, bytes.Length);

            if (floatLength >= 2)
            {
                _currentValue = propertyData[0];
                happinessValue = propertyData[1];
            }
        }

        // The rates are reloaded because the item type may have changed.
        LoadMetadataFromCurrentItem();
    }

    public override void ModifyValue(float amount)
    {
        _currentValue += amount;
        // The value is clamped at zero but has no upper cap; GetProgress clamps its reading to 1.
        if (_currentValue < 0)
        {
            _currentValue = 0;
        }

        onChangedDelegate?.Invoke();
        UpdateFillValue();
    }
}
