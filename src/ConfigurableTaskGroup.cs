/// <summary>
/// Shows how many command behaviors an agent has and opens the worker tasks panel for it when
/// clicked.
/// </summary>
public class ConfigurableTaskGroup : ConfigurableProperty {
	private ItemAgent displayedAgent;

	public ConfigurableTaskGroup(ItemAgent agent) {
		displayedAgent = agent;
	}

	public override void UpdateDisplay() {
		// A count of zero shows the localized "None". With no property item there is no change
		// subscription, so the count refreshes only when UpdateDisplay is called.
		int count = displayedAgent.commandBehaviors.Count;
		if (count == 0) {
			TextDisplay.SetLabelText(parentGridItem.buttonText, "None".Localized());
		} else {
			TextDisplay.SetLabelText(parentGridItem.buttonText, TextDisplay.LocalizedNumber(count, true));
		}

		parentGridItem.iconImage.enabled = false;
	}

	public override void OnClick() {
		Menu.Instance.workerTasksPanel.ShowForAgent(displayedAgent);
	}
}
