/// <summary>
/// Ties a requirement to one knowledge item and passes when that research is completed; ToString
/// maps the item to its research recipe type for the label, and IsUnlockableFrom reports whether a
/// given knowledge item is exactly the required one.
/// </summary>
public class RequiredResearch : Requirement
{
    public ItemType requiredResearch;

    public RequiredResearch(ItemType researchItem)
    {
        requiredResearch = researchItem;
    }

    public override bool IsMet()
    {
        return Research.IsCompleted(requiredResearch);
    }

    public override string ToString()
    {
        return string.Format("Research " + TextDisplay.LabelForRecipeType(Research.ResearchTypeForKnowledgeItem(requiredResearch)));
    }

    public override RequirementData GetData()
    {
        RequirementData d = new RequirementData(RequirementType.Research);
        d.SetItem("item", requiredResearch);
        return d;
    }

    public static RequiredResearch FromData(RequirementData d)
    {
        return new RequiredResearch(d.GetItem("item"));
    }

    public bool IsUnlockableFrom(ItemType otherKnowledgeType)
    {
        return requiredResearch == otherKnowledgeType;
    }
}
