using UnityEngine.UI;

/// <summary>
/// A plain list element with one image and one label, set up by whoever owns it.
/// </summary>
public class GenericListItem : InteractiveMenuElement
{
    public Image image;
    public Text label;
}
