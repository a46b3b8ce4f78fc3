/*
 * Progress value fed by boosts that consume one item and produce another. Its effective rates are
 * derived from the baseline rates and the number of boosts assigned.
 */
using UnityEngine;

public class ProgressValueBooster : ProgressValueAdjustableBooster
{
    public readonly ItemType consumedItem;
    public readonly ItemType outputItem;

    public ProgressValueBooster(ItemType progressType, ItemType consumedItem, ItemType outputItem, float baselineProductionRate, float baselineDepletionRate)
    {
        this.progressType = progressType;
        this.consumedItem = consumedItem;
        this.baselineProductionRate = baselineProductionRate;
        this.baselineDepletionRate = baselineDepletionRate;
        this.outputItem = outputItem;
        _currentValue = 0;
    }

    protected override void CalcMetadata()
    {
        effectiveDepletionRate = baselineDepletionRate * numBoostsAssigned;

        if (numBoostsAssigned <= 1)
        {
            effectiveProductionRate = baselineProductionRate * numBoostsAssigned;
        }
        else
        {
            // Depletion grows linearly with boosts, but production gains only half the baseline
            // for each boost past the first. Example: baseline production 4 with 3 boosts gives 4
            // + 2 × 4 × 0.5 = 8, while depletion is 3 times its baseline.
            float diminished = (numBoostsAssigned - 1) * baselineProductionRate * 0.5f;
            effectiveProductionRate = baselineProductionRate + diminished;
        }
    }
}
