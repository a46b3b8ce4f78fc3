/// <summary>
/// Serves as the base for grid-button editors of entity settings. LoadParentItem stores the grid
/// item and subscribes UpdateDisplay to the property's change delegate, and Cleanup removes that
/// subscription. GetPropertyItem must return the same object at both times for the removal to
/// match.
/// </summary>
public class ConfigurableProperty {
	protected GridItem parentGridItem;

	public void LoadParentItem(GridItem gridItem) {
		parentGridItem = gridItem;
		IPropertyItem propertyItem = GetPropertyItem();
		if (propertyItem != null) {
			propertyItem.onChangedDelegate += UpdateDisplay;
		}
	}

	public virtual void UpdateDisplay() {
	}

	public virtual void OnClick() {
		// The default click opens the filter config panel for this property. Subclasses without
		// their own OnClick use it.
		Menu.Instance.filterConfigPanel.ShowFiltersForGridItem(this);
	}

	public virtual void OnHover() {
	}

	public virtual IPropertyItem GetPropertyItem() {
		return null;
	}

	public void Cleanup() {
		IPropertyItem propertyItem = GetPropertyItem();
		if (propertyItem != null) {
			propertyItem.onChangedDelegate -= UpdateDisplay;
		}
	}
}
