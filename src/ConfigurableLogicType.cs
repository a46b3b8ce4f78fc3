/*
 * Shows a logic gate type's label and icon. It has no click override, so clicking uses the base
 * filter config panel.
 */
using UnityEngine;

public class ConfigurableLogicType : ConfigurableProperty {
	private readonly PropertyItem<LogicGateType> propertyItem;

	public ConfigurableLogicType(PropertyItem<LogicGateType> linkedProperty) {
		propertyItem = linkedProperty;
	}

	public override void UpdateDisplay() {
		parentGridItem.buttonText.text = TextDisplay.GetLabel(propertyItem.value);
		// The sprite is assigned without a null check and the icon's enabled state is left
		// unchanged.
		parentGridItem.iconImage.sprite = IconManager.SpriteForLogic(propertyItem.value);
	}

	public override IPropertyItem GetPropertyItem() {
		return propertyItem;
	}
}
