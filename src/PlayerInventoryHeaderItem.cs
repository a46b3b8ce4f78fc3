using UnityEngine.UI;
using TMPro;

/// <summary>
/// A header cell of the background status bar: an icon and a count. Coin headers follow the
/// player's stock of their item.
/// </summary>
public class PlayerInventoryHeaderItem : InteractiveMenuElement
{
    public Image icon;
    public TextMeshProUGUI countText;

    [System.NonSerialized]
    public ItemType linkedItemType;

    public void Refresh()
    {
        if (linkedItemType == ItemType.None)
        {
            return;
        }
        TextDisplay.SetStandardInt(countText, GameManager.Instance.sharedInventory.Count(linkedItemType));
    }

    public void ShowCountTooltip()
    {
        if (linkedItemType == ItemType.None)
        {
            return;
        }
        Menu.Instance.itemTooltipPanel.ShowEntity(EntityId.FromItem(linkedItemType));
    }

    public override void OnHover()
    {
        base.OnHover();
        Menu.Instance.backgroundStatusPanel.OnHoveredHeader(this);
    }
}
