/// <summary>
/// Passes when the game runs in creative mode or the world editor debug flag is set; it carries no
/// data, so FromData simply builds a new instance.
/// </summary>
public class RequiredWorldEditorMode : Requirement
{
    public override bool IsMet()
    {
        return GameManager.Instance.creativeMode || DebugCommands.worldEditorMode;
    }

    public override RequirementData GetData()
    {
        return new RequirementData(RequirementType.WorldEditorMode);
    }

    public static RequiredWorldEditorMode FromData(RequirementData d)
    {
        return new RequiredWorldEditorMode();
    }
}
