/*
 * Shows a set of inventory slots as grid cells. ShowSlots and ShowSlot replace the held slots,
 * rebuild the grid through Redraw, then open the panel as a modal overlay.
 */
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Shows the slots of an inventory one per cell, so a slot's filter can be chosen.
/// </summary>
public class ItemSlotDetailPanel : MenuPanel
{
    public LayoutGroup slotGrid;

    /// <summary>
    /// The panel's own copy of the slot references, so later changes to the caller's list do not
    /// change what IsShowingSlot reports.
    /// </summary>
    readonly List<ItemSlot> displayedSlots = new List<ItemSlot>();

    public void ShowSlots(List<ItemSlot> slots)
    {
        displayedSlots.Clear();
        displayedSlots.AddRange(slots);
        Redraw();
        Show();
    }

    public void ShowSlot(ItemSlot slot)
    {
        displayedSlots.Clear();
        displayedSlots.Add(slot);
        Redraw();
        Show();
    }

    public bool IsShowingSlot(ItemSlot slot)
    {
        // A hidden panel answers false even for a slot it last showed.
        return IsVisible() && displayedSlots.Contains(slot);
    }

    /// <summary>
    /// Opens the item filter for the slot.
    /// </summary>
    public void OnSlotFilterPressed(ItemSlot slot)
    {
        Menu.Instance.itemFilterPanel.ShowFromSlot(slot);
    }

    void Redraw()
    {
        // Cleared first, or cells from the previous call would stay beside the new ones.
        Menu.ClearGrid(slotGrid);
        foreach (ItemSlot slot in displayedSlots)
        {
            InventoryGridItem item = Menu.InstantiatedMenuObject(Menu.Instance.inventorySlotItemPrefab, slotGrid.transform).GetComponent<InventoryGridItem>();
            // A slot with no parent inventory gets a null owner.
            WorldEntity owner = null == slot.parentInventory ? null : slot.parentInventory.parentEntity;
            item.LoadItemSlot(owner, slot);
        }
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
