/*
 * Shows one agent as a list row: its type, then a strip of task icons giving an alert, the source,
 * the items carried, an arrow and the destination. LoadAgent fills the grid and sets the agent's
 * isOverviewCached flag. When something else clears that flag, Update empties the grid and
 * rebuilds it. The row destroys itself once loadedAgent becomes null. Icons show tooltips for
 * their loaded objects. Clicking or hovering the row selects, centres on or highlights the agent
 * in the world.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// List item showing a worker and its current tasks.
/// </summary>
public class WorkerOverviewItem : ListButton
{
	public CostGrid taskIconGrid;

	public ItemAgent loadedAgent;
	public void Update()
	{
		// isOverviewCached acts as a dirty flag. When it is false, the grid is emptied before
		// LoadAgent appends fresh icons, which keeps old icons from piling up next to new ones.
		if (null!=loadedAgent && !loadedAgent.isOverviewCached)
		{
			Menu.ClearGrid(taskIconGrid.grid);

			LoadAgent(loadedAgent);
		}
		if(null==loadedAgent)
		{
			// A row whose agent is gone removes itself from the list.
			GameObject.Destroy(gameObject);
		}
	}

	public void LoadAgent(ItemAgent agent)
	{
		loadedAgent  = agent;
		loadedAgent.isOverviewCached = true;
		
		iconImage.sprite = IconManager.SpriteForItem(agent.type);
		buttonText.text = TextDisplay.LabelForItem(agent.type);

		if(agent.commandBehaviors.Count == 0)
		{
			// An agent with no commands shows only the sleep icon.
			AddTaskIcon(EntityAlertType.AgentHasNoCommand, IconManager.Instance.agentSleep);
		}
		else
		{
			// A waiting alert comes first, then a blank spacer that separates it from the task
			// icons.
			if(agent.isWaitingForBuilding != EntityAlertType.None)
			{
				Sprite alertSprite = IconManager.SpriteForAlert(agent.isWaitingForBuilding);
				AddTaskIcon(agent.isWaitingForBuilding, alertSprite);
			}
			AddBlankSpacer();

			PickUpItem currentPickup = agent.CurrentPickUp();
			DropOffItem currentDropoff = agent.CurrentDropOff();
			// With both a pickup and a drop-off, the full route is drawn: source, picked items,
			// arrow, dropped items, destination. The half the agent is doing now is drawn in the
			// selected state.
			if(null != currentPickup && null != currentDropoff)
			{
				bool pickupIsCurrent = agent.currentBehavior == currentPickup;
				bool dropOffIsCurrent = agent.currentBehavior == currentDropoff;

				AddTarget(currentPickup.CurrentTarget(), pickupIsCurrent);

				foreach(ItemType type in currentPickup.validItemTypes)
				{
					AddTaskIcon(type, IconManager.SpriteForItem(type), pickupIsCurrent);
				}
				AddArrowSpacer();
				foreach(ItemType type in currentDropoff.validItemTypes)
				{
					AddTaskIcon(type, IconManager.SpriteForItem(type), dropOffIsCurrent);
				}

				AddTarget(currentDropoff.CurrentTarget(), dropOffIsCurrent);
			}
			else if(agent.currentBehavior is DiscardItem discard)
			{
				ConfigureDropoffTarget(discard);
			}
			else if(agent.currentBehavior is MoveToPosition)
			{
				ConfigureMoveToPosition((MoveToPosition) agent.currentBehavior);
			}
			else if(agent.currentBehavior is PickUpItem)
			{
				ConfigurePickUpItem((PickUpItem) agent.currentBehavior);
			}
			else if(agent.currentBehavior is SupplyItem supply)
			{
				if(supply.calculatedBehavior is PickUpItem sPickup)
				{
					ConfigurePickUpItem(sPickup);
				}
				else if(supply.calculatedBehavior is DropOffItem sDropOff)
				{
					ConfigureDropoffTarget(sDropOff);
				}
			}
			else if(agent.currentBehavior is DropOffItem)
			{
				ConfigureDropoffTarget((DropOffItem) agent.currentBehavior);
			}
		}
	}

	public void OnHoveredIcon(InteractiveMenuElement element)
	{
		// The cast relies on this handler being attached only to DynamicItemIcon instances by
		// AddTaskIcon.
		DynamicItemIcon dIcon = (DynamicItemIcon) element;
		if(null!=dIcon.loadedObject)
		{
			// Resource targets store a NaturalResource, which is mapped back to its item type to
			// find the tooltip label.
			if(dIcon.loadedObject is NaturalResource nr)
			{
				ItemType itemType = Item.ItemFromNaturalResource(nr);
				Menu.Instance.ShowTooltip(TextDisplay.LabelForNaturalResource(itemType));
			}
			else
			{
				Menu.Instance.ShowTooltip(TextDisplay.GetLabel(dIcon.loadedObject));
			}
		}
	}

	public void OnHoveredOutIcon(InteractiveMenuElement element)
	{
		Menu.Instance.HideTooltip();	
	}

	public override void OnClick()
	{
		base.OnClick();
		CustomCursor.Instance.SetSelection(loadedAgent);
		CameraManager.Instance.CenterOn(loadedAgent.gameObject, 0.5f);
		
	}
	public override void OnHover()
	{
		base.OnHover();
		CustomCursor.Instance.SetHighlight(loadedAgent);
	}

	public override void OnHoverOut()
	{
		base.OnHoverOut();
		CustomCursor.Instance.ClearHighlight();
	}

	public void AddArrowSpacer()
	{
		GameObject.Instantiate(Menu.Instance.craftArrowPrefab, taskIconGrid.transform);
	}

	public void AddBlankSpacer()
	{
		GameObject.Instantiate(Menu.Instance.costGridSpacerPrefab, taskIconGrid.transform);
	}

	public void AddTaskIcon(object taskObject, Sprite s, bool isCurrent = false)
	{
		// A null sprite skips the icon entirely, so the object gets no placeholder in the grid.
		if (null != s)
		{
			GameObject g = GameObject.Instantiate(Menu.Instance.dynamicItemIconPrefab, taskIconGrid.transform);
			g.transform.localScale = Vector3.one;

			DynamicItemIcon i = g.GetComponent<DynamicItemIcon>();

			i.iconImage.sprite = s;
			i.text.text = string.Empty;
			i.loadedObject = taskObject;
			i.isHoverPassthrough = true;
			i.onHoverDelegate += OnHoveredIcon;
			i.onHoverOutDelegate += OnHoveredOutIcon;
			i.isClickPassthrough = true;

			i.SetSelectionState(isCurrent);
		}
	}
	private void ConfigureMoveToPosition(MoveToPosition behavior)
	{
		// There is no target to show, only a move icon with a null object, so OnHoveredIcon shows
		// no tooltip for it.
		AddTaskIcon(null, IconManager.Instance.move);
	}

	private void AddTarget(TargetData target, bool isCurrent = false)
	{
		// Unassigned targets add nothing. A Building is checked before an ItemSource, and a
		// structure is used only when neither matches.
		if(TargetData.IsAssigned(target))
		{
			if(target.behaviorTarget is Building building)
			{
				AddTaskIcon(building.type, IconManager.SpriteForBuilding(building.type), isCurrent);
			}
			else if(target.behaviorTarget is ItemSource itemSource)
			{
				// The icon stores the NaturalResource, so OnHoveredIcon can map it back for the
				// tooltip.
				AddTaskIcon(Item.NaturalResourceFromItem(itemSource.item), IconManager.SpriteForNaturalResource(itemSource.item), isCurrent);
			}
			else if(null != target.structure)
			{
				AddTaskIcon(target.structure.type, Data.GetStructureDefDefault(target.structure.type).icon, isCurrent);
			}
		}
	}

	private void ConfigureDropoffTarget(DropOffItem behavior)
	{
		// A drop-off is drawn as items, arrow, target. A pickup is drawn the other way round:
		// target, arrow, items. Neither marks an icon as current.
		for(int i = 0; i < behavior.validItemTypes.Count; i++)
		{
			ItemType type = behavior.validItemTypes[i];
			AddTaskIcon(type, IconManager.SpriteForItem(type));
		}
		AddArrowSpacer();
		AddTarget(behavior.moveItemTarget);
	}


	private void ConfigurePickUpItem(PickUpItem behavior)
	{
		AddTarget(behavior.moveItemTarget);
		AddArrowSpacer();

		for(int i = 0; i < behavior.validItemTypes.Count; i++)
		{
			ItemType type = behavior.validItemTypes[i];
			AddTaskIcon(type, IconManager.SpriteForItem(type));
		}
	}
}
