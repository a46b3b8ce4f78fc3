/*
 * A list row for one overlay attribute. ConfigureToggle wires ToggleClickDetector so checkbox
 * changes come back through OnToggleChanged, which passes the row itself to toggleChangeDelegate.
 * Move input goes to NavigationUtility.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class DataOverlayListItem : InteractiveMenuElement
{
	public Image iconImage;
	public Text buttonText;
	public ToggleClickDetector toggleHelper;
	public DataOverlayAttribute attribute;
	public InteractiveMenuDelegate toggleChangeDelegate;

	public void ConfigureToggle()
	{
		toggleHelper.ConfigurePassThrough(this, OnToggleChanged);
		toggleHelper.onMoveDelegate = Navigate;
	}

	public void OnToggleChanged(InteractiveMenuElement sender)
	{
		// A null delegate is skipped, so a row with no delegate set ignores checkbox changes.
		toggleChangeDelegate?.Invoke(this);
	}

	public void Navigate(MoveDirection moveDirection)
	{
		NavigationUtility.NavigateWithinCheckboxItem(this, moveDirection, toggleHelper);
	}
}
