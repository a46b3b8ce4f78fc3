/*
 * Defines how one item is generated and converts between stored values and editor slider
 * positions. The constructors turn fractional thresholds into whole percentages and fill in fixed
 * defaults. Capacity and patch size map to slider positions through piecewise and linear curves,
 * and the Adjust methods scale a value by moving its slider position rather than the raw number.
 */
using UnityEngine;

public class ResourceGenDef : ResourceGenBase
{
    public int secondaryThreshold;

    public ResourceGenDef() { }

    public ResourceGenDef(ResourceGenDef defToCopy) : base()
    {
        CopyDataFrom(defToCopy);
        secondaryThreshold = defToCopy.secondaryThreshold;
    }

    public ResourceGenDef(
        ItemType itemType,
        int capacity,
        float threshold,
        float scale) : base()
    {
        this.itemType = itemType;
        this.capacity = capacity;
        this.density = 85;
        // Stored as the inverse percentage: a threshold of 0.6 gives 40.
        this.inverseThreshold = Mathf.RoundToInt((1f - threshold) * 100f);
        this.scale = Mathf.RoundToInt(scale);
        this.secondaryThreshold = 0;
        this.secondaryScale = 0f;
        this.patchSize = 40;
        // Integer division: a capacity of 200 gives a yield of 50, and any capacity below 4 gives
        // 0.
        this.yield = this.capacity / 4;
    }

    public ResourceGenDef(
        ItemType itemType,
        int capacity,
        float threshold,
        float scale,
        float secondaryThreshold,
        float secondaryScale) : base()
    {
        this.itemType = itemType;
        this.capacity = capacity;
        this.density = 85;
        this.inverseThreshold = Mathf.RoundToInt((1f - threshold) * 100f);
        this.scale = Mathf.RoundToInt(scale);
        // Stored as a whole percentage: 0.35 gives 35.
        this.secondaryThreshold = Mathf.RoundToInt(secondaryThreshold * 100f);
        this.secondaryScale = Mathf.RoundToInt(secondaryScale);
        this.patchSize = 40;
        this.yield = this.capacity / 4;
    }

    /// <summary>
    /// Scales the slider position, not the capacity: 300 is position 20, times 1.5 gives 30, which
    /// maps to 800. A capacity between steps snaps up to the next step first.
    /// </summary>
    public void AdjustCapacity(float capacityAdjustment)
    {
        int rawSliderValue = SliderValueForCapacity(capacity);
        rawSliderValue = Mathf.RoundToInt(rawSliderValue * capacityAdjustment);
        this.capacity = CapacityFromSliderValue(rawSliderValue);
    }

    public void AdjustPatchSize(float patchSizeAdjustment)
    {
        int rawSliderValue = SliderValueForPatchSize(patchSize);
        rawSliderValue = Mathf.RoundToInt(rawSliderValue * patchSizeAdjustment);
        patchSize = PatchSizeFromSlilderValue(rawSliderValue);
    }

    /// <summary>
    /// Finds the smallest position from 0 to 30 whose patch size reaches the given size, so 45
    /// gives 5 (50); sizes above 300 fall through to 0.
    /// </summary>
    public static int SliderValueForPatchSize(int patchSize)
    {
        for (int i = 0; i <= 30; i++)
        {
            if (patchSize <= PatchSizeFromSlilderValue(i))
            {
                return i;
            }
        }

        return 0;
    }

    public static int PatchSizeFromSlilderValue(int rawSliderValue)
    {
        return rawSliderValue * 10;
    }

    /// <summary>
    /// Offset of 15 in both directions: a spread of 20 gives 5, and 5 maps back to 20.
    /// </summary>
    public static float SliderValueForZoneSpread(float zoneSpread)
    {
        return Mathf.RoundToInt(zoneSpread) - 15f;
    }

    public static float ZoneSpreadForSliderValue(float sliderValue)
    {
        return Mathf.RoundToInt(sliderValue) + 15f;
    }

    /// <summary>
    /// Finds the smallest position from 0 to 51 whose capacity reaches the given value, so 250
    /// gives 18 (260); capacities above 10000 fall through to 0.
    /// </summary>
    public static int SliderValueForCapacity(int capacity)
    {
        for (int i = 0; i <= 51; i++)
        {
            if (capacity <= CapacityFromSliderValue(i))
            {
                return i;
            }
        }

        return 0;
    }

    /// <summary>
    /// Steps of 10 up to 100 at position 10, 20 up to 300 at 20, 50 up to 1000 at 34, 200 up to
    /// 3000 at 44, then 1000 per step, so position 51 is 10000.
    /// </summary>
    public static int CapacityFromSliderValue(int rawSliderValue)
    {
        if (rawSliderValue <= 10)
        {
            return rawSliderValue * 10;
        }

        if (rawSliderValue <= 20)
        {
            return CapacityFromSliderValue(10) + ((rawSliderValue - 10) * 20);
        }

        if (rawSliderValue <= 34)
        {
            return CapacityFromSliderValue(20) + ((rawSliderValue - 20) * 50);
        }

        if (rawSliderValue <= 44)
        {
            return CapacityFromSliderValue(34) + ((rawSliderValue - 34) * 200);
        }

        return CapacityFromSliderValue(44) + ((rawSliderValue - 44) * 1000);
    }
}
