/*
 * Menu element holding an item type set at runtime, an icon and a count label.
 */
using TMPro;

public class SatisfactionCategorySelectButton : InteractiveMenuElement {
    [System.NonSerialized]
    public ItemType satisfactionCategoryType;
    public UnityEngine.UI.Image itemIcon;
    public TextMeshProUGUI countLabel;
}
