using UnityEngine;

/// <summary>
/// A cell in a status group grid: an icon with an optional label, loaded with an item or a sprite.
/// </summary>
public class GridItem : ListButton
{
    /// <summary>
    /// Shows the item's icon and, where the cell has a label, its name. None clears both.
    /// </summary>
    public void DisplayItem(ItemType itemType)
    {
        loadedObject = itemType;
        SetSprite(itemType == ItemType.None ? IconManager.SpriteForNoneItem() : IconManager.SpriteForItem(itemType));
        if (null != buttonText)
        {
            buttonText.text = itemType == ItemType.None ? string.Empty : TextDisplay.LabelForItem(itemType);
        }
    }

    /// <summary>
    /// A null sprite hides the icon rather than drawing an empty image.
    /// </summary>
    public void SetSprite(Sprite sprite)
    {
        if (null == iconImage)
        {
            return;
        }
        iconImage.sprite = sprite;
        iconImage.enabled = null != sprite;
    }
}
