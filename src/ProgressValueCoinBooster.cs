using UnityEngine;

/// <summary>
/// A booster fed with coins from the shared inventory instead of items in the building. It can be
/// paused for its coin type, which stops both its effect and its refills.
/// </summary>
public class ProgressValueCoinBooster : ProgressValueAdjustableBooster
{
    public readonly ItemType currencyType;
    public bool isPaused;

    public ProgressValueCoinBooster(ItemType progressType, ItemType currencyType, float baselineProductionRate, float baselineDepletionRate)
    {
        this.progressType = progressType;
        this.currencyType = currencyType;
        this.baselineProductionRate = baselineProductionRate;
        this.baselineDepletionRate = baselineDepletionRate;
        _currentValue = 0;
    }

    /// <summary>
    /// Production and depletion both grow linearly with the boosts assigned.
    /// </summary>
    protected override void CalcMetadata()
    {
        effectiveProductionRate = baselineProductionRate * numBoostsAssigned;
        effectiveDepletionRate = baselineDepletionRate * numBoostsAssigned;
    }

    public override bool CanCurrentlyBoost()
    {
        return !isPaused && base.CanCurrentlyBoost();
    }

    /// <summary>
    /// Spends one coin of the currency for one unit of charge once the charge has run out.
    /// </summary>
    public bool TryRefill()
    {
        if (isPaused || numBoostsAssigned <= 0 || _currentValue > 0)
        {
            return false;
        }
        if (GameManager.Instance._playerInventory.Count(currencyType) <= 0)
        {
            return false;
        }
        GameManager.Instance._playerInventory.RemoveItem(currencyType, 1);
        GameManager.Instance.isSharedInventoryStale = true;
        ModifyValue(1f);
        return true;
    }
}
