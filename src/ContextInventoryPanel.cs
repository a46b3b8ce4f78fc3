/*
 * Shows the shared inventory count for each item in a list, using a pool of cost icons that grows
 * but never shrinks. Both list overloads copy the items into displayedItems and then call the
 * parameterless ShowItemList. That method loads the icons, hides the extras, fills in counts
 * through UpdateDisplay and shows the panel. A null or empty input hides the panel instead.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ContextInventoryPanel : MenuPanel
{
	public CostGrid costGrid;
	public bool isStale;

	List<ItemType> displayedItems;
	List<CostIcon> displayedIcons;

	public void ShowItemList( ItemList nextList )
	{
		if ( null == nextList || nextList.items.Count == 0 )
		{
			Hide();
			return;
		}

		if ( displayedItems == null )
		{
			displayedItems = new List<ItemType>();
		} else {
			displayedItems.Clear();
		}

		foreach ( var pair in nextList.items )
		{
			if ( !Item.IsUtility( pair.Key ) )
			{
				// Utility items are skipped, and inserting at the front reverses the order:
				// entries enumerated as A, B, C are displayed as C, B, A.
				displayedItems.Insert( 0, pair.Key );
			}
		}

		// If every entry was a utility item the list is now empty, so the panel still shows but
		// with all icons hidden.
		ShowItemList();
	}

	public void ShowItemList( List<ItemType> nextList )
	{
		if ( null == nextList || nextList.Count == 0 )
		{
			Hide();
			return;
		}

		if ( displayedItems == null )
		{
			displayedItems = new List<ItemType>();
		} else {
			displayedItems.Clear();
		}
		displayedItems.AddRange( nextList );

		ShowItemList();
	}

	public void ShowItemList()
	{
		// this method assumes that displayedItems has already been populated.
		if ( displayedIcons == null )
		{
			displayedIcons = new List<CostIcon>();
		}

		var numItems = displayedItems.Count;
		for ( int i = 0; i < numItems; i++ )
		{
			var itemType = displayedItems[i];
			if ( i >= displayedIcons.Count )
			{
				var newIcon = Menu.Instance.AddCostIcon( costGrid.transform );
				newIcon.LoadItem( itemType );
				displayedIcons.Add( newIcon );
				newIcon.gameObject.SetActive( true );
			} else {
				var currentIcon = displayedIcons[i];
				currentIcon.gameObject.SetActive( true );
				currentIcon.LoadItem( itemType );
			}
		}

		// hide unused icons.
		for ( int i = displayedItems.Count; i < displayedIcons.Count; i++ )
		{
			displayedIcons[i].gameObject.SetActive( false );
		}

		UpdateDisplay();
		Show();
	}

	public void UpdateDisplay()
	{
		if ( displayedIcons == null )
		{
			return;
		}

		foreach ( var iconItem in displayedIcons )
		{
			// Hidden icons are counted too, because the loop covers the whole pool.
			var count = GameManager.Instance.sharedInventory.Count( iconItem.loadedItem );

			TextDisplay.SetLabelText( iconItem.textLabel, TextDisplay.LocalizedNumber( count ) );
		}

		isStale = false;
	}
}
