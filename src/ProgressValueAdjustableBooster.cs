using UnityEngine;

/// <summary>
/// A booster whose strength the player sets by assigning boosts, up to maxBoosts. Each assigned
/// boost raises production and drains the stored charge faster; subclasses work out both rates in
/// CalcMetadata.
/// </summary>
public abstract class ProgressValueAdjustableBooster : ProgressValue
{
    public float baselineProductionRate;
    public float baselineDepletionRate;
    public float effectiveProductionRate;
    public float effectiveDepletionRate;
    public int maxBoosts;
    /// <summary>
    /// Fill of the work unit being produced, from 0 to 1.
    /// </summary>
    public float productionProgress;

    private int _numBoostsAssigned;

    public int numBoostsAssigned
    {
        get { return _numBoostsAssigned; }
        set
        {
            _numBoostsAssigned = value;
            CalcMetadata();
        }
    }

    protected abstract void CalcMetadata();

    /// <summary>
    /// Changes the assigned boosts by difference, kept between zero and maxBoosts.
    /// </summary>
    public virtual void ModifyNumBoosts(int difference)
    {
        int next = _numBoostsAssigned + difference;
        if (maxBoosts > 0)
        {
            next = Mathf.Min(next, maxBoosts);
        }
        numBoostsAssigned = Mathf.Max(0, next);
        onChangedDelegate?.Invoke();
    }

    public virtual bool CanCurrentlyBoost()
    {
        return _numBoostsAssigned > 0 && _currentValue > 0;
    }

    /// <summary>
    /// The production bonus while boosting, otherwise zero.
    /// </summary>
    public virtual float CurrentBoostValue()
    {
        if (!CanCurrentlyBoost())
        {
            return 0;
        }
        return effectiveProductionRate;
    }

    /// <summary>
    /// Drains the charge and advances the work unit for the elapsed time. Returns true when a work
    /// unit was finished.
    /// </summary>
    public virtual bool Tick(float deltaTime)
    {
        if (!CanCurrentlyBoost())
        {
            return false;
        }

        ModifyValue(-effectiveDepletionRate * deltaTime);
        productionProgress += effectiveProductionRate * deltaTime;
        if (productionProgress >= 1f)
        {
            productionProgress -= Mathf.Floor(productionProgress);
            return true;
        }
        return false;
    }
}
