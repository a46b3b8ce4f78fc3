/// <summary>
/// Shows a bool property with an on/off icon. Clicking flips the value directly instead of opening
/// a panel.
/// </summary>
public class ConfigurableToggle : ConfigurableProperty {
	private readonly PropertyItem<bool> propertyItem;

	private string localizationKey;

	public ConfigurableToggle(PropertyItem<bool> propertyItem, string localizationKey = null) {
		this.propertyItem = propertyItem;
		this.localizationKey = localizationKey;
	}

	public override void UpdateDisplay() {
		// Without a localization key the label shows the active state. With a key the label is
		// fixed, and only the icon reflects the value.
		if (localizationKey == null) {
			parentGridItem.buttonText.text = TextDisplay.LabelForBoolActiveState(propertyItem.value);
		} else {
			parentGridItem.buttonText.text = TextDisplay.Text(localizationKey);
		}

		parentGridItem.iconImage.sprite = IconManager.SpriteForToggleState(propertyItem.value);
	}

	public override void OnClick() {
		// Writes the inverted value through ChangeValue.
		propertyItem.ChangeValue(!propertyItem.value);
	}

	public override IPropertyItem GetPropertyItem() {
		return propertyItem;
	}
}
