/*
 * Shows one agent behaviour as a row with its icon and label. Pickup, drop-off and deliver-all
 * behaviours also get a cost grid of item icons joined by an arrow to their target.
 * ConfigureBehavior fills the row and must run before the options or hold controls are used. The
 * options button passes the row to whoever set optionsDelegate. For pickup and drop-off, the hold
 * toggle flips the behaviour's holdUntilComplete and redraws its checkbox with a hold-until-full
 * or hold-until-empty label.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using TMPro;

public class WorkerTaskListItem : InteractiveMenuElement
{
	public Image taskImage;
	public TextMeshProUGUI taskLabel;
	public TextMeshProUGUI headerText;
	public InteractiveMenuElement optionsButton;
	public CostGrid costGrid;
	public Behavior displayedBehavior;

	public LayoutGroup layoutGroup;

	public delegate void WorkerTaskListItemDelegate(WorkerTaskListItem sender);
	public WorkerTaskListItemDelegate optionsDelegate;

	public GenericListItem holdBehaviorToggle;


	public void ConfigureBehavior(Behavior b)
	{
		displayedBehavior = b;
		// The handler is assigned rather than added, so configuring the row again does not stack
		// callbacks.
		optionsButton.onSelectedDelegate = OnOptionsPressed;
		taskImage.sprite = IconManager.SpriteForBehavior(b.type);
		taskLabel.text = TextDisplay.LabelForBehaviorType(b.type);

		// A pickup reads target, arrow, items. Drop-off and deliver-all read items, arrow, target.
		// Any other behaviour gets no grid icons.
		if(b is PickUpItem)
		{
			PickUpItem p = (PickUpItem) b;

			AddTarget(p.CurrentTarget());
			costGrid.AddArrow();
			SetItemIconForList(p.validItemTypes);
		}
		else if(b is DropOffItem)
		{
			DropOffItem d = (DropOffItem) b;
			SetItemIconForList(d.validItemTypes);
			costGrid.AddArrow();
			AddTarget(d.CurrentTarget());
		}
		else if(b is DeliverAll)
		{
			DeliverAll da = (DeliverAll) b;
			SetItemIconForList(da.validItemTypes);
			costGrid.AddArrow();
			AddTarget(da.CurrentTarget());
		}
		// This runs last because the toggle reads displayedBehavior, which is set above.
		UpdateHoldToggle();
	}

	private void UpdateHoldToggle()
	{
		if(null == displayedBehavior)
		{
			// bad state
		}
		else if(displayedBehavior.type == BehaviorType.PickUpItem || displayedBehavior.type == BehaviorType.DropOffItem)
		{
			// Only PickUpItem and DropOffItem types get the toggle. DeliverAll and every other
			// type hide it.
			holdBehaviorToggle.gameObject.SetActive(true);
			holdBehaviorToggle.onSelectedDelegate = OnToggleHoldPressed;
			// The checkbox sprite mirrors holdUntilComplete, so it is set on every refresh,
			// including after each press.
			if(displayedBehavior.holdUntilComplete)
			{
				holdBehaviorToggle.image.sprite = IconManager.Instance.checkboxOn;
			}
			else
			{
				holdBehaviorToggle.image.sprite = IconManager.Instance.checkboxOff;
			}

			if(displayedBehavior.type == BehaviorType.PickUpItem)
			{
				holdBehaviorToggle.label.text =  TextDisplay.LabelForBehaviorModifier(BehaviorModifier.HoldUntilFull);
			}
			else if(displayedBehavior.type == BehaviorType.DropOffItem)
			{
				holdBehaviorToggle.label.text =  TextDisplay.LabelForBehaviorModifier(BehaviorModifier.HoldUntilEmpty);
			}
		}
		else
		{
			holdBehaviorToggle.gameObject.SetActive(false);	
		}
	}


	private void AddIcon(Sprite s, object objectToLoad)
	{
		GameObject g = GameObject.Instantiate(Menu.Instance.dynamicItemIconPrefab, costGrid.transform);
		g.transform.localScale = Vector3.one;

		DynamicItemIcon i = g.GetComponent<DynamicItemIcon>();

		i.iconImage.sprite = s;
		i.loadedObject = objectToLoad;
		i.text.enabled = false;
		i.isHoverPassthrough = true;
		i.onHoverDelegate += OnHoveredIcon;
		i.onHoverOutDelegate += OnHoveredOutIcon;
		i.isClickPassthrough = true;
	}

	private void AddTarget(TargetData target)
	{
		// A structure is checked before behaviorTarget. A target matching none of the three cases
		// adds no icon.
		if(null != target.structure)
		{
			AddIcon(IconManager.SpriteForStructure(target.structure.type), target.structure.type);
		}
		else if (target.behaviorTarget is Building)
		{
			Building building = (Building) target.behaviorTarget;
			AddIcon(IconManager.SpriteForBuilding(building.type), building.type);
		}
		else if (target.behaviorTarget is ItemSource)
		{
			ItemSource itemSource = (ItemSource) target.behaviorTarget;

			AddIcon(IconManager.SpriteForNaturalResource(itemSource.item), Item.NaturalResourceFromItem(itemSource.item));
		}
	}

	private void SetItemIconForList(List<ItemType> list)
	{
		if(null == list || list.Count == 0)
		{
			// A null or empty list shows a single inventory icon loaded with ItemType.None.
			// OnHoveredIcon shows the "everything" text for that icon.
			AddIcon(IconManager.Instance.inventory, ItemType.None);
		}
		else
		{
			foreach(ItemType type in list)
			{
				AddIcon(IconManager.SpriteForItem(type), type);
			}
		}
	}

	public void OnHoveredIcon(InteractiveMenuElement element)
	{
		DynamicItemIcon dIcon = (DynamicItemIcon) element;
		if(null!=dIcon.loadedObject)
		{
			if(dIcon.loadedObject is NaturalResource nr)
			{
				ItemType itemType = Item.ItemFromNaturalResource(nr);
				Menu.Instance.ShowTooltip(TextDisplay.LabelForNaturalResource(itemType));
			}
			else if(dIcon.loadedObject is ItemType it)
			{
				// ItemType.None stands for the unfiltered list built by SetItemIconForList, so it
				// gets the "everything" text instead of an item label.
				if(it == ItemType.None)
				{
					Menu.Instance.ShowTooltip(TextDisplay.Text("BuildCategoryTypeEverything"));
				}
				else
				{
					Menu.Instance.ShowTooltip(TextDisplay.GetLabel(dIcon.loadedObject));
				}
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

	public void OnOptionsPressed(InteractiveMenuElement sender)
	{
		// If no delegate has been set, pressing does nothing.
		optionsDelegate?.Invoke(this);
	}

	public void OnToggleHoldPressed(InteractiveMenuElement sender)
	{
		if(null != displayedBehavior)
		{
			// The flag is flipped first and the toggle redrawn afterwards, so the checkbox always
			// shows the new value.
			displayedBehavior.holdUntilComplete = !displayedBehavior.holdUntilComplete;
			UpdateHoldToggle();
			
		}
	}
}
