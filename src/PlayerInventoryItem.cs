using System;
using TMPro;

/// <summary>
/// An inventory cell: an entity's icon with a count. The count comes from a slot, from the player's
/// stock of a hotbar item, or from whoever loads it.
/// </summary>
public class PlayerInventoryItem : GridItem
{
    public TextMeshProUGUI textMeshProLabel;

    [NonSerialized]
    public EntityId loadedEntity;
    [NonSerialized]
    public int count;
    [NonSerialized]
    public ItemSlot displayedSlot;
    /// <summary>
    /// Cells from Menu's pool go back through Menu.ReturnPooledPlayerInventoryItem, not Destroy.
    /// </summary>
    [NonSerialized]
    public bool isFromPool;
    [NonSerialized]
    public ItemTooltipStyle itemTooltipStyle;

    [NonSerialized]
    bool isDynamicCounter;
    [NonSerialized]
    protected bool showCount;

    public ItemType loadedItem
    {
        get
        {
            ItemType t;
            return loadedEntity.TryAsItem(out t) ? t : ItemType.None;
        }
    }

    /// <summary>
    /// Follows the player's stock of the item; Refresh reads it again.
    /// </summary>
    public void LoadDynamicItemCounter(ItemType itemType)
    {
        displayedSlot = null;
        isDynamicCounter = true;
        showCount = true;
        loadedEntity = EntityId.FromItem(itemType);
        Refresh();
    }

    public void LoadEntityCount(EntityId entity, int entityCount)
    {
        displayedSlot = null;
        isDynamicCounter = false;
        showCount = true;
        loadedEntity = entity;
        count = entityCount;
        Refresh();
    }

    public void LoadNonCountedItem(ItemType itemType)
    {
        displayedSlot = null;
        isDynamicCounter = false;
        showCount = false;
        loadedEntity = EntityId.FromItem(itemType);
        count = 0;
        Refresh();
    }

    /// <summary>
    /// Shows what a slot holds, or the item it is meant for while empty.
    /// </summary>
    public void LoadSlot(ItemSlot slot)
    {
        displayedSlot = slot;
        isDynamicCounter = false;
        showCount = true;
        Refresh();
    }

    public void Refresh()
    {
        if (null != displayedSlot)
        {
            ItemType shown = displayedSlot.filledItemType != ItemType.None ? displayedSlot.filledItemType : displayedSlot.designatedItemType;
            loadedEntity = EntityId.FromItem(shown);
            count = displayedSlot.itemCount;
        }
        else if (isDynamicCounter)
        {
            count = GameManager.Instance.sharedInventory.Count(loadedItem);
        }

        ItemType item;
        if (loadedEntity.TryAsItem(out item) && item == ItemType.None)
        {
            SetSprite(IconManager.SpriteForNoneItem());
        }
        else
        {
            SetSprite(IconManager.SpriteForEntity(loadedEntity));
        }

        if (null != textMeshProLabel)
        {
            if (showCount && (count > 0 || null != displayedSlot))
            {
                TextDisplay.SetLocalizedNumber(textMeshProLabel, count);
            }
            else
            {
                textMeshProLabel.text = string.Empty;
            }
        }
    }

    /// <summary>
    /// The item filter panel hands back the entity chosen for this hotbar cell.
    /// </summary>
    public void OnAssignmentChanged(EntityId selectedEntity)
    {
        loadedEntity = selectedEntity;
        Refresh();
        if (isDynamicCounter)
        {
            Menu.Instance.inventoryPanel.OnInventoryHotbarReassigned(this);
        }
    }

    public override void OnHover()
    {
        base.OnHover();
        switch (itemTooltipStyle)
        {
            case ItemTooltipStyle.CurrentPlayerCount:
                if (loadedItem != ItemType.None)
                {
                    Menu.Instance.ShowTooltip(TextDisplay.LabelForItem(loadedItem) + ": " + TextDisplay.LocalizedNumber(count, false));
                }
                break;
            case ItemTooltipStyle.Full:
                Menu.Instance.itemTooltipPanel.ShowEntity(loadedEntity);
                break;
            case ItemTooltipStyle.NaturalResource:
                NaturalResource resource;
                if (loadedEntity.TryAsNaturalResource(out resource))
                {
                    Menu.Instance.ShowTooltip(TextDisplay.LabelForNaturalResource(resource));
                }
                break;
        }
    }
}
