/*
 * Shows one hotbar slot. LoadHotbarObject stores the entity and slot number, draws the entity's
 * icon and refreshes the key label; the icon is tinted when the entity is not available. Hovering
 * shows a tooltip, and drag-and-drop moves entities between slots. A drag records the slot's
 * entity on CustomCursor.Instance.draggedItem. OnDrop reads it back, swaps entities when the
 * source was another hotbar slot, and asks the hotbar panel to store the whole bar.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class HotbarGridItem : InteractiveMenuElement, IDropHandler
{
    public Image iconImage;
    public TextMeshProUGUI buttonText;
    public Image shortcutBackground;
    /// <summary>
    /// The entity currently shown; a type of EntityType.None means the slot is empty and no icon is
    /// drawn.
    /// </summary>
    public EntityId loadedEntity;

    [NonSerialized]
    public int index;

    public void LoadHotbarObject(EntityId obj, int assignedIndex)
    {
        loadedEntity = obj;
        index = assignedIndex;

        ReloadHotkeyIndicator(false);

        if (obj.type == EntityType.None)
        {
            iconImage.enabled = false;
        }
        else
        {
            iconImage.enabled = true;
            iconImage.sprite = IconManager.SpriteForEntity(obj);

            if (UnlockManager.GetAvailability(obj) != BuildObjectAvailability.Available)
            {
                // Entities that are not available keep their icon but are drawn in a translucent
                // red.
                iconImage.color = new Color(0.8f, 0f, 0f, 0.6f);
            }
            else
            {
                iconImage.color = Color.white;
            }
        }
    }

    public void ReloadHotkeyIndicator(bool isAltKeyDown)
    {
        // Is this button enabled to toggle for the current modifier key state?
        var isActive = isAltKeyDown ? index > 10 : index <= 10;

        if (isActive)
        {
            buttonText.text = CustomCursor.Instance.userInput.gameActionSet.LabelForHotbarIndex(index);
        }

        buttonText.enabled = isActive;
        // The shortcut background is hidden whatever the key state.
        shortcutBackground.enabled = false;
    }

    public void ReloadCurrent()
    {
        LoadHotbarObject(loadedEntity, index);
    }

    public override void OnHover()
    {
        base.OnHover();

        if (loadedEntity.type == EntityType.None)
        {
            return;
        }

        if (UnlockManager.GetAvailability(loadedEntity) == BuildObjectAvailability.Available)
        {
            Menu.Instance.ShowTooltip(TextDisplay.GetLabel(loadedEntity));
        }
        else
        {
            Menu.Instance.ShowTooltip(TextDisplay.LabelForEntity(loadedEntity) + " [" + TextDisplay.Text("Locked") + "]");
        }
    }

    public override void OnHoverOut()
    {
        base.OnHoverOut();
        Menu.Instance.HideTooltip();
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        base.OnBeginDrag(eventData);
        Debug.Log("Begin drag on hotbar " + loadedEntity);
        CustomCursor.Instance.draggedItem = loadedEntity;
    }

    public void OnDrop(PointerEventData eventData)
    {
        EntityId draggedObject = CustomCursor.Instance.draggedItem;
        if(draggedObject.type != EntityType.None)
        {
            // When the drag came from another hotbar slot, that slot takes this slot's old entity,
            // so the two swap; a drag from anywhere else only overwrites this slot.
            if(null != CustomCursor.Instance.draggedMenuElement && CustomCursor.Instance.draggedMenuElement is HotbarGridItem)
            {
                HotbarGridItem sourceHotbar = (HotbarGridItem)CustomCursor.Instance.draggedMenuElement;
                sourceHotbar.LoadHotbarObject(loadedEntity, sourceHotbar.index);
            }

            LoadHotbarObject(draggedObject, index);
            // Persists every slot, so both sides of a swap are saved.
            Menu.Instance.hotbarPanel.StoreHotbar();
        }
    }
}
