/*
 * Shows a grid of clickable hotbar icons. The icons are built once, on the first Show, and
 * reloaded from gm.inventoryHotbarItems on every Show. Clicking an icon opens the item filter
 * panel with currencies and physical items, passing the icon's OnAssignmentChanged as the
 * selection callback. OnInventoryHotbarReassigned writes a changed icon's item back to the
 * matching index of gm.inventoryHotbarItems.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InventoryPanel : MenuPanel {
	/// <summary>
	/// CreateHotbarIcons and LoadHotbarIcons both loop to this count, so after changing it,
	/// ClearHotbarIcons must rebuild the icons.
	/// </summary>
	public static int InventoryHotbarSize = 26;
	public LayoutGroup inventoryGrid;
	/// <summary>
	/// Null until the first Show, which uses null to decide whether the icons still need creating.
	/// </summary>
	List<PlayerInventoryItem> inventoryIcons;

	public override void Show() {
		if (DebugCommands.isCapturingTrailer) {
			return;
		}

		if (inventoryIcons == null) {
			inventoryIcons = new List<PlayerInventoryItem>();
			CreateHotbarIcons();
		}

		LoadHotbarIcons();

		base.Show();
		
		((RectTransform)transform).anchoredPosition = new Vector2(10, -96);
	}

	void CreateHotbarIcons() {
		for (int i = 0; i < InventoryHotbarSize; i++) {
			var newItem = Menu.AddPlayerInventoryGridItem(inventoryGrid);
			inventoryIcons.Add(newItem);
			newItem.onSelectedDelegate += OnClickedInventoryItem;
			newItem.itemTooltipStyle = ItemTooltipStyle.CurrentPlayerCount;
		}
	}

	public void LoadHotbarIcons() {
		for (int i=0; i < InventoryHotbarSize; i++) {
			// Icons past the end of the hotbar list keep what they last loaded; with 20 entries,
			// icons 20 to 25 are not reloaded.
			if (i < gm.inventoryHotbarItems.Count) {
				inventoryIcons[i].LoadDynamicItemCounter(gm.inventoryHotbarItems[i]);
			}
		}
	}

	// Force regeneration of icons
	public void ClearHotbarIcons() {
		// Pooled icons go back to the pool before the grid is emptied, then a fresh set is
		// created.
		if (inventoryIcons != null) {
			foreach (var icon in inventoryIcons) {
				if (icon.isFromPool) {
					Menu.ReturnPooledPlayerInventoryItem(icon);
				}
			}
			Menu.ClearGrid(inventoryGrid);
			inventoryIcons.Clear();
		} else {
			inventoryIcons = new List<PlayerInventoryItem>();
		}
		CreateHotbarIcons();
	}
	
	public void OnClickedInventoryItem (InteractiveMenuElement iconItem) {
		PlayerInventoryItem playerItem = (PlayerInventoryItem)iconItem;
		ItemFilterPanel filterPanel = Menu.Instance.itemFilterPanel;
		// LoadCurrencies resets the entity list, so it must run before AppendPhysicalItems, which
		// only adds to it.
		filterPanel.LoadCurrencies();
		filterPanel.AppendPhysicalItems();
		EntityId selectedEntity = playerItem.loadedEntity;
		Menu.Instance.itemFilterPanel.ShowFromDelegate(selectedEntity, playerItem.OnAssignmentChanged);
		// Set after ShowFromDelegate so that NavigateBack on the filter panel returns the cursor
		// to this icon.
		Menu.Instance.itemFilterPanel.previousNavigationElement = iconItem.gameObject;
		Menu.Instance.itemTooltipPanel.Hide();
	}

	public void OnInventoryHotbarReassigned(PlayerInventoryItem item) {
		item.count = GameManager.Instance.sharedInventory.Count(item.loadedItem);
		item.Refresh();
		// IndexOf gives -1 for an icon not in this grid, and the bounds check skips it.
		int itemIndex = inventoryIcons.IndexOf(item);
		if (itemIndex >= 0 && itemIndex < gm.inventoryHotbarItems.Count) {
			gm.inventoryHotbarItems[itemIndex] = item.loadedItem;
		}
	}
	
	public override void SelectDefaultButtonFallback ()
	{
		c.SetSelectedMenuElement(gameObject);
	}

	public override bool SelectPanelOnNavigateInto ()
	{
		return true;
	}

	public override bool TryNavigateTab(int dir)
	{
		Menu menu = Menu.Instance;
		if (dir == 1) {
			menu.JumpIntoBackgroundMenu(menu.milestonePanel);
		}
		else if (dir == -1) {
			menu.JumpIntoBackgroundMenu(menu.backgroundStatusPanel);
		}
		return true;
	}

	public override void Navigate (MoveDirection moveDirection)
	{
        if (CustomCursor.Instance.selectedMenuElement.transform.IsChildOf(inventoryGrid.transform)) {
            NavigationUtility.NavigateFromCurrent(moveDirection, false);
        } else { 
            base.Navigate (moveDirection);
        }
	}
}
