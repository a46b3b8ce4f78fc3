/*
 * Lists the data overlay attributes as checkbox rows and keeps their checked states in step with
 * the set Menu.Instance.displayedOverlayAttributes. Rows are built on the first Show. A plain
 * selection replaces the set with one attribute, while a checkbox change or a shift-selection adds
 * or removes one. Every change goes through OnSettingsChanged, which marks the highlights stale,
 * recalculates the entity menu display states and redraws the checkboxes from the set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class DataOverlayPanel : MenuListPanel
{
	/// <summary>
	/// The getter returns the set held by Menu.Instance itself, so every Clear, Add and Remove
	/// below changes the state that the rest of the menu reads.
	/// </summary>
	private HashSet<DataOverlayAttribute> selectedAttributes
	{
		get { return Menu.Instance.displayedOverlayAttributes; }
	}


	protected override void Awake()
	{
		base.Awake();

		listSelectionManager.allowMultiSelection = true;
	}

	public override void Show()
	{
		base.Show();

		// Rows persist between shows, so the nine attributes are added only when the list is
		// empty.
		if(listItems == null || listItems.Count == 0)
		{
			listItems = new List<InteractiveMenuElement>();

			AddItem(DataOverlayAttribute.Production);
			AddItem(DataOverlayAttribute.HouseHappiness);
			AddItem(DataOverlayAttribute.Workers);
			AddItem(DataOverlayAttribute.Storage);
			AddItem(DataOverlayAttribute.Crops);
			AddItem(DataOverlayAttribute.Trees);
			AddItem(DataOverlayAttribute.Ore);
			AddItem(DataOverlayAttribute.Fish);
			AddItem(DataOverlayAttribute.Tags);
		}

		// Showing the panel marks highlight state stale, so the overlay is redrawn with the
		// current set.
		Menu.Instance.SetAllActiveHighlightPanelsStale();
		Menu.Instance.CalcEntityMenuDisplayStates();
		TileHighlightManager.Instance.areStaticHighlightsStale = true;
	}

	private void AddItem(DataOverlayAttribute attribute)
	{
		DataOverlayListItem item = GetListItem<DataOverlayListItem>();

		item.attribute = attribute;
		item.buttonText.text = TextDisplay.LabelForAttribute(attribute);
		item.iconImage.sprite = IconManager.SpriteForAttribute(attribute);
		item.onMoveDelegate = item.Navigate;
		item.ConfigureToggle();
		item.onSelectedDelegate = OnAttributeSelected;
		item.toggleChangeDelegate = OnAttributeToggleChanged;
		// The starting checkbox state comes from the shared set, so attributes chosen earlier show
		// as checked.
		item.toggleHelper.SetToggleState(Menu.Instance.displayedOverlayAttributes.Contains(attribute));
	}

	private void RefreshDisplay()
	{
		foreach(InteractiveMenuElement item in listItems)
		{
			DataOverlayListItem thisItem = item as DataOverlayListItem;

			if(thisItem != null)
			{
				// Each row is set from the set rather than flipped, so the checkboxes cannot drift
				// from it.
				thisItem.toggleHelper.SetToggleState(selectedAttributes.Contains(thisItem.attribute));
			}
		}
	}

	public override void Hide()
	{
		base.Hide();

		Menu.Instance.CalcEntityMenuDisplayStates();
		TileHighlightManager.Instance.areStaticHighlightsStale = true;
	}

	private void OnAttributeSelected(InteractiveMenuElement sender)
	{
		DataOverlayListItem item = sender as DataOverlayListItem;

		if(item != null)
		{
			// Clear comes before Add, so a plain selection leaves exactly one attribute displayed.
			selectedAttributes.Clear();
			selectedAttributes.Add(item.attribute);
			OnSettingsChanged();
		}
	}

	private void OnAttributeToggleChanged(InteractiveMenuElement sender)
	{
		DataOverlayListItem item = sender as DataOverlayListItem;

		if(item != null)
		{
			// A checkbox change flips only this attribute and leaves the others as they are.
			ToggleAttribute(item.attribute);
			OnSettingsChanged();
		}
	}

	private void ToggleAttribute(DataOverlayAttribute attribute)
	{
		if(selectedAttributes.Contains(attribute))
		{
			selectedAttributes.Remove(attribute);
		}
		else
		{
			selectedAttributes.Add(attribute);
		}
	}

	protected override void OnSelectedItem(InteractiveMenuElement selectedItem)
	{
		DataOverlayListItem item = selectedItem as DataOverlayListItem;

		if(item != null)
		{
			// With shift held, the row toggles like its checkbox. Otherwise it replaces the
			// selection, as OnAttributeSelected does.
			if(CustomCursor.Instance.userInput.isShiftButtonDown)
			{
				ToggleAttribute(item.attribute);
			}
			else
			{
				selectedAttributes.Clear();
				selectedAttributes.Add(item.attribute);
			}

			OnSettingsChanged();
		}
	}

	private void OnSettingsChanged()
	{
		TileHighlightManager.Instance.areStaticHighlightsStale = true;
		Menu.Instance.SetAllActiveHighlightPanelsStale();
		Menu.Instance.CalcEntityMenuDisplayStates();
		// RefreshDisplay runs last so the checkboxes show the set after this change.
		RefreshDisplay();
	}

	public override MenuClassification IsModal()
	{
		return MenuClassification.ModalOverlay;
	}
}
