/*
 * Shows the current cursor action. UpdateForAction hides the bar when there is no action or the
 * action opts out. Otherwise it fills the label, icon and cost grid, and records the entity and
 * fixed item filter for structure or worker actions. The filter button appears only when such a
 * filter exists, and pressing it opens the item help panel for that entity and filter.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActionStatusBar : ListItem
{
	private EntityId loadedEntity;

	public bool isStale;

	public InteractiveMenuElement filterButton;

	public UnityEngine.UI.Image filterImage;

	private ItemType entityFilter;

	protected override void Awake()
	{
		base.Awake();
		filterButton.onSelectedDelegate = OnPressedFilterButton;
	}

	public void UpdateForAction(CursorAction action)
	{
		// isStale is cleared even when the bar ends up hidden.
		isStale = false;
		if (action == null || !action.ShowsActionStatusBar())
		{
			base.gameObject.SetActive(value: false);
			return;
		}
		base.gameObject.SetActive(value: true);
		// A value type of zero leaves the previous label and icon in place.
		if (action.Value().type != 0)
		{
			buttonText.text = TextDisplay.LabelForEntity(action.Value());
			iconImage.sprite = action.IconSprite();
		}
		costGrid.Clear();
		costGrid.LoadPlayerCost(action.totalBuildCost);
		costGrid.UpdatePlayerAffordability();
		// Cost icons are made non-raycast targets so they receive no pointer events.
		foreach (CostIcon dynamicIcon in costGrid.dynamicIcons)
		{
			dynamicIcon.itemIcon.raycastTarget = false;
		}
		// Example: previewing 3 structures appends " (x3)" to the label; a single preview appends
		// nothing.
		if (action is CursorActionCreateStructure cursorActionCreateStructure && cursorActionCreateStructure.structurePreviewCount > 1)
		{
			Text text = buttonText;
			text.text = text.text + " (x" + cursorActionCreateStructure.structurePreviewCount + ")";
		}
		if (action is CursorActionCreateStructure cursorActionCreateStructure2)
		{
			loadedEntity = EntityId.FromStructure(cursorActionCreateStructure2.structureType);
			entityFilter = Crafting.GetCachedStructureDef(cursorActionCreateStructure2.structureType).fixedItemFilter;
		}
		else if (action is CursorActionPlaceWorker cursorActionPlaceWorker)
		{
			loadedEntity = EntityId.FromItemConveyor(cursorActionPlaceWorker.itemType);
			entityFilter = Crafting.GetCachedAgentDef(cursorActionPlaceWorker.itemType).fixedInventoryFilter;
		}
		else
		{
			loadedEntity = EntityId.None;
			entityFilter = ItemType.None;
		}
		if (entityFilter == ItemType.None)
		{
			filterButton.gameObject.SetActive(value: false);
		}
		else
		{
			filterButton.defaultHoverText = TextDisplay.FormattedKeyValue("CanTransport", TextDisplay.LabelForItem(entityFilter));
			filterButton.gameObject.SetActive(value: true);
			filterImage.sprite = IconManager.SpriteForItem(entityFilter);
			// Marked for rebuild after the filter button becomes visible, so the bar's layout
			// includes it.
			LayoutRebuilder.MarkLayoutForRebuild(base.transform as RectTransform);
		}
	}

	private void OnPressedFilterButton(InteractiveMenuElement sender)
	{
		Menu.Instance.itemHelpPanel.ShowForType(loadedEntity, entityFilter);
	}
}
