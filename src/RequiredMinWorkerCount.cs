/// <summary>
/// Requires a minimum number of agents of one worker item type, defaulting to one; the item type is
/// saved as a plain integer rather than through SetItem, unlike the sales and inventory
/// requirements.
/// </summary>
public class RequiredMinWorkerCount : Requirement
{
    public ItemType workerType;

    public int numRequired;

    public RequiredMinWorkerCount(ItemType type, int requiredCount = 1)
    {
        workerType = type;
        numRequired = requiredCount;
    }

    public int CurrentCount()
    {
        // Conveyor item types are never counted as workers, so a conveyor requirement with a
        // positive count can never pass.
        if (Item.IsConveyor(workerType))
            return 0;

        return AgentManager.NumAgentsOfType(workerType);
    }

    public override bool IsMet()
    {
        int count = CurrentCount();
        return count >= numRequired;
    }

    public override string ToString()
    {
        if (numRequired == 1)
            return TextDisplay.LabelForItem(workerType);
        else
            return string.Format("{0} ({1})", TextDisplay.LabelForItem(workerType), numRequired);
    }

    public override RequirementData GetData()
    {
        RequirementData d = new RequirementData(RequirementType.MinWorkerCount);
        d.SetInt("item", (int)workerType);
        d.SetInt("count", numRequired);
        return d;
    }

    public static RequiredMinWorkerCount FromData(RequirementData d)
    {
        return new RequiredMinWorkerCount((ItemType)d.GetInt("item"), d.GetInt("count"));
    }
}
