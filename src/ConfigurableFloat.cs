/*
 * Shows a float property as a localized number with no icon, and edits it through the shared
 * number input panel. Submitted text is parsed and written back with ChangeValue.
 */
using UnityEngine;

public class ConfigurableFloat : ConfigurableProperty {
	private readonly PropertyItem<float> propertyItem;

	private readonly string headerLocalizationKey;

	public ConfigurableFloat(PropertyItem<float> propertyItem, string headerLocalizationKey) {
		this.propertyItem = propertyItem;
		this.headerLocalizationKey = headerLocalizationKey;
	}

	public override void UpdateDisplay() {
		parentGridItem.buttonText.text = TextDisplay.LocalizedNumber(propertyItem.value, false);
		parentGridItem.iconImage.enabled = false;
	}

	public override void OnClick() {
		// The panel receives the current value, the header key and ParseFloatFromText as the
		// callback that applies the entered text.
		Menu.Instance.numberInputPanel.ShowProperty(propertyItem.value, ParseFloatFromText, headerLocalizationKey);
	}

	private void ParseFloatFromText(string text) {
		// The text is converted by GameUtility.ParsedFloat before it is stored.
		propertyItem.ChangeValue(GameUtility.ParsedFloat(text));
	}

	public override IPropertyItem GetPropertyItem() {
		return propertyItem;
	}
}
