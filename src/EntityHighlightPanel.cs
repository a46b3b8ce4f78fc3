/*
 * Builds and positions a floating panel above one world entity from up to three children of
 * parentLayoutGroup: a header label, a row holding one numbered icon, and a row of item icons,
 * each created the first time it is needed and reused afterwards. ShowObject is the entry point.
 * It records the entity, hides and empties every child, then fills them from the active data
 * overlays (TryShowData) or from default labels (ShowDefaultLabels). It then restores child order
 * if a row was just created, and shows or hides the panel depending on whether any helper set
 * hasVisibleElements.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EntityHighlightPanel : WorldspaceAlert
{
	public WorldEntity displayedObject;

	public RectTransform panelTransform;

	public RectTransform layoutGroupTransform;

	public VerticalLayoutGroup parentLayoutGroup;

	public float panelOffset;

	public GameObject headerLabelPrefab;

	public GameObject iconRowPrefab;

	public GameObject numberedIconPrefab;

	/// <summary>
	/// Created once, in ShowObject, before any fill helper runs, so ShowHeader can assume it
	/// exists.
	/// </summary>
	private ItemLabelButton header;

	/// <summary>
	/// Created by the first icon added; ResetDisplay destroys its icons on every rebuild.
	/// </summary>
	private LayoutGroup itemIconRow;

	/// <summary>
	/// Holds only numberedIconItem, which is reused, so this row shows one number at a time.
	/// </summary>
	private LayoutGroup numberedIconRow;

	private ItemLabelButton numberedIconItem;

	[NonSerialized]
	public bool isBeingShown;

	private bool hasVisibleElements;

	private bool isDataView;

	[NonSerialized]
	public bool isLayoutStale;

	[NonSerialized]
	public bool isStale;

	protected override void Awake()
	{
		base.Awake();
		// Starts with no target and no follow state, so IsShowingTarget returns false until
		// ShowObject runs.
		Clear();
	}

	public void Hide()
	{
		base.gameObject.SetActive(value: false);
		isBeingShown = false;
		Clear();
	}

	public void Refresh()
	{
		if (!(displayedObject == null))
		{
			// Must be set before calling ShowObject, which otherwise returns early while the panel
			// is active.
			isStale = true;
			ShowObject(displayedObject, isDataView);
		}
	}

	/// <summary>
	/// True only when the overlay is switched on and the entity is a Building whose type is neither
	/// Lodge nor Base. Production also needs a non-storage inventory, Storage needs a storage
	/// inventory that uses the shared inventory, and any other attribute gives false.
	/// </summary>
	private bool IsAttributeValid(WorldEntity e, DataOverlayAttribute attribute)
	{
		if (!Menu.Instance.IsShowingData(attribute))
		{
			return false;
		}
		switch (attribute)
		{
		case DataOverlayAttribute.Production:
			if (e is Building { inventory: { isStorage: false }, type: not BuildingType.Lodge and not BuildingType.Base })
			{
				return true;
			}
			break;
		case DataOverlayAttribute.Storage:
			if (e is Building { inventory: { isStorage: true, usesSharedInventory: true }, type: not BuildingType.Lodge and not BuildingType.Base })
			{
				return true;
			}
			break;
		}
		return false;
	}

	/// <summary>
	/// Each enabled overlay adds its own part, so several can appear together. Storage and
	/// production icons share the item row, but happiness and workers both write to the single
	/// numbered icon, so for a House that supports workers with both overlays on, the worker count
	/// replaces the happiness value.
	/// </summary>
	private void TryShowData(WorldEntity obj)
	{
		if (IsAttributeValid(obj, DataOverlayAttribute.Storage) && obj is Building storage)
		{
			ShowStorage(storage);
		}
		if (IsAttributeValid(obj, DataOverlayAttribute.Production) && obj is Building recipeOutput)
		{
			ShowRecipeOutput(recipeOutput);
		}
		if (Menu.Instance.IsShowingData(DataOverlayAttribute.HouseHappiness) && obj is House generalHappiness)
		{
			ShowHappiness(generalHappiness);
		}
		if (Menu.Instance.IsShowingData(DataOverlayAttribute.Workers) && obj is Building { canSupportWorkers: true } workers)
		{
			ShowNumWorkers(workers);
		}
		if (!Menu.Instance.IsShowingData(DataOverlayAttribute.Tags))
		{
			return;
		}
		// A labelled message board gets a signal tag icon instead of text. Other labelled
		// structures, rail carts with a tag, and named buildings that are not structures show the
		// text in the header.
		if (obj is Structure structure)
		{
			if (structure is ILabelStructure labelStructure && labelStructure.TryGetNonEmptyLabel(out var value))
			{
				if (structure.type == StructureType.MessageBoard)
				{
					AddIcon(IconManager.Instance.signalTag);
				}
				else
				{
					ShowHeader(value);
				}
			}
		}
		else if (obj is RailCart railCart)
		{
			if (railCart.signalTag != null && !string.IsNullOrEmpty(railCart.signalTag.value))
			{
				ShowHeader(railCart.signalTag.value);
			}
		}
		else if (obj is Building bld && bld.assignedName != null && !string.IsNullOrEmpty(bld.assignedName.value))
		{
			ShowHeader(bld.assignedName.value);
		}
	}

	public void ShowObject(WorldEntity obj, bool shouldShowDataView)
	{
		LoadDefaults();
		displayedObject = obj;
		isDataView = shouldShowDataView;
		if (obj == null)
		{
			Hide();
			return;
		}
		// displayedObject and isDataView are already updated at this point, so a later Refresh
		// rebuilds with these values.
		if (base.gameObject.activeInHierarchy && !isStale)
		{
			return;
		}
		if (null == header)
		{
			GameObject obj2 = Menu.InstantiatedMenuObject(headerLabelPrefab, parentLayoutGroup.transform);
			header = obj2.GetComponent<ItemLabelButton>();
		}
		isStale = false;
		// ResetDisplay zeroes worldspaceOffset, so the default height of 1 is set after it. The
		// data view then raises it to 2.5, and selected unlabelled structures use their own
		// highlight offset.
		LoadFollowStateFromEntity(obj);
		ResetDisplay();
		base.worldspaceOffset = new Vector3(0f, 1f, 0f);
		if (shouldShowDataView)
		{
			panelOffset = 0f;
			worldspaceOffset = new Vector3(0f, 2.5f, 0f);
			TryShowData(obj);
		}
		else
		{
			ShowDefaultLabels();
		}
		// Only needed when a row was created during this call, since existing children keep their
		// sibling positions.
		if (isLayoutStale)
		{
			ConfirmDataOrder();
		}
		if (hasVisibleElements)
		{
			Show();
		}
		else
		{
			Hide();
		}
	}

	/// <summary>
	/// Sets panelOffset, the vertical anchor later applied in CalcPanelAnchorPosition: 40 by
	/// default, 50 for buildings, 10 for an unselected message board and 5 for a sign post. Titles
	/// appear only for selected entities when the object-labels preference is on.
	/// </summary>
	private void ShowDefaultLabels()
	{
		WorldEntity worldEntity = displayedObject;
		panelOffset = 40f;
		if (worldEntity is Building)
		{
			panelOffset = 50f;
		}
		if (worldEntity is BehaviorTarget behaviorTarget)
		{
			if (worldEntity.isSelected && Preferences.showObjectLabels)
			{
				ShowHeader(behaviorTarget.Title());
			}
			if (worldEntity is ItemAgent agent)
			{
				LoadAgentIcons(agent);
			}
			else if (worldEntity is ItemSource itemSource)
			{
				ItemType singleItemType = itemSource.singleItemInventory.singleItemType;
				AddItemIcon(singleItemType);
			}
			else if (worldEntity is Building building)
			{
				if (building is House generalHappiness)
				{
					ShowHappiness(generalHappiness);
				}
				else if (building is Market market)
				{
					ShowNumLinked(market);
				}
				else if (building.canSupportWorkers)
				{
					ShowNumWorkers(building);
				}
			}
		}
		else if (worldEntity is Structure structure)
		{
			if (structure is ILabelStructure labelStructure && labelStructure.TryGetNonEmptyLabel(out var value))
			{
				if (structure.type == StructureType.MessageBoard)
				{
					// An unselected message board shows a bare "!" without background. A selected
					// one gets nothing from this branch, so the panel hides unless something else
					// is shown.
					if (!worldEntity.isSelected)
					{
						ShowHeader("!", withBackground: false);
						panelOffset = 10f;
					}
				}
				else if (structure.type == StructureType.SignPost)
				{
					panelOffset = 5f;
					ShowHeader(value);
				}
			}
			else if (worldEntity.isSelected && Preferences.showObjectLabels)
			{
				ShowHeader(structure.Title());
				worldspaceOffset = new Vector3(0f, structure.HighlightOffset().y, 0f);
				LoadFollowStateFromEntity(structure);
			}
		}
	}

	/// <summary>
	/// Puts the header at index 0, the numbered row at 1 and the item row at 2, moving a child only
	/// when it sits later than its slot. Example: header at 0 and item row at 1, then a new
	/// numbered row lands at 2 and moves to 1, which pushes the item row to 2.
	/// </summary>
	private void ConfirmDataOrder()
	{
		if (null != header && header.transform.GetSiblingIndex() > 0)
		{
			header.transform.SetSiblingIndex(0);
		}
		if (null != numberedIconRow && numberedIconRow.transform.GetSiblingIndex() > 1)
		{
			numberedIconRow.transform.SetSiblingIndex(1);
		}
		if (null != itemIconRow && itemIconRow.transform.GetSiblingIndex() > 2)
		{
			itemIconRow.transform.SetSiblingIndex(2);
		}
		isLayoutStale = false;
	}

	private void ShowNumLinked(Market m)
	{
		ShowNumberedIcon(TextDisplay.LocalizedNumber(m.linkedHouses.Count, true), IconManager.Instance.house);
		hasVisibleElements = true;
	}

	/// <summary>
	/// The same single numbered icon serves workers, happiness and linked markets; each of these
	/// helpers marks the panel visible itself.
	/// </summary>
	private void ShowNumWorkers(Building b)
	{
		ShowNumberedIcon(TextDisplay.LocalizedNumber(b.workersAssigned, true), IconManager.SpriteForItem(ItemType.Worker));
		hasVisibleElements = true;
	}

	private void ShowHappiness(Building b)
	{
		ShowNumberedIcon(TextDisplay.LocalizedNumber(b.currentHappinessProvided, true), IconManager.Instance.happinessGeneral);
		hasVisibleElements = true;
	}

	/// <summary>
	/// The header's itemIcon acts as its background, so withBackground false leaves plain text.
	/// </summary>
	private void ShowHeader(string text, bool withBackground = true)
	{
		header.label.text = text;
		header.itemIcon.enabled = withBackground;
		header.gameObject.SetActive(value: true);
		hasVisibleElements = true;
	}

	/// <summary>
	/// The panel is activated before UpdateDisplay and repositioning, so they run on an active
	/// object.
	/// </summary>
	private void Show()
	{
		base.gameObject.SetActive(value: true);
		isBeingShown = true;
		UpdateDisplay();
		CalcPanelAnchorPosition();
	}

	/// <summary>
	/// Item icons are destroyed because their count varies; the numbered row is only hidden because
	/// its single item is rewritten in place.
	/// </summary>
	private void ResetDisplay()
	{
		hasVisibleElements = false;
		worldspaceOffset = Vector3.zero;
		if (null != header)
		{
			header.gameObject.SetActive(value: false);
		}
		if (null != itemIconRow)
		{
			Menu.ClearGrid(itemIconRow);
			itemIconRow.gameObject.SetActive(value: false);
		}
		if (null != numberedIconRow)
		{
			numberedIconRow.gameObject.SetActive(value: false);
		}
	}

	/// <summary>
	/// Shows the types the building owns when it holds any items. When it is empty, shows its
	/// filter's item types instead, or nothing when it has no filter.
	/// </summary>
	private void ShowStorage(Building b)
	{
		if (b.inventory.totalItemCount > 0)
		{
			foreach (ItemType t in b.uniqueOwnedItems)
			{
				AddItemIcon(t);
			}
		}
		else
		{
			if (b.itemFilter == null)
			{
				return;
			}
			var filters = b.itemFilter.filters;
			foreach (ItemFilter itemFilter in filters)
			{
				AddItemIcon(itemFilter.itemType);
			}
		}
	}

	private void ShowRecipeOutput(Building b)
	{
		foreach (RecipeInstance current in b.currentlyAssignedRecipes)
		{
			AddPhysicalRecipeOutputIcons(current);
		}
	}

	private void LoadAgentIcons(ItemAgent agent)
	{
		// Only an agent whose current behavior is MoveItem with at least one valid item type gets
		// icons, one per type.
		if (!(null != agent.currentBehavior) || !(agent.currentBehavior is MoveItem { validItemTypes: var validItemTypes } moveItem) || validItemTypes.Count <= 0)
		{
			return;
		}
		foreach (ItemType validItemType in moveItem.validItemTypes)
		{
			AddItemIcon(validItemType);
		}
	}

	private EntityHighlightIcon AddItemIcon(ItemType t)
	{
		return AddIcon(IconManager.SpriteForItem(t));
	}

	private EntityHighlightIcon AddIcon(Sprite s)
	{
		if (null == itemIconRow)
		{
			itemIconRow = UnityEngine.Object.Instantiate(iconRowPrefab, parentLayoutGroup.transform).GetComponent<LayoutGroup>();
			isLayoutStale = true;
		}
		EntityHighlightIcon result = AddIcon(s, itemIconRow);
		itemIconRow.gameObject.SetActive(value: true);
		hasVisibleElements = true;
		return result;
	}

	/// <summary>
	/// Outputs that are not default physical items are skipped. Each icon made gets the recipe
	/// instance, and a null icon means no sprite was found.
	/// </summary>
	private void AddPhysicalRecipeOutputIcons(RecipeInstance instance)
	{
		foreach (ItemCount output in instance.outputs)
		{
			if (Item.IsDefaultPhysicalItem(output.itemType, false))
			{
				EntityHighlightIcon entityHighlightIcon = AddItemIcon(output.itemType);
				if (null != entityHighlightIcon)
				{
					entityHighlightIcon.LoadRecipe(instance);
				}
			}
		}
	}

	/// <summary>
	/// Returns null for a missing sprite or group, so callers must check. The icon is reset before
	/// its sprite is set because it comes from a shared prefab.
	/// </summary>
	private static EntityHighlightIcon AddIcon(Sprite s, LayoutGroup targetGroup)
	{
		if (null == s)
		{
			return null;
		}
		if (null == targetGroup)
		{
			return null;
		}
		EntityHighlightIcon component = Menu.InstantiatedMenuObject(Menu.Instance.entityHighlightIconPrefab, targetGroup.transform).GetComponent<EntityHighlightIcon>();
		component.Reset();
		component.icon.sprite = s;
		return component;
	}

	private void Clear()
	{
		followTransform = null;
		followVector = Vector3.zero;
		displayedObject = null;
	}

	private void CalcPanelAnchorPosition()
	{
		panelTransform.anchoredPosition = new Vector2(0f, panelOffset);
	}

	/// <summary>
	/// Compares by reference, and reports false while the panel is inactive even if a target is
	/// still stored.
	/// </summary>
	public bool IsShowingTarget(WorldEntity testEntity)
	{
		if (displayedObject == null || !base.gameObject.activeInHierarchy)
		{
			return false;
		}
		return (object)displayedObject == testEntity;
	}

	/// <summary>
	/// Matches a behavior target against the cursor's behaviorTarget and a structure against either
	/// its structure or overlayStructure. Unlike the other overload, it does not check whether the
	/// panel is active.
	/// </summary>
	public bool IsShowingTarget(CursorTarget testTarget)
	{
		if (displayedObject == null)
		{
			return false;
		}
		if (displayedObject is BehaviorTarget && (object)displayedObject == testTarget.behaviorTarget)
		{
			return true;
		}
		if (displayedObject is Structure && (object)displayedObject == testTarget.structure)
		{
			return true;
		}
		if (displayedObject is Structure && (object)displayedObject == testTarget.overlayStructure)
		{
			return true;
		}
		return false;
	}

	public void OnHoverPanel()
	{
	}

	public void OnHoverOutPanel()
	{
	}

	/// <summary>
	/// Overwrites the one reused item, so only the last call before Show is visible. It does not
	/// set hasVisibleElements; its callers do.
	/// </summary>
	private void ShowNumberedIcon(string text, Sprite sprite)
	{
		if (null == numberedIconRow)
		{
			numberedIconRow = UnityEngine.Object.Instantiate(iconRowPrefab, parentLayoutGroup.transform).GetComponent<LayoutGroup>();
			isLayoutStale = true;
		}
		if (null == numberedIconItem)
		{
			GameObject obj = Menu.InstantiatedMenuObject(numberedIconPrefab, numberedIconRow.transform);
			numberedIconItem = obj.GetComponent<ItemLabelButton>();
		}
		numberedIconItem.label.text = text;
		numberedIconItem.itemIcon.sprite = sprite;
		numberedIconRow.gameObject.SetActive(value: true);
	}
}
