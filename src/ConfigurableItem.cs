/*
 * Shows an entity's item filter list on a grid button. Clicking opens either the economy panel or
 * the item filter panel, and hovering shows an item tooltip when exactly one filter is set. No
 * property item is returned, so display refreshes are not subscribed here.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfigurableItem : ConfigurableProperty {
	private readonly EntityFilterList filterList;

	private readonly WorldEntity parentEntity;

	private readonly bool isFixed;

	public ConfigurableItem(WorldEntity entity, EntityFilterList propertyItem) {
		parentEntity = entity;
		filterList = propertyItem;
		// The agent filter of an AgentTrigger is never fixed, and returning early skips the
		// entity's fixed-filter lookup.
		if (entity is AgentTrigger agentTrigger && propertyItem == agentTrigger.agentFilter) {
			isFixed = false;
			return;
		}
		ItemType itemType = parentEntity.FixedInventoryFilter();
		// The item is fixed only when the entity reports a fixed item that is neither None nor a
		// filter category.
		isFixed = itemType != ItemType.None && !Item.IsFilter(itemType);
	}

	public override void UpdateDisplay() {
		ItemType itemType = DisplayItem();
		parentGridItem.DisplayItem(itemType);
		// Fixed items are drawn disabled after the item is shown.
		if (isFixed) {
			parentGridItem.SetDisabledState(true);
			parentGridItem.ApplyStateAnimation();
		}
	}

	private ItemType DisplayItem() {
		return filterList.DisplayItem();
	}

	public override void OnClick() {
		// This checks the filter list's own isFixed flag on buildings, not this object's isFixed
		// field.
		if (parentEntity is Building && filterList.isFixed) {
			Menu.Instance.economyPanel.Show();
		} else {
			Menu.Instance.itemFilterPanel.ShowFromWorldEntity(parentEntity, filterList);
		}
	}

	public override void OnHover() {
		// With zero or several filters there is no single item to describe, so no tooltip appears.
		if (filterList.filters.Count == 1) {
			Menu.Instance.itemTooltipPanel.ShowItem(filterList.filters[0].itemType);
		}
	}
}
