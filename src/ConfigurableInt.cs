/*
 * Shows an int property as a localized number and edits it through the shared number input panel,
 * parsing the entered text as an int.
 */
using UnityEngine;

public class ConfigurableInt : ConfigurableProperty {
	private readonly PropertyItem<int> propertyItem;

	private readonly string headerLocalizationKey;

	public ConfigurableInt(PropertyItem<int> propertyItem, string headerLocalizationKey) {
		this.propertyItem = propertyItem;
		this.headerLocalizationKey = headerLocalizationKey;
	}

	public override void UpdateDisplay() {
		// Unlike the float version, this never touches iconImage, so the grid item's icon state is
		// left as it was.
		parentGridItem.buttonText.text = TextDisplay.LocalizedNumber(propertyItem.value, true);
	}

	public override void OnClick() {
		Menu.Instance.numberInputPanel.ShowProperty(propertyItem.value, ParseIntFromText, headerLocalizationKey);
	}

	private void ParseIntFromText(string text) {
		// The text is converted by GameUtility.ParsedInt before ChangeValue stores it.
		propertyItem.ChangeValue(GameUtility.ParsedInt(text));
	}

	public override IPropertyItem GetPropertyItem() {
		return propertyItem;
	}
}
