/// <summary>
/// Rebuilds a status group's item filter entries from a filter list each time that list changes. It
/// subscribes in the constructor, and Cleanup must be called to remove the subscription.
/// isConfigurable is passed through to every entry it adds.
/// </summary>
public class ConfigurableItemFilterGroup {
	private readonly StatusGroup statusGroup;

	private readonly WorldEntity target;

	private readonly EntityFilterList filterList;

	public bool isConfigurable;

	public ConfigurableItemFilterGroup(StatusGroup statusGroup, WorldEntity target, EntityFilterList filterList) {
		this.statusGroup = statusGroup;
		this.target = target;
		this.filterList = filterList;
		filterList.onChangedDelegate += UpdateDisplay;
	}

	public void UpdateDisplay() {
		// Labels are shown only when there are two or more filters.
		bool showLabel = filterList.filters.Count >= 2;
		// Existing entries are cleared first so a rebuild never duplicates them.
		statusGroup.ResetGroup();
		// An empty list still shows one None slot, which is created without a filtered icon.
		if (filterList.filters.Count == 0) {
			MenuUtility.AddItemFilter(target, statusGroup, filterList, ItemType.None, showLabel, isConfigurable);
			return;
		}
		foreach (ItemFilter filter in filterList.filters) {
			GridItem gridItem = MenuUtility.AddItemFilter(target, statusGroup, filterList, filter.itemType, showLabel, isConfigurable);
			gridItem.LoadFilteredIcon(filter);
		}
	}

	public void Cleanup() {
		if (filterList != null) {
			filterList.onChangedDelegate -= UpdateDisplay;
		}
	}
}
