/*
 * One cell of an inventory grid, showing either an item slot or an item source's growth. For a
 * slot it shows the icon, a "count / capacity" label and a fill bar; for a source it shows a
 * growth percent. LoadItemSlot or LoadGrowthProgress chooses the mode and draws at once. After
 * that, Update polls through TryRefresh every frame and rewrites the display only when a live
 * value differs from the cached displayed one. Hover shows an item tooltip, and a click opens the
 * slot filter or slot detail panels.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InventoryGridItem : GridItem
{
	public Text label;
    public Image icon;
	public Image fill;
	public Slider slider;
	public Image highlight;
	[NonSerialized]
	public ItemType loadedItem;
	/// <summary>
	/// These displayed values cache what is on screen, so each frame's poll can skip unchanged text
	/// and fill writes.
	/// </summary>
	int displayedCount;
	int displayedCapacity;
	bool displayedActiveState;
	bool displayedGrowthState;
    [NonSerialized]
    ItemSlot itemSlot;
	public int debugSlotMax;
	
    WorldEntity displayedBehaviorTarget;
	public AgentTrigger displayedTrigger;
	ItemSource displayedItemSource;
	bool showGrowthPercent;
	/// <summary>
	/// Set after an item change or when not showing a slot, so the next slot poll redraws the count
	/// even if the numbers look unchanged.
	/// </summary>
	bool isCountStale;

    protected void Update()
    {
        TryRefresh();
    }

	void TryRefresh()
	{
		if (null != itemSlot)
        {
	         // We choose to do this here instead of an event so that our refresh workflow can continue 'normally' (checks counts after item update).
			if (itemSlot.DerivedDisplayType() != loadedItem || itemSlot.active != displayedActiveState)
			{
				DisplayItemSlot(itemSlot);
			}
			// Stored after the comparison so that a flip of the active flag triggers exactly one
			// redisplay.
			displayedActiveState = itemSlot.active;

			// For example, a cell showing 3/10 whose slot now holds 4/10 redraws "4 / 10" and
			// fills from FillPercent. A capacity of 0 always gives an empty bar.
			if (isCountStale || displayedCount != itemSlot.itemCount || displayedCapacity != itemSlot.itemCapacity)
			{
				LoadCountAndCapacity(itemSlot.itemCount, itemSlot.itemCapacity);
				if (itemSlot.itemCapacity == 0)
				{
                    SetBarFill(0);
				}
				else
				{
					SetBarFill(itemSlot.FillPercent());
				}
				isCountStale = false;
			}
		} 
        else if (null != displayedItemSource)
        {
			if (displayedItemSource.item != this.loadedItem)
			{
				LoadItem(displayedItemSource.item);
			}

			// Growth is shown when the item was flagged for percent display or the source is
			// growing; otherwise the label reads "None".
			bool hasItems = showGrowthPercent || displayedItemSource.growSpeed > 0;
			bool didGrowthStateChange = hasItems != displayedGrowthState;
			if (hasItems)
			{
				displayedGrowthState = true;

				// For example, growProgress 0.376 gives displayedCount 37 and a label from
				// Percent(0.37), while the bar uses the unrounded 0.376. The label is only rebuilt
				// when the whole percent changes or the growth state flips.
				int next = Mathf.FloorToInt(displayedItemSource.growProgress * 100f);
				if (next != displayedCount || didGrowthStateChange)
				{
					displayedCount = next;
					label.text = TextDisplay.Percent(displayedCount / 100f);
					SetBarFill(displayedItemSource.growProgress);
				}
			} else 
            {	
				displayedGrowthState = false;
				label.text = TextDisplay.Text("None");
				SetBarFill(0);
			}

            // Marks the count stale so a later switch to slot mode forces a fresh count label.
            isCountStale = true;
		} 
        else 
        {
			label.text = string.Empty;
			SetBarFill(0);
			isCountStale = true;
		}
	}

	void LoadCountAndCapacity(int count, int capacity)
	{
		displayedCount = count;
		displayedCapacity = capacity;
		// Fills a shared reusable builder and hands it to TextDisplay instead of building a new
		// string each time.
		StringBuilder stringBuilder = TextDisplay.ReusableStringBuilder();
        stringBuilder.AppendFormat("{0} / {1}", TextDisplay.LocalizedNumber(displayedCount, true), TextDisplay.LocalizedNumber(displayedCapacity, true));
        TextDisplay.SetLabelText(label, stringBuilder);
    }
	
	void SetBarFill(float amount)
	{
        // A slider, when present, takes the fill value; otherwise the fill image is used.
        if( null != slider )
        {
            slider.value = amount;
        } else {
            fill.fillAmount = amount;
        }
	}

	public override void OnHover()
	{
		base.OnHover();
		// Tooltip priority is the filled item, then the designated item; without a slot, the
		// loaded item is used.
		if (null != itemSlot)
		{
			if (itemSlot.filledItemType != ItemType.None)
			{
				Menu.Instance.itemTooltipPanel.ShowItem(itemSlot.filledItemType);
			}
			else if (itemSlot.designatedItemType != ItemType.None)
            {
				Menu.Instance.itemTooltipPanel.ShowItem(itemSlot.designatedItemType);
            }
		}
		else if (loadedItem != ItemType.None)
		{	Menu.Instance.itemTooltipPanel.ShowItem(loadedItem);
		}
	}

    public override void OnClick()
    {
        // The base click delegate runs first. A visible filter panel then takes the slot for
        // filtering. Otherwise buildings and multi-slot conveyors open all their slots, and other
        // targets open just this slot.
        base.OnClick();
        if ( null != itemSlot )
		{
            if ( Menu.Instance.itemFilterPanel.IsVisible() )
            {
                Menu.Instance.itemSlotDetailPanel.OnSlotFilterPressed(itemSlot);
            }
            else if ( displayedBehaviorTarget is Building building ) 
            {
                if ( building.slotInventory.itemSlotList.itemSlots.Count <= 8 ) // There are usually only 1-3 of any slot type on a building, but not known how many worked places they could add.
                {
                    Menu.Instance.itemSlotDetailPanel.ShowSlots( building.slotInventory.itemSlotList.itemSlots );
                } else 
                {
                    Menu.Instance.itemSlotDetailPanel.ShowSlot( itemSlot );
                }
            } else if ( displayedBehaviorTarget is ItemConveyor conveyor ) 
            {
                // A conveyor opens all its slots only when its inventory is a SlotInventory with
                // more than one slot.
                if ( conveyor.inventory is SlotInventory slotInventory && slotInventory.itemSlotList.itemSlots.Count > 1 )
                {
                    Menu.Instance.itemSlotDetailPanel.ShowSlots( slotInventory.itemSlotList.itemSlots );
                } else
                {
                    Menu.Instance.itemSlotDetailPanel.ShowSlot( itemSlot );
                }
            }
            else {
                Menu.Instance.itemSlotDetailPanel.ShowSlot( itemSlot );
            }
		}
    }

	void DisplayItemSlot(ItemSlot s)
	{
        // An inactive slot shows the off icon and keeps loadedItem unchanged.
        if ( !s.active )
        {
            icon.enabled = true;
            icon.sprite = IconManager.Instance.activeStateOff;
            return;
        }
		
		if ( s.filledItemType == ItemType.None && s.designatedItemType != ItemType.None && s.slotPackageSetting != FilterPackageSetting.None )
		{
			// For packaging slots, we don't need to show the package, since the package type will be the same as the input for that slot.
			loadedItem = s.designatedItemType;
			icon.enabled = true;
			iconImage.sprite = IconManager.CachedSpriteForItem( s.designatedItemType, ItemFilter.GetFlags(s.slotPackageSetting,FilterLogicSetting.None) );
		}
		else if ( s.designatedItemType != ItemType.None )
        {
			// The designated item is preferred, so a slot reserved for an item shows that item
			// even when it holds something else or nothing.
			LoadItem( s.designatedItemType );
		} 
        else 
        {
			LoadItem(s.filledItemType);
		}
    }

	void LoadItem(ItemType type)
	{
        loadedItem = type;
		icon.sprite = IconManager.SpriteForItem(type);
		// The icon is hidden only for ItemType.None.
		icon.enabled = type != ItemType.None;
		isCountStale = true;
		// True only in growth mode and for items outside the mine output filter, so those items
		// show a percent even when growSpeed is 0.
		showGrowthPercent = displayedItemSource != null && !Item.MatchesFilterCache(displayedItemSource.item, ItemType.FilterMineOutput);
    }

	public void LoadGrowthProgress(ItemSource itemSource)
    {
        // Clearing the target and making the cell unclickable means a click never opens slot
        // panels in growth mode.
        displayedBehaviorTarget = null;
		displayedItemSource = itemSource;
		fill.color = ColorManager.standardFillColor;
		isClickable = false;
        LoadItem(itemSource.item);
        // Refreshes immediately so the first frame already shows the current progress.
        TryRefresh();
    }

	public void LoadItemSlot(WorldEntity parentBehaviorTarget, ItemSlot slot)
	{
        showGrowthPercent = false;
		itemSlot = slot;
		displayedBehaviorTarget = parentBehaviorTarget;
		debugSlotMax = slot.rawCapacity;
		// Only slot types whose filters can be inspected accept clicks.
		isClickable = ItemSlot.IsSlotFilterInspectable(itemSlot.baseSlotType);

		// Water fill colour is used for a building's water slot while it absorbs water at a
		// positive rate, and for any slot on a farm tile next to water.
		if( parentBehaviorTarget is Building building 
			&& itemSlot.designatedItemType == ItemType.Water 
			&& building.progressValueAbsorbWater.rate > 0f )
		{
			fill.color = ColorManager.waterColor;
		} else if( parentBehaviorTarget is FarmTile farmTile && farmTile.isWaterAdjacent )
        {
			fill.color = ColorManager.waterColor;
		} else {
			fill.color = ColorManager.standardFillColor;
		}

		// Draws the icon and then the count right away rather than waiting for the next Update.
		DisplayItemSlot(itemSlot);
		TryRefresh();
    }
}
