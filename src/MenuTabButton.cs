/// <summary>
/// One tab of a MenuTabItem strip.
/// </summary>
public class MenuTabButton : ListButton
{
    [System.NonSerialized]
    public ActionTabType actionTabType;

    public override void OnHover()
    {
        if (null == buttonText || string.IsNullOrEmpty(buttonText.text))
        {
            defaultHoverText = TextDisplay.LabelForTabType(actionTabType);
        }
        base.OnHover();
    }
}
