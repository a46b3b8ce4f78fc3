/// <summary>
/// Shows how many logic links a structure has and opens the logic connections panel for it when
/// clicked.
/// </summary>
public class ConfigurableLogicLinkGroup : ConfigurableProperty {
	public LogicStructure loadedLogicStructure;

	public ConfigurableLogicLinkGroup(LogicStructure logicStructure) {
		loadedLogicStructure = logicStructure;
	}

	public override void UpdateDisplay() {
		// Outgoing and parent links are summed, so 2 linked structures and 1 parent give "3". A
		// total of zero shows the localized "None".
		int num = loadedLogicStructure.linkedStructures.Count + loadedLogicStructure.parentLinks.Count;
		if (num == 0) {
			TextDisplay.SetLabelText(parentGridItem.buttonText, "None".Localized());
		} else {
			TextDisplay.SetLabelText(parentGridItem.buttonText, TextDisplay.LocalizedNumber(num, true));
		}

		parentGridItem.iconImage.enabled = false;
	}

	public override void OnClick() {
		Menu.Instance.logicConnectionsPanel.ShowForLogicStructure(loadedLogicStructure);
	}
}
