using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Opened over a building while assigning a worker task with the block cursor: one icon for each
/// item waiting in its outputs or storage to pick up, and one to drop off into it.
/// </summary>
public class TargetInventoryPanel : MenuPanel
{
    public LayoutGroup iconGrid;
    public GameObject targetItemIconPrefab;
    public Text headerLabel;

    [System.NonSerialized]
    public Building displayedTarget;

    readonly List<TargetItemIcon> icons = new List<TargetItemIcon>();

    public void LoadTarget(Building target)
    {
        displayedTarget = target;
        Menu.ClearGrid(iconGrid);
        icons.Clear();
        if (null == target)
        {
            return;
        }
        if (null != headerLabel)
        {
            headerLabel.text = target.Title();
        }

        SlotInventory slotInventory = target.inventory as SlotInventory;
        if (null != slotInventory)
        {
            foreach (ItemSlot slot in slotInventory.itemSlotList.itemSlots)
            {
                if ((slot.baseSlotType == SlotType.Output || slot.baseSlotType == SlotType.Storage) && slot.itemCount > 0 && slot.filledItemType != ItemType.None)
                {
                    AddIcon(slot.filledItemType, TargetAction.PickUpOutputs);
                }
            }
        }
        AddIcon(ItemType.None, TargetAction.DropOffHeldItems);
        Show();
    }

    void AddIcon(ItemType itemType, TargetAction action)
    {
        TargetItemIcon icon = MenuUtility.GetGenericItem<TargetItemIcon>(targetItemIconPrefab, iconGrid.transform);
        icon.LoadItem(itemType);
        icon.targetAction = action;
        icon.parentTargetRow = this;
        icon.isClickable = true;
        icons.Add(icon);
    }

    /// <summary>
    /// Puts the menu cursor on the first icon, so directional input picks among them.
    /// </summary>
    public void SetModalFocus()
    {
        if (icons.Count > 0)
        {
            c.SetSelectedMenuElement(icons[0].gameObject);
        }
        else
        {
            SelectDefaultButtonFallback();
        }
    }

    public override void Hide()
    {
        displayedTarget = null;
        base.Hide();
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
