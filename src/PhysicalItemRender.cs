using System;
using UnityEngine;

/// <summary>
/// The visible model of one physical item, carried by a unit or shown in a region. Renders come
/// from pools and go back to the pool that handed them out.
/// </summary>
public class PhysicalItemRender : EntityComponent
{
    /// <summary>
    /// Null on items drawn as a mesh; generic and package renders draw the item's sprite here.
    /// </summary>
    public SpriteRenderer spriteRenderer;

    /// <summary>
    /// Height of the item above the point that carries it.
    /// </summary>
    public float verticalOffset;

    [NonSerialized] public DynamicPool<PhysicalItemRender> parentPool;
    [NonSerialized] public ItemType loadedItem;

    public void LoadItem(ItemType itemType)
    {
        loadedItem = itemType;
        if (null != spriteRenderer)
        {
            spriteRenderer.sprite = IconManager.SpriteForItem(itemType);
            spriteRenderer.enabled = true;
        }
    }

    /// <summary>
    /// A render made outside any pool is destroyed instead.
    /// </summary>
    public void ReturnToPool()
    {
        loadedItem = ItemType.None;
        if (parentPool != null)
        {
            parentPool.TryReturnToPool(this);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
