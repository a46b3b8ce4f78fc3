using UnityEngine.UI;

/// <summary>
/// A row of an icon and a label, used for headers and numbered icons in highlight panels.
/// </summary>
public class ItemLabelButton : InteractiveMenuElement
{
    public Image itemIcon;
    public Text label;
}
