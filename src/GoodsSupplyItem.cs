using System;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// A row of the goods supply list: the item, a slider with a label for how many linked houses it
/// reaches, and the coin it sells for.
/// </summary>
public class GoodsSupplyItem : InteractiveMenuElement
{
    public Image itemImage;
    public Text itemLabel;
    public Slider happinessSlider;
    public InteractiveMenuElement happinessSliderElement;
    public Text happinessLabel;
    public Image coinTypeImage;
    public InteractiveMenuElement coinValueElement;
    public TextMeshProUGUI coinValueLabel;

    [NonSerialized]
    public ItemType loadedItem;

    public void LoadSingleItem(ItemType itemType)
    {
        loadedItem = itemType;
        Menu.SetOrHideSprite(itemImage, IconManager.SpriteForItem(itemType));
        if (null != itemLabel)
        {
            itemLabel.text = TextDisplay.LabelForItem(itemType);
        }
    }

    public override void OnHover()
    {
        base.OnHover();
        if (loadedItem != ItemType.None)
        {
            Menu.Instance.itemTooltipPanel.ShowItem(loadedItem);
        }
    }
}
