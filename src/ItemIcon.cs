using System;
using UnityEngine.UI;

/// <summary>
/// An item's icon that shows the item tooltip on hover, unless its tooltip type says otherwise.
/// </summary>
public class ItemIcon : InteractiveMenuElement
{
    public Image itemIcon;
    public TooltipType tooltipType;

    [NonSerialized]
    public ItemType loadedItem;

    public virtual void LoadItem(ItemType itemType)
    {
        loadedItem = itemType;
        Menu.SetOrHideSprite(itemIcon, IconManager.SpriteForItem(itemType));
    }

    public override void OnHover()
    {
        base.OnHover();
        // A hover text set by the caller is the tooltip, so the item panel stays closed.
        if (null != defaultHoverText || loadedItem == ItemType.None)
        {
            return;
        }
        switch (tooltipType)
        {
            case TooltipType.Default:
                Menu.Instance.itemTooltipPanel.ShowItem(loadedItem);
                break;
            case TooltipType.SatisfactionCategory:
                Menu.Instance.itemTooltipPanel.ShowSatisfactionCategory(loadedItem);
                break;
        }
    }
}
