/*
 * Shows one row for a building's workers or coin boosters, with add and remove buttons that change
 * the count up to the building's maximum. ConfigureForItem picks the item type, icon and hover
 * text. ConfigureForBooster does the same and also attaches a booster, whose rate and progress
 * Update redraws every frame. Each button press calls the parent building's modify method and then
 * UpdateButtonDisplay, which rereads the current and maximum values from the building. An expand
 * button can be attached later, and Navigate then includes it in directional navigation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class WorkerAssignmentButton : InteractiveMenuElement
{
	public TextMeshProUGUI itemLabel;
	public TextMeshProUGUI valueLabel;

	public InteractiveMenuElement addButton;
	public InteractiveMenuElement removeButton;
	/// <summary>
	/// Set only by the two-argument ConfigureForItem. UpdateButtonDisplay and both press handlers
	/// dereference it, so that overload must run before any of them.
	/// </summary>
	private Building parentBuilding;

	public ItemIcon assignmentIcon;

	public ItemType itemType;

	private ExpandButton expandButton;

	[NonSerialized]
	public ProgressValueAdjustableBooster progressValue;
	public Slider progressSlider;
	public Image progressSliderFill;
	public TextMeshProUGUI workUnitsLabel;

	protected override void Awake()
	{
		base.Awake();

		addButton.onSelectedDelegate = OnAddButtonPressed;
		removeButton.onSelectedDelegate = OnRemoveButtonPressed;

		// Both buttons share Navigate, so every move from either button is resolved in one place.
		addButton.onMoveDelegate = Navigate;
		removeButton.onMoveDelegate = Navigate;
	}

	public void AttachExpandButton(ExpandButton button)
	{
		expandButton = button;
		expandButton.onSelectedDelegate = RemoteTrigger;
		// The expand button gets this row's handlers, which lets Navigate send Up to it and Down
		// back to the add button.
		expandButton.onMoveDelegate = Navigate;
	}
	public void DisplayExpandedState(bool nextState)
	{
		// A row with no attached expand button ignores the call.
		if (null != expandButton)
		{
			expandButton.DisplayExpandedState(nextState);
		}
	}


	protected void Update()
	{
		// Redrawn every frame because the booster's rate and progress can change without any
		// button press.
		UpdateProgressDisplay();
	}

	public void ConfigureForBooster(ProgressValueAdjustableBooster booster, Building b)
	{
		// Runs with the booster's progressType first, so itemType, icon and hover text match the
		// booster before progressValue is set and drawn.
		ConfigureForItem(booster.progressType, b);
		progressValue = booster;
		UpdateProgressDisplay();
	}

	public void ConfigureForItem(ItemType assignmentItem, Building b)
	{
		parentBuilding = b;
		ConfigureForItem(assignmentItem);
		if(Item.IsCoinBooster(assignmentItem))
		{
			// Coin boosters hand hover to the building. Other items keep the icon's default hover
			// text.
			assignmentIcon.onHoverDelegate = OnHoverCoinBooster;
		}
	}

	public void OnHoverCoinBooster(InteractiveMenuElement sender)
	{
		if(parentBuilding != null)
		{
			parentBuilding.OnHoverCoinBooster(itemType);
		}
	}

	public void ConfigureForItem(ItemType assignmentItem)
	{
		itemType = assignmentItem;
		if(assignmentItem == ItemType.Worker)
		{
			assignmentIcon.defaultHoverText = TextDisplay.Text("TooltipBuildingAssignedWorkers");
		}
		else if(Item.IsCoinBooster(assignmentItem))
		{
			// Coin boosters get no default text, because their hover goes through
			// OnHoverCoinBooster, which the two-argument overload sets.
			assignmentIcon.defaultHoverText = null;
		}
		else
		{
			assignmentIcon.defaultHoverText = TextDisplay.LabelForItem(assignmentItem);
		}
		assignmentIcon.itemIcon.sprite = IconManager.SpriteForItem(itemType);
	}

	public void UpdateButtonDisplay()
	{
		int assignedWorkers = parentBuilding.CurrentAssignmentValue(itemType);
		int maxWorkers = parentBuilding.MaxAssignmentValue(itemType);

		// Add is disabled at the cap and remove at zero. For example, 3 of 3 disables add and 0 of
		// 3 disables remove. With a maximum of 0, both are disabled.
		addButton.SetDisabledState(assignedWorkers >= maxWorkers);
		removeButton.SetDisabledState(assignedWorkers == 0);

		addButton.ApplyStateAnimation();
		removeButton.ApplyStateAnimation();

		if(itemType == ItemType.Worker)
		{
			itemLabel.text = TextDisplay.Text("WorkerCount") + ":";
		}
		else
		{
			itemLabel.text = TextDisplay.LabelForItem(itemType) + ":";
		}
		// For example, 2 assigned out of 5 shows "2/5" with localized digits.
		valueLabel.text = string.Format("{0}/{1}", TextDisplay.LocalizedNumber(assignedWorkers), TextDisplay.LocalizedNumber(maxWorkers));
	}


	public void UpdateProgressDisplay()
	{
		if(progressValue != null)
		{
			workUnitsLabel.text = "+" + TextDisplay.WorkUnitsPerSecondString(progressValue.effectiveProductionRate);
			progressSlider.value = progressValue.productionProgress;
			// A rate of zero or below paints the fill in the blocked colour. Any positive rate
			// resets it to white.
			if(progressValue.effectiveProductionRate <= 0)
			{
				progressSliderFill.color = ColorManager.craftProgressBlocked;
			}
			else
			{
				progressSliderFill.color = Color.white;
			}
		}
	}

	public void OnAddButtonPressed(InteractiveMenuElement sender)
	{
		// Workers use ModifyAssignedWorkers, and every other item type is treated as a coin
		// booster. The display is then reread from the building rather than adjusted locally.
		if(itemType == ItemType.Worker)
		{
			parentBuilding.ModifyAssignedWorkers(1);
		}
		else
		{
			parentBuilding.ModifyNumCoinBoosters(itemType, 1);
		}
		UpdateButtonDisplay();
	}

	public void OnRemoveButtonPressed(InteractiveMenuElement sender)
	{
		if(itemType == ItemType.Worker)
		{
			parentBuilding.ModifyAssignedWorkers(-1);
		}
		else
		{
			parentBuilding.ModifyNumCoinBoosters(itemType, -1);
		}
		UpdateButtonDisplay();	
	}

	public void Navigate(MoveDirection moveDirection)
	{
		GameObject selected = CustomCursor.Instance.selectedMenuElement;
		// When an expand button exists, Up always goes to it, whichever button is selected, so
		// this check comes before the others.
		if (null != expandButton && moveDirection == MoveDirection.Up)
		{
			CustomCursor.Instance.SetSelectedMenuElement(expandButton.gameObject);
			return;
		}
		// From add, any direction moves to remove. From remove, only Right returns to add, and
		// other directions leave the selection unchanged.
		if (selected == addButton.gameObject)
		{
			CustomCursor.Instance.SetSelectedMenuElement(removeButton.gameObject);
			return;
		}
		if (selected == removeButton.gameObject && moveDirection == MoveDirection.Right)
		{
			CustomCursor.Instance.SetSelectedMenuElement(addButton.gameObject);
			return;
		}
		// Down from the expand button goes to add. Other moves from it change nothing.
		if (null != expandButton && selected == expandButton.gameObject && moveDirection == MoveDirection.Down)
		{
			CustomCursor.Instance.SetSelectedMenuElement(addButton.gameObject);
			return;
		}
	}
}
