/*
 * Shows an agent trigger type's label and icon. It has no click override, so clicking uses the
 * base filter config panel.
 */
using UnityEngine;

public class ConfigurableTriggerType : ConfigurableProperty {
	private readonly PropertyItem<AgentTriggerType> propertyItem;

	public ConfigurableTriggerType(PropertyItem<AgentTriggerType> propertyItem) {
		this.propertyItem = propertyItem;
	}

	public override void UpdateDisplay() {
		parentGridItem.buttonText.text = TextDisplay.GetLabel(propertyItem.value);
		// The icon is re-enabled on every refresh before its sprite is set.
		parentGridItem.iconImage.enabled = true;
		parentGridItem.iconImage.sprite = IconManager.SpriteForTriggerType(propertyItem.value);
	}

	public override IPropertyItem GetPropertyItem() {
		return propertyItem;
	}
}
