/// <summary>
/// Wraps a caller-supplied boolean check with an item to picture and a tooltip localization key;
/// GetData records only the requirement type, so the check cannot be rebuilt from saved data.
/// </summary>
public class RequiredGenericFlag : Requirement
{
    public delegate bool EvalDelegate();
    public EntityId imageItem;
    public readonly string tooltipLocalizationKey;
    private readonly EvalDelegate evalDelegate;

    public RequiredGenericFlag(
        EvalDelegate evaluationDelegate,
        EntityId targetImageItem,
        string localizationKey
    )
    {
        evalDelegate = evaluationDelegate;
        imageItem = targetImageItem.GetCopy();
        tooltipLocalizationKey = localizationKey;
    }

    public override bool IsMet()
    {
        // A missing delegate counts as not met rather than throwing.
        return evalDelegate != null && evalDelegate();
    }

    public override RequirementData GetData()
    {
        return new RequirementData(RequirementType.GenericFlag);
    }
}
