/*
 * Lists the shared inventory as pooled grid cells. Show builds the cells, and Hide returns them to
 * the pool. While the panel is active, Update rebuilds everything whenever isStale has been set.
 */
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Everything the player holds, one cell an item. Marked stale when the inventory changes, it
/// redraws while shown.
/// </summary>
public class PlayerInventoryPanel : MenuPanel
{
    public LayoutGroup inventoryGrid;

    [System.NonSerialized]
    public bool isStale;

    readonly List<PlayerInventoryGridItem> cells = new List<PlayerInventoryGridItem>();

    public override void Show()
    {
        base.Show();
        Redraw();
    }

    public override void Hide()
    {
        // Returned before the base hide, so no cell stays out of the pool while the panel is
        // closed.
        ReturnCells();
        base.Hide();
    }

    void ReturnCells()
    {
        foreach (PlayerInventoryGridItem cell in cells)
        {
            Menu.ReturnPooledPlayerInventoryItem(cell);
        }
        cells.Clear();
    }

    void Redraw()
    {
        // isStale is cleared first and every old cell is returned, so each redraw starts from an
        // empty grid.
        isStale = false;
        ReturnCells();
        foreach (KeyValuePair<ItemType, int> kvp in GameManager.Instance.sharedInventory.items)
        {
            // Items with a zero or negative count get no cell.
            if (kvp.Value <= 0)
            {
                continue;
            }
            PlayerInventoryGridItem cell = Menu.AddPlayerInventoryGridItem(inventoryGrid);
            cell.LoadEntityCount(EntityId.FromItem(kvp.Key), kvp.Value);
            cell.itemTooltipStyle = ItemTooltipStyle.Full;
            cells.Add(cell);
        }
    }

    void Update()
    {
        if (isStale)
        {
            Redraw();
        }
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
