/// <summary>
/// A counted goal whose count comes from a delegate, such as wood gathered in a tutorial step.
/// </summary>
public class RequiredGenericCount : Requirement
{
    public delegate int CountDelegate();
    public EntityId imageItem;
    public readonly string tooltipLocalizationKey;
    public int numRequired;
    private readonly CountDelegate countDelegate;

    public RequiredGenericCount(int numRequired, CountDelegate countDelegate, EntityId targetImageItem, string localizationKey)
    {
        this.numRequired = numRequired;
        this.countDelegate = countDelegate;
        imageItem = targetImageItem.GetCopy();
        tooltipLocalizationKey = localizationKey;
    }

    public int CurrentCount()
    {
        return countDelegate != null ? countDelegate() : 0;
    }

    public override bool IsMet()
    {
        return CurrentCount() >= numRequired;
    }

    public override RequirementData GetData()
    {
        return new RequirementData(RequirementType.GenericCount);
    }
}
