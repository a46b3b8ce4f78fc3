/*
 * Holds references to an icon and two text fields for a list row.
 */
using UnityEngine;
using UnityEngine.UI;

public class IconKeyValueListItem : InteractiveMenuElement
{
    public Image iconImage;
    public Text primaryText;
    public Text secondaryText;

}
