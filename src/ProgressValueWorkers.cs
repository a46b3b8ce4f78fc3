using UnityEngine;

/// <summary>
/// The workers assigned to a building. The first worker gives the full base bonus and each further
/// one half of it; happiness and research add perWorkerBonuses for every worker.
/// </summary>
public class ProgressValueWorkers : ProgressValueAdjustableBooster
{
    public float perWorkerBonuses;

    public ProgressValueWorkers(int maxBoosts, float baselineProductionRate)
    {
        progressType = ItemType.Worker;
        this.maxBoosts = maxBoosts;
        this.baselineProductionRate = baselineProductionRate;
        _currentValue = 1f;
    }

    /// <summary>
    /// With a base of 1: one worker gives 1, two give 1.5, three give 2.
    /// </summary>
    public float ProductionBonusForNumWorkers(int numWorkers)
    {
        if (numWorkers <= 0)
        {
            return 0;
        }
        return baselineProductionRate + (numWorkers - 1) * baselineProductionRate * 0.5f;
    }

    protected override void CalcMetadata()
    {
        effectiveProductionRate = ProductionBonusForNumWorkers(numBoostsAssigned);
        effectiveDepletionRate = 0;
    }

    /// <summary>
    /// Workers never run out, so they boost whenever any are assigned.
    /// </summary>
    public override bool CanCurrentlyBoost()
    {
        return numBoostsAssigned > 0;
    }

    public override float CurrentBoostValue()
    {
        if (!CanCurrentlyBoost())
        {
            return 0;
        }
        return ProductionBonusForNumWorkers(numBoostsAssigned) + perWorkerBonuses * numBoostsAssigned;
    }

    /// <summary>
    /// Sets the assigned workers directly, as when loading, kept between zero and maxBoosts.
    /// </summary>
    public void SetNumBoosts(int count)
    {
        numBoostsAssigned = Mathf.Clamp(count, 0, maxBoosts > 0 ? maxBoosts : count);
    }

    /// <summary>
    /// Changes the assigned workers, kept between zero and maxBoosts, and updates the town's
    /// employed population.
    /// </summary>
    public void ModifyBoosts(int difference)
    {
        int before = numBoostsAssigned;
        ModifyNumBoosts(difference);
        int change = numBoostsAssigned - before;
        if (change != 0)
        {
            GameManager.Instance.isHappinessStale = true;
        }
    }
}
