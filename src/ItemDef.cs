using UnityEngine;

/// <summary>
/// Per-item definition kept in Crafting.cachedItemDefs: whether the item is enabled and the images
/// it is shown with.
/// </summary>
public class ItemDef
{
    public bool enabled;
    public Sprite sprite;

    /// <summary>
    /// Texture of the physical item's material; set from the sprite by Item.UpdateItemImageData.
    /// </summary>
    public Texture2D physicalItemTexture;

    public ItemDef(ItemType type)
    {
        enabled = true;
    }
}
