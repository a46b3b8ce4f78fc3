/*
 * Shows a string property on a grid button and edits it through the shared text input panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfigurableString : ConfigurableProperty {
	private readonly PropertyItem<string> propertyItem;

	private readonly string headerLocalizationKey;

	private readonly bool showFullText;

	public ConfigurableString(PropertyItem<string> propertyItem, string headerLocalizationKey, bool showLabel = false) {
		this.propertyItem = propertyItem;
		this.headerLocalizationKey = headerLocalizationKey;
		// The constructor argument showLabel is stored as showFullText.
		this.showFullText = showLabel;
	}

	public override void UpdateDisplay() {
		// In full-text mode only the text is set. Otherwise the text is also left-aligned, and
		// that alignment is never reset if the mode differs on a reused item.
		if (showFullText) {
			parentGridItem.buttonText.text = propertyItem.value;
		} else {
			string text = propertyItem.value;
			parentGridItem.buttonText.text = text;
			parentGridItem.buttonText.alignment = TextAnchor.MiddleLeft;
		}

		// iconImage is null-checked here, unlike in the other properties.
		if (null != parentGridItem.iconImage) {
			parentGridItem.iconImage.enabled = false;
		}
	}

	public override void OnClick() {
		// ChangeValue is passed as the callback directly, so the entered text is stored unparsed.
		Menu.Instance.textInputPanel.ShowProperty(propertyItem.value, propertyItem.ChangeValue, headerLocalizationKey);
	}

	public override IPropertyItem GetPropertyItem() {
		return propertyItem;
	}
}
