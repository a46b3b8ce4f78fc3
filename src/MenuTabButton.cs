/// <summary>
/// One tab of a MenuTabItem strip.
/// </summary>
public class MenuTabButton : ListButton
{
    [System.NonSerialized]
    public ActionTabType actionTabType;
}
