/*
 * Provides a generic grid button for an enum-like PropertyItem. It takes its label and icon from
 * the current value, and clicking opens the filter config panel for the property and its parent
 * entity.
 */
using UnityEngine;

public class ConfigurableEnum<T> : ConfigurableProperty {
	private readonly PropertyItem<T> propertyItem;

	/// <summary>
	/// This is set by the creator after construction. It is passed to the filter panel and, for
	/// town specialties, to the tooltip.
	/// </summary>
	public WorldEntity parentEntity;

	public ConfigurableEnum(PropertyItem<T> propertyItem) {
		this.propertyItem = propertyItem;
	}

	public override void OnClick() {
		Menu.Instance.filterConfigPanel.ShowFiltersPropertyItem(propertyItem, parentEntity);
	}

	public override void UpdateDisplay() {
		parentGridItem.buttonText.text = TextDisplay.GetLabel(propertyItem.value);
		Sprite sprite = IconManager.GetSprite(propertyItem.value);
		parentGridItem.iconImage.sprite = sprite;
		// The icon is hidden when the value has no sprite, so no empty image is drawn.
		parentGridItem.iconImage.enabled = null != sprite;
	}

	public override void OnHover() {
		base.OnHover();
		// The extra tooltip appears only when T is TownSpecialty. Other enum types only get the
		// base hover, which does nothing.
		if (propertyItem is PropertyItem<TownSpecialty> propertyItem2) {
			Menu.Instance.itemTooltipPanel.ShowEntity(EntityId.FromTownSpecialty(propertyItem2.value), parentEntity, false);
		}
	}

	public override IPropertyItem GetPropertyItem() {
		return propertyItem;
	}
}
