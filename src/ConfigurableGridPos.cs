/*
 * Shows a GridPos property as its ToString text with no icon. Clicking switches the cursor into
 * sensor-offset selection mode instead of opening a panel.
 */
using UnityEngine;

public class ConfigurableGridPos : ConfigurableProperty {
	private readonly PropertyItem<GridPos> propertyItem;

	public ConfigurableGridPos(PropertyItem<GridPos> propertyItem) {
		this.propertyItem = propertyItem;
	}

	public override void UpdateDisplay() {
		parentGridItem.buttonText.text = propertyItem.value.ToString();
		parentGridItem.iconImage.enabled = false;
	}

	public override void OnClick() {
		// Both the specified and the displayed preview types are set, and the highlight is marked
		// stale so the cursor redraws with the new mode.
		CustomCursor.Instance.selectionTool.specifiedPreviewType = PreviewType.SelectSensorOffset;
		CustomCursor.Instance.displayedPreviewType = PreviewType.SelectSensorOffset;
		CustomCursor.Instance.SetHighlightStale();
	}

	public override IPropertyItem GetPropertyItem() {
		return propertyItem;
	}
}
