/*
 * Shows a math operator's label and icon, and hides the icon when the operator has no sprite.
 */
using UnityEngine;

public class ConfigurableMathFunction : ConfigurableProperty {
	private readonly PropertyItem<MathOperator> propertyItem;

	public ConfigurableMathFunction(PropertyItem<MathOperator> propertyItem) {
		this.propertyItem = propertyItem;
	}

	public override void UpdateDisplay() {
		MathOperator value = propertyItem.value;
		parentGridItem.buttonText.text = TextDisplay.LabelForMathOperator(value);
		Sprite sprite = IconManager.GetSprite(value);
		// When the sprite is missing the icon is disabled and the method returns before assigning
		// it. A found sprite re-enables the icon, because an earlier value may have hidden it.
		if (null == sprite) {
			parentGridItem.iconImage.enabled = false;
			return;
		}
		parentGridItem.iconImage.enabled = true;
		parentGridItem.iconImage.sprite = sprite;
	}

	public override IPropertyItem GetPropertyItem() {
		return propertyItem;
	}
}
