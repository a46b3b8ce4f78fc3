/// <summary>
/// Shows a fixed entity alert as a label and icon, and opens a text detail panel describing the
/// alert when clicked. GetPropertyItem is not overridden, so LoadParentItem subscribes to nothing
/// and the display only refreshes when UpdateDisplay is called directly.
/// </summary>
public class ConfigurableAlert : ConfigurableProperty {
	private readonly EntityAlertType entityAlertType;

	public ConfigurableAlert(EntityAlertType alertType) {
		entityAlertType = alertType;
	}

	public override void UpdateDisplay() {
		parentGridItem.buttonText.text = TextDisplay.LabelForEntityAlert(entityAlertType);
		parentGridItem.iconImage.sprite = IconManager.SpriteForAlert(entityAlertType);
	}

	public override void OnClick() {
		// The shared text detail panel gets the alert's title, icon and description before it is
		// shown.
		TextDetailPanel textDetailPanel = Menu.Instance.textDetailPanel;
		textDetailPanel.header.headerText.text = TextDisplay.LabelForEntityAlert(entityAlertType);
		textDetailPanel.header.headerIcon.sprite = IconManager.SpriteForAlert(entityAlertType);
		textDetailPanel.text.text = TextDisplay.DescriptionForAlert(entityAlertType);
		textDetailPanel.Show();
	}
}
