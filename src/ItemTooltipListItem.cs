using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row of the item tooltip: an icon and a label, with an optional value and a small currency or
/// state icon on the right.
/// </summary>
public class ItemTooltipListItem : MonoBehaviour
{
    public Image image;
    public Text label;
    public Text valueText;
    public Image currencyImage;

    /// <summary>
    /// Icon and label only; the value and the small icon are cleared.
    /// </summary>
    public void FormatBasic(Sprite sprite, string labelText)
    {
        image.sprite = sprite;
        image.enabled = null != sprite;
        label.text = labelText;
        if (null != valueText)
        {
            valueText.text = string.Empty;
        }
        if (null != currencyImage)
        {
            currencyImage.enabled = false;
        }
    }

    /// <summary>
    /// Shows an amount of an item on the right, with that item's icon beside it.
    /// </summary>
    public void AddItemCount(ItemType itemType, int count)
    {
        TextDisplay.SetLabelText(valueText, TextDisplay.LocalizedNumber(count));
        Menu.SetOrHideSprite(currencyImage, IconManager.SpriteForItem(itemType));
    }

    public void FormatSecondary(Sprite sprite)
    {
        Menu.SetOrHideSprite(currencyImage, sprite);
    }

    /// <summary>
    /// A building with how many there are against how many are required.
    /// </summary>
    public void FormatBuildingCount(Sprite sprite, string labelText, int currentCount, int requiredCount)
    {
        FormatBasic(sprite, labelText);
        valueText.text = TextDisplay.LocalizedNumber(currentCount) + "/" + TextDisplay.LocalizedNumber(requiredCount);
    }

    /// <summary>
    /// A duration, shown with the timer item's icon and name.
    /// </summary>
    public void LoadTimer(ItemType timerType, float duration)
    {
        FormatBasic(IconManager.SpriteForItem(timerType), TextDisplay.LabelForItem(timerType));
        valueText.text = TextDisplay.FormatTimeShort(duration);
    }
}
