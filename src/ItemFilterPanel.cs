/*
 * Shows a modal grid of entity icons to pick from. The grid is bound to one target at a time: an
 * EntityFilterList from ShowFromWorldEntity, an ItemSlot from ShowFromSlot, or a bare callback
 * from ShowFromDelegate. Each Load method calls ResetFilterMode to empty entitiesToDisplay and
 * restore the flags, then appends entities; the Append and Add methods only append, so they follow
 * a Load. Show turns entitiesToDisplay into list items, filtered by the search text. Clicks,
 * right-click popups and search submits write the choice to the bound target and refresh the
 * selection state of every icon.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class ItemFilterPanel : MenuListPanel
{
	public delegate void OnSelectedEntity(EntityId selectedEntity);
	public OnSelectedEntity onSelectedEntity;
	/// <summary>
	/// Compared with each icon's entity to mark the selection for non-item entities, or when no
	/// filter list is bound; set by ShowFromSlot, ShowFromDelegate and clicks.
	/// </summary>
	EntityId selectedEntity;
	
	public SearchFilterInput searchFilterInput;
	public Image searchButtonImage;
	public Text searchPlaceholderText;

	enum FilterDisplayMode {
		None,
		Workers,
		NaturalResources,
		FixedFilter,
		Currencies,
		PhysicalItems,
		PhysicalItemsAndCurrencies,
		AllItemsAndFilters,
		Buildings,
		BuildingOutput,
		TownSpecialties,
		QuickBuild,
		WorkerShirts,
		WorkerSkins,
		WorkerHairColors,
		WorkerHairStyles,
		RailTypes
	}
	bool showTooltips = false;
	/// <summary>
	/// includeNone puts a None icon first and includeSpecifiedNothing puts an Invalid icon last in
	/// AddListItems; ResetFilterMode sets both true and several loaders clear them afterwards.
	/// </summary>
	private bool includeNone;
	private bool includeSpecifiedNothing;
	/// <summary>
	/// Set only by ShowFromDelegate; OnSelectedItem clears it when it uses it to hide the panel.
	/// </summary>
	private bool closeOnSelect;
	/// <summary>
	/// Holds entities, not list items; filled by the Load, Append and Add methods and read by
	/// AddListItems on each Show and search change.
	/// </summary>
	public List<EntityId> entitiesToDisplay; 
	private EntityFilterList linkedFilterList;
	private ItemSlot linkedItemSlot;

	/// <summary>
	/// Element that NavigateBack returns the cursor to; Hide clears it.
	/// </summary>
	public GameObject previousNavigationElement;

	FilterDisplayMode currentDisplayMode;
	/// <summary>
	/// Tells apart loads within one mode, such as two different fixed filters or buildings of
	/// different types, so ResetFilterMode knows when to clear the search.
	/// </summary>
	int currentDisplayModifier = 0;

	protected override void Awake()
	{
		entitiesToDisplay = new List<EntityId>();
		searchFilterInput.onSearchAction = OnSearchAction;

		base.Awake();

		if (null != listSelectionManager)
		{
			listSelectionManager.allowMultiSelection = true;
		}
	}

	public override void Hide ()
	{
		previousNavigationElement = null;
		base.Hide ();
	}

	public override void Show ()
	{
		// List items are rebuilt from entitiesToDisplay on every Show, so a Load call must come
		// before Show for new content to appear.
		ClearListItems();
		AddListItems();
		base.Show();

		if (CustomCursor.Instance.ShouldJumpToTextField()) { 
			searchFilterInput.SetFocus(false);
		}
	}

	void LoadRailTypes() {
		ResetFilterMode(FilterDisplayMode.RailTypes);
		entitiesToDisplay.Add(EntityId.FromItem(ItemType.FilterMinecarts));
		entitiesToDisplay.Add(EntityId.FromItem(ItemType.FilterTrainEngines));
	}
	void LoadWorkerTypes() {
		ResetFilterMode(FilterDisplayMode.Workers);
		foreach (ItemType item in Crafting.workerItemTypes) {
			entitiesToDisplay.Add(EntityId.FromItem(item));
		}
	}
	public void LoadNaturalResources() {
		ResetFilterMode(FilterDisplayMode.NaturalResources);
		foreach (ItemType natRes in Crafting.naturalResources) {
			var entity = EntityId.FromNaturalResource(natRes);
			entitiesToDisplay.Add(entity);
		}
	}
	
	/// <summary>
	/// Every Load method starts here. The flags return to their defaults, so a loader that turns
	/// off includeNone, includeSpecifiedNothing or showTooltips must do so after this call.
	/// </summary>
	private void ResetFilterMode(FilterDisplayMode nextMode, int modifier = 0) {
		entitiesToDisplay.Clear();
		includeNone = true;
		includeSpecifiedNothing = true;
		showTooltips = true;

		// The search text survives only a reload with the same mode and modifier.
		// LoadFromFixedFilter passes the filter as its modifier, so switching from one fixed
		// filter to another clears the text, while reopening the same filter keeps it.
		if (nextMode != currentDisplayMode || modifier != currentDisplayModifier) {
			searchFilterInput.Clear();
		}

		currentDisplayMode = nextMode;
		currentDisplayModifier = modifier;
		var gridGroup = listItemGrid as GridLayoutGroup;

		if (gridGroup != null)
		{
			// Quick build uses wider 92 by 48 cells in four fixed columns; every other mode uses
			// 40 by 40 cells with a flexible layout.
			if (currentDisplayMode == FilterDisplayMode.QuickBuild) {
				gridGroup.cellSize = new Vector3(92f, 48f);
				gridGroup.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
				gridGroup.constraintCount = 4;
			} else { 
				gridGroup.cellSize = new Vector3(40f, 40f);
				gridGroup.constraint = GridLayoutGroup.Constraint.Flexible;
			}
		}
	}
	
	public void AddEntityToDisplay(EntityId id) {
		entitiesToDisplay.Add(id);
	}

	/// <summary>
	/// Lists the filter and everything it recursively contains, with no None or Invalid icons.
	/// </summary>
	void LoadFromFixedFilter(ItemType filter) {
		ResetFilterMode(FilterDisplayMode.FixedFilter, (int)filter);
		includeNone = false;
		includeSpecifiedNothing = false;
		
		var containedFilters = Crafting.ItemsAndFiltersInRecursiveFilter(filter);
		// The filter itself is added here only when the recursive contents don't already hold it,
		// so it is listed once either way.
		if (containedFilters == null || !containedFilters.Contains(filter)) {
			entitiesToDisplay.Add(EntityId.FromItem(filter));

			// Purified elements special case: try to account for all the charged elements
			if (filter == ItemType.FilterPurifiedElement) {
				entitiesToDisplay.Add(EntityId.FromItem(ItemType.FilterChargedElement));
				entitiesToDisplay.Add(EntityId.FromItem(ItemType.FilterDepletedElement));
				entitiesToDisplay.Add(EntityId.FromItem(ItemType.FilterManaCrystal));
				entitiesToDisplay.Add(EntityId.FromItem(ItemType.FilterFireCrystal));
				entitiesToDisplay.Add(EntityId.FromItem(ItemType.FilterWaterCrystal));
				entitiesToDisplay.Add(EntityId.FromItem(ItemType.FilterEarthCrystal));
				entitiesToDisplay.Add(EntityId.FromItem(ItemType.FilterAirCrystal));
			}
		}
		if (containedFilters != null) {
			foreach (var itemType in containedFilters) {
				entitiesToDisplay.Add(EntityId.FromItem(itemType));
			}
		}
	}
	public void LoadCurrencies() {
		ResetFilterMode(FilterDisplayMode.Currencies);
		foreach (var itemType in Crafting.currencies) {
			entitiesToDisplay.Add(EntityId.FromItem(itemType));
		}
	}
	/// <summary>
	/// Like the other Add and Append methods, this only appends; a Load must run first to reset the
	/// list and flags.
	/// </summary>
	public void AddConversionFilters() {
		foreach (ItemType itemType in Crafting.logicSelectableFilters) {
			if (Item.IsConversionFilter(itemType)) {
				entitiesToDisplay.Add(EntityId.FromItem(itemType));
			}
		}
	}
	public void AddUtilityInputs()
	{
		foreach (ItemType itemType in Crafting.utilityInputs)
		{
			entitiesToDisplay.Add(EntityId.FromItem(itemType));
		}
	}
	public void AddSatisfactionCategories() {
		foreach (ItemType itemType in Crafting.satisfactionCategories) {
			entitiesToDisplay.Add(EntityId.FromItem(itemType));
		}
	}
	void AppendTownSpecialties() {
		foreach (var specialtyPair in Crafting.townSpecialtyDefs) {
			entitiesToDisplay.Add(EntityId.FromTownSpecialty(specialtyPair.Key));
		}
	}
	public void AppendPhysicalItems() {
		LoadBuildCategory(BuildCategoryType.Item);
	}
	public void LoadPhysicalItems() {
		ResetFilterMode(FilterDisplayMode.PhysicalItems);
		AppendPhysicalItems();
	}
	public void LoadTownSpecialties()
	{
		ResetFilterMode(FilterDisplayMode.TownSpecialties);
		includeNone = false;
		includeSpecifiedNothing = false;
		AppendTownSpecialties();
	}

	public void LoadPhysicalItemsAndCurrencies() {
		ResetFilterMode(FilterDisplayMode.PhysicalItemsAndCurrencies);
		AppendPhysicalItems();
		foreach (var itemType in Crafting.currencies) {
			entitiesToDisplay.Add(EntityId.FromItem(itemType));
		}
	}

	public void LoadAllItemsAndFilters() {
		ResetFilterMode(FilterDisplayMode.AllItemsAndFilters);
		AppendPhysicalItems();
		foreach (ItemType itemType in Crafting.logicSelectableFilters) {
			entitiesToDisplay.Add(EntityId.FromItem(itemType));
		}
	}

	/// <summary>
	/// Entities with a hotkey sort before those without, and hotkeys are compared ordinally;
	/// hotkeys "B", "" and "A" sort as "A", "B", then the entity with none.
	/// </summary>
	static int CompareEntitiesByHotkey(EntityId e1, EntityId e2) {
		var h1 = Preferences.GetHotkey(e1);
		var h2 = Preferences.GetHotkey(e2);
		var h1Null = string.IsNullOrEmpty(h1);
		var h2Null = string.IsNullOrEmpty(h2);

		if (h1Null && h2Null) {
			return 0;
		}

		if (h1Null) {
			return 1;
		}

		if (h2Null) {
			return -1;
		}

		return string.CompareOrdinal(h1, h2);
	}

	/// <summary>
	/// Sorts the category's entries by hotkey in a separate list, then appends them; a missing
	/// category adds nothing.
	/// </summary>
	private void LoadHotkeySortedBuildCategory(BuildCategoryType buildCategoryType)
	{
		var entityList = GameUtility.GetFreshEntityIdList();
		List<EntityId> entries;

		if (Crafting.displayCategories.TryGetValue(buildCategoryType, out entries)) {
			foreach (EntityId entityDef in entries) {
				entityList.Add (entityDef);
			}
		}
		
		entityList.Sort (CompareEntitiesByHotkey);

		foreach (EntityId entityDef in entityList) {
			entitiesToDisplay.Add(entityDef);
		}
	}

	/// <summary>
	/// The search is cleared even when the mode is unchanged, so quick build always opens with an
	/// empty search. Most categories are sorted by hotkey, but the fixed structures and the two
	/// rail categories keep their listed order.
	/// </summary>
	public void LoadBuildItems()
	{
		ResetFilterMode(FilterDisplayMode.QuickBuild);
		searchFilterInput.Clear();
		includeNone = false;
		includeSpecifiedNothing = false;

		LoadHotkeySortedBuildCategory(BuildCategoryType.Worker);
		LoadHotkeySortedBuildCategory(BuildCategoryType.Building);
		LoadHotkeySortedBuildCategory(BuildCategoryType.Path);

		entitiesToDisplay.Add(EntityId.FromStructure(StructureType.FarmTile));
		
		entitiesToDisplay.Add(EntityId.FromStructure(StructureType.TreePlanter));
		entitiesToDisplay.Add(EntityId.FromStructure(StructureType.MineShaft));
		entitiesToDisplay.Add(EntityId.FromStructure(StructureType.OmniPlanter));

		entitiesToDisplay.Add(EntityId.FromStructure(StructureType.SupportHalf));
		entitiesToDisplay.Add(EntityId.FromStructure(StructureType.HalfSupportRamp));
		entitiesToDisplay.Add(EntityId.FromStructure(StructureType.SupportWalkable));
		entitiesToDisplay.Add(EntityId.FromStructure(StructureType.PillarScaffold));

		entitiesToDisplay.Add(EntityId.FromStructure(StructureType.StoneScaffoldBlock));
		entitiesToDisplay.Add(EntityId.FromStructure(StructureType.StoneScaffoldRamp));
		entitiesToDisplay.Add(EntityId.FromStructure(StructureType.StoneArch));
		entitiesToDisplay.Add(EntityId.FromStructure(StructureType.PillarScaffoldStone));

		LoadBuildCategory(BuildCategoryType.RailCars);
		LoadBuildCategory(BuildCategoryType.RailControl);

		LoadHotkeySortedBuildCategory(BuildCategoryType.Tools);

		LoadHotkeySortedBuildCategory(BuildCategoryType.Power);
		LoadHotkeySortedBuildCategory(BuildCategoryType.BlockLogistic);
		LoadHotkeySortedBuildCategory(BuildCategoryType.BlockComputational);
	}

	/// <summary>
	/// Appends a category in its stored order; a missing category adds nothing, and the list is not
	/// reset.
	/// </summary>
	public void LoadBuildCategory(BuildCategoryType buildCategoryType) {
		List<EntityId> entries;
		if (Crafting.displayCategories.TryGetValue(buildCategoryType, out entries))
		{
			foreach (var entityDef in entries) {
				entitiesToDisplay.Add(entityDef);
			}
		}
	}

	public void LoadWorkers() {
		ResetFilterMode(FilterDisplayMode.Workers);
		LoadBuildCategory(BuildCategoryType.Worker);
	}
	public void LoadBuildings() {
		ResetFilterMode(FilterDisplayMode.Buildings);
		LoadBuildCategory(BuildCategoryType.Building);
	}
	public void LoadWorkerShirts() {
		ResetFilterMode(FilterDisplayMode.WorkerShirts);
		includeNone = false;
		includeSpecifiedNothing = false;
		showTooltips = false;

		// Enum.GetValues yields every declared value, so each shirt type is offered except None.
		foreach (WorkerShirt shirtType in System.Enum.GetValues(typeof(WorkerShirt))) {
			if (shirtType != WorkerShirt.None) {
				entitiesToDisplay.Add(EntityId.FromWorkerShirt(shirtType));
			}
		}
	}
	public void LoadWorkerSkins() {
		ResetFilterMode(FilterDisplayMode.WorkerSkins);
		includeNone = false;
		includeSpecifiedNothing = false;
		showTooltips = false;

		foreach (WorkerSkin skinType in System.Enum.GetValues(typeof(WorkerSkin))) {
			if (skinType != WorkerSkin.None) {
				entitiesToDisplay.Add(EntityId.FromWorkerSkin(skinType));
			}
		}
	}
	public void LoadWorkerHairColors() {
		ResetFilterMode(FilterDisplayMode.WorkerHairColors);
		includeNone = false;
		includeSpecifiedNothing = false;
		showTooltips = false;

		foreach (WorkerHairColor hairColor in System.Enum.GetValues(typeof(WorkerHairColor))) {
			if (hairColor != WorkerHairColor.None) {
				entitiesToDisplay.Add(EntityId.FromWorkerHairColor(hairColor));
			}
		}
	}
	public void LoadWorkerHairStyles() {
		ResetFilterMode(FilterDisplayMode.WorkerHairStyles);
		includeNone = false;
		includeSpecifiedNothing = false;
		showTooltips = false;

		foreach (WorkerHairStyle hairStyle in System.Enum.GetValues(typeof(WorkerHairStyle))) {
			if (hairStyle != WorkerHairStyle.None) {
				entitiesToDisplay.Add(EntityId.FromWorkerHairStyle(hairStyle));
			}
		}
	}

	/// <summary>
	/// A leading None icon appears only while the search is empty. None entries inside
	/// entitiesToDisplay follow the same rule and bypass MatchesFilter. The Invalid icon is
	/// appended whenever includeSpecifiedNothing is set, whatever the search text.
	/// </summary>
	void AddListItems() {
		if (includeNone && string.IsNullOrEmpty(filterString)) {
			AddEntityIcon(EntityId.FromItem(ItemType.None));
		}

		foreach (var entity in entitiesToDisplay) {
			ItemType item;
			if (entity.TryAsItem(out item) && item == ItemType.None) {
				if (string.IsNullOrEmpty(filterString)) {
					AddEntityIcon(EntityId.FromItem(ItemType.None));
				}
			} else if (MatchesFilter(entity)) {
				AddEntityIcon(entity);
			}
		}

		if (includeSpecifiedNothing) {
			AddEntityIcon(EntityId.FromItem(ItemType.Invalid));
		}
	}

	/// <summary>
	/// With search text, quick build matches only entities whose hotkey starts with it: hotkey "WB"
	/// matches "W" but not "B", and entities without a hotkey drop out. Other modes match localized
	/// names that contain the text.
	/// </summary>
	bool MatchesFilter(EntityId id) {
		if (string.IsNullOrEmpty(filterString)) { 
			return true;
		}

		if (currentDisplayMode == FilterDisplayMode.QuickBuild) {
			var hotkey = Preferences.GetHotkey(id);

			if (hotkey.Length == 0) {
				return false;
			}

			return LocalizationManager.LocalizedIndexOf(hotkey, filterString) == 0;
		}

		return LocalizationManager.Contains(GameManager.Instance.ruleSet.DerivedNameForEntity(id), filterString);
	}

	/// <summary>
	/// Adds a suffix to the hover text for market sell categories, or else for dynamic consumption
	/// filters, and sets the icon's first selection state from the bound target.
	/// </summary>
	void AddEntityIcon (EntityId id) {
		ItemFilterListItem itemIcon = GetListItem<ItemFilterListItem>();
		itemIcon.LoadEntity(id);
		if (showTooltips) {
			itemIcon.defaultHoverText = TextDisplay.LabelForEntity(id);
		}
		ItemType type;
		if(id.TryAsItem(out type)) {
			if (Crafting.marketSellCategories.Contains(type)) {
				itemIcon.defaultHoverText += " (" + TextDisplay.Text("SellCategory") + ")";
			} else if (Item.IsDynamicConsumptionFilter(type)) {
				itemIcon.defaultHoverText += " (" + TextDisplay.Text("SatisfactionCategory") + ")";
			}
		}

		UpdateItemDisplayState(itemIcon);
		itemIcon.label.enabled = false;
	}

	/// <summary>
	/// A slot without a parent fixed filter offers all items and filters; otherwise only the fixed
	/// filter's contents are offered. Selecting calls the slot's AssignDesignatedType, and the
	/// slot's current type starts out selected.
	/// </summary>
	public void ShowFromSlot(ItemSlot slot) {
		var fixedFilter = slot.GetParentFixedFilter();

		if (fixedFilter == ItemType.None) {
			LoadAllItemsAndFilters();
		}
		else {
			LoadFromFixedFilter(fixedFilter);
		}
		linkedItemSlot = slot;
		linkedFilterList = null;
		onSelectedEntity = slot.AssignDesignatedType;
		selectedEntity = EntityId.FromItem(slot.designatedItemType);

		Show();
	}

	/// <summary>
	/// Loads nothing itself: the caller fills entitiesToDisplay first, as InventoryPanel does with
	/// LoadCurrencies and AppendPhysicalItems. With automaticallyClose, the first selection hides
	/// the panel.
	/// </summary>
	public void ShowFromDelegate(EntityId entityId, OnSelectedEntity nextDelegate, bool automaticallyClose = false) {
		closeOnSelect = automaticallyClose;
		linkedFilterList = null;
		linkedItemSlot = null;
		selectedEntity = entityId;
		onSelectedEntity = nextDelegate;
		Show();
	}

	/// <summary>
	/// Offers the item types designated in the building's slots that pass both slotFilter and
	/// additionalPathFilter. None, Invalid and conversion slots are skipped, the last unless
	/// slotFilter includes ConversionDestination. The HashSet removes duplicates, so its
	/// enumeration order, not slot order, sets the icon order.
	/// </summary>
	void LoadFromBuildingOutputs(Building b, ItemType additionalPathFilter, SlotFilter slotFilter)
	{
		// The modifier is the building type, so reopening for another building of the same type
		// keeps the search text.
		ResetFilterMode(FilterDisplayMode.BuildingOutput, (int)b.type);

		HashSet<ItemType> filterItemSet = GameUtility.GetFreshItemHashSet();
		if (!b.inventory.isStorage) {
			foreach (var outSlot in b.slotInventory.itemSlotList.itemSlots) {
				if (!outSlot.MatchesSlotFilter(slotFilter)) {
					continue;
				}

				var itemType = outSlot.designatedItemType;
				if (itemType == ItemType.None || itemType == ItemType.Invalid) {
					continue;
				}

				if (!Item.MatchesFilterCache(itemType, additionalPathFilter)) continue;

				if (outSlot.isFilterConversion && !GameUtility.IsShiftedFlagSet((int)slotFilter, (int)SlotFilter.ConversionDestination)) {
					continue;
				}

				filterItemSet.Add(itemType);
			}
		}

		// A storage building, or one with no qualifying slot, falls back to the fixed filter or to
		// all items; that fallback calls ResetFilterMode again, which replaces the BuildingOutput
		// mode.
		if (filterItemSet.Count > 0) {
			foreach (var itemType in filterItemSet) {
				entitiesToDisplay.Add(EntityId.FromItem(itemType));
			}
		} else { 
			LoadFallbackFromEntity(additionalPathFilter);
		}
	}

	void LoadFallbackFromEntity(ItemType fixedFilter) {
		if (fixedFilter == ItemType.None) {
			LoadAllItemsAndFilters();
		}
		else {
			LoadFromFixedFilter(fixedFilter);
		}
	}

	/// <summary>
	/// Chooses the content from the entity's concrete type. Agent filters of triggers and rail
	/// stops get worker or rail types. Grabbers and pipe transmitters list their building's outputs
	/// unless it is a packager. Item generators get physical items plus the power-type filter
	/// contents, and everything else uses the fixed inventory filter. The method then binds
	/// propertyItem as the target, with no selection callback.
	/// </summary>
	public void ShowFromWorldEntity(WorldEntity entity, EntityFilterList propertyItem) {
		ItemType fixedFilter = entity.FixedInventoryFilter();

		AgentTrigger trigger = entity as AgentTrigger;
		if (trigger != null && propertyItem == trigger.agentFilter) {
			LoadWorkerTypes();
		} else {
			RailStop railStop = entity as RailStop;
			if (railStop != null && propertyItem == railStop.agentFilter) {
				LoadRailTypes();
			} else {
				Grabber grabber = entity as Grabber;
				if (grabber != null && grabber.grabTargetBuilding != null) {
					if (grabber.grabTargetBuilding.type == BuildingType.Packager) {
						LoadFallbackFromEntity(fixedFilter);
					} else { 
						LoadFromBuildingOutputs(grabber.grabTargetBuilding, fixedFilter, SlotFilter.Withdraw);
					}
				} else if (entity is ManaTransmitterStructure) {
					LoadFallbackFromEntity(fixedFilter);
				} else {
					PipeTransmitterStructure transmitter = entity as PipeTransmitterStructure;
					if (transmitter != null && transmitter.sourceBuilding != null) {
						if (transmitter.sourceBuilding.type == BuildingType.Packager) {
							LoadFallbackFromEntity(fixedFilter);
						} else { 
							// The mask includes ConversionDestination, the flag
							// LoadFromBuildingOutputs checks before admitting conversion slots;
							// the grabber path passes Withdraw alone.
							int flags = 0;
							flags |= (int)SlotFilter.Supply;
							flags |= (int)SlotFilter.Withdraw;
							flags |= (int)SlotFilter.ConversionDestination;
							LoadFromBuildingOutputs(transmitter.sourceBuilding, fixedFilter, (SlotFilter)flags);
						}
					} else {
						Building b = entity as Building;
						if (b != null && b.type == BuildingType.ItemGenerator) {
							// LoadPhysicalItems resets the list, so the power types are appended
							// after the items.
							LoadPhysicalItems();
							foreach (var type in Crafting.ItemsAndFiltersInFilter(ItemType.FilterPowerType)) {
								entitiesToDisplay.Add(EntityId.FromItem(type));
							}
						} else {
							LoadFallbackFromEntity(fixedFilter);
						}
					}
				}
			}
		}
		linkedFilterList = propertyItem;
		linkedItemSlot = null;
		// Item icons take their state from the filter list, and selectedEntity starts as None for
		// anything else.
		selectedEntity = EntityId.None;
		onSelectedEntity = null;
		Show();
	}

	/// <summary>
	/// With a bound filter list, a shift-click toggles the type in it and a plain click passes it
	/// to ChangeValue. The callback then runs for any binding, and the panel either closes once or
	/// refreshes every icon so the new state shows.
	/// </summary>
	protected override void OnSelectedItem (InteractiveMenuElement selectedItem) {
		ItemFilterListItem itemIcon = selectedItem as ItemFilterListItem;
		if (itemIcon != null)
		{
			ItemType effectiveType;
			if (linkedFilterList != null && itemIcon.loadedEntity.TryAsItem(out effectiveType)) {
				if (CustomCursor.Instance.userInput.isShiftButtonDown) {
					linkedFilterList.Toggle(effectiveType);
				} else { 
					linkedFilterList.ChangeValue(effectiveType);
				}
			}

			selectedEntity = itemIcon.loadedEntity;
			if (null != onSelectedEntity)
			{
				onSelectedEntity(selectedEntity);
			}

			if (closeOnSelect) {
				closeOnSelect = false;
				Hide();
			} else { 
				UpdateAllDisplayStates();
			}
		}
	}

	void UpdateAllDisplayStates() {
		if (listItems != null) {
			foreach (InteractiveMenuElement menuElement in listItems) {
				ItemFilterListItem itemFilter = menuElement as ItemFilterListItem;
				if (itemFilter != null) {
					UpdateItemDisplayState(itemFilter);
				}
			}
		}
	}

	/// <summary>
	/// With a filter list and an item entity, an icon is selected when the list has a filter for
	/// its type, and its sprite then comes from that filter's item type and data flags; without the
	/// filter it shows the plain sprite. Otherwise the icon is selected only when its entity equals
	/// selectedEntity.
	/// </summary>
	void UpdateItemDisplayState(ItemFilterListItem filterItem) {
		ItemType effectiveType;
		if (filterItem.loadedEntity.TryAsItem(out effectiveType) && linkedFilterList != null) {
			ItemFilter f;
			if (linkedFilterList.TryGetFilter(effectiveType, out f)) {
				filterItem.SetSelectionState(true);
				filterItem.iconImage.sprite = IconManager.CachedSpriteForItem(f.itemType, f.GetDataFlags());
			} else { 
				filterItem.SetSelectionState(false);
				filterItem.iconImage.sprite = IconManager.GetSprite(effectiveType);
			}

		} else {
			filterItem.SetSelectionState(selectedEntity.Equals(filterItem.loadedEntity));
		}
	}

	protected override void OnHoverItem (InteractiveMenuElement element)
	{
		base.OnHoverItem (element);
		ItemFilterListItem itemIcon = element as ItemFilterListItem;
		// The entity label appears as a player message only when tooltips are on, while hovering
		// out always clears the message.
		if (itemIcon != null && showTooltips) {
			Menu.ShowPlayerMessage(TextDisplay.LabelForEntity(itemIcon.loadedEntity));
		}
	}

	protected override void OnHoverOutItem (InteractiveMenuElement element)
	{
		base.OnHoverOutItem (element);
		Menu.ShowPlayerMessage(null);
	}

	public void OnConfirmPressed()
	{
		Hide();
	}

    public override MenuClassification IsModal() {
        return MenuClassification.ModalOverlay;
    }
    
    /// <summary>
    /// Read live from the input field each time; no copy of the text is kept.
    /// </summary>
    string filterString {
	    get {
		    return searchFilterInput.searchInputField.text;
	    }
    }
    
    void OnSearchAction(SearchFieldAction action) {
	    switch (action) {
		    case SearchFieldAction.Changed:
				ClearListItems();
				AddListItems();
				// Quick build lists no None or Invalid icons, so a single list item means a single
				// matching entity.
				if (currentDisplayMode == FilterDisplayMode.QuickBuild && listItems.Count == 1) {
					// quick build mode auto-select instance when filtered to one
					OnSelectedItem(listItems[0]);
					searchFilterInput.Clear();
					Hide();
				}
				break;
		    case SearchFieldAction.Submitted:
				// Picks whatever AddListItems placed first, which is the None icon when the search
				// is empty and includeNone is set.
				if (listItems.Count > 0) {
					OnSelectedItem(listItems[0]);
				}
				searchFilterInput.Clear();
				Hide();
				break;
		    // Escape hides the panel without clearing the text, so the text remains next time
		    // unless ResetFilterMode clears it.
		    case SearchFieldAction.Escaped:
				Hide();
				break;
	    }
    }

    /// <summary>
    /// Requires a bound filter list; OnSecondarySelectElement calls this overload only in that
    /// case.
    /// </summary>
    void AddPopupLabel(PopupMenu m, ItemType t, FilterLogicSetting setting) {
	    LabelButton label = m.AddLabelButton(TextDisplay.LabelForFilterLogicSetting(setting));
	    // The setting is boxed onto the label, and OnSelectedRightClickItem unboxes it by type to
	    // tell logic settings from package settings.
	    label.loadedObject = setting;
	    label.onSelectedDelegate += OnSelectedRightClickItem;
	    label.SetSelectionState(linkedFilterList.LogicSettingForItem(t) == setting);
    }

    void AddPopupLabel(PopupMenu m, ItemType t, FilterPackageSetting setting) {
	    LabelButton label = m.AddLabelButton(TextDisplay.LabelForFilterPackageSetting(setting));
	    label.loadedObject = setting;
	    label.onSelectedDelegate += OnSelectedRightClickItem;
	    if (linkedFilterList != null) {
		    // For a filter list, a package option shows as selected only when the list holds the
		    // type with that setting; for a slot, when the slot's setting matches, whatever the
		    // slot's type.
		    label.SetSelectionState(linkedFilterList.Contains(t) && linkedFilterList.PackageSettingForItem(t) == setting);
	    }
	    else if (linkedItemSlot != null) {
		    label.SetSelectionState(linkedItemSlot.slotPackageSetting == setting);
	    }
    }

    /// <summary>
    /// Right-click opens a popup of settings for the clicked type. A filter list gets logic
    /// settings (Require only when the list allows it) and package settings, and a slot gets
    /// package settings alone. Packable and package filters never get package options, and with
    /// neither target bound nothing opens.
    /// </summary>
    protected override void OnSecondarySelectElement(InteractiveMenuElement element) {
	    ItemFilterListItem itemIcon = element as ItemFilterListItem;
	    if (itemIcon != null)
	    {
		    selectedEntity = itemIcon.loadedEntity;
		    if (linkedFilterList != null) {
			    ItemType effectiveType = selectedEntity.AsGenericItem();

			    PopupMenu m = Menu.Instance.ShowPopupMenu();
			    AddPopupLabel(m, effectiveType, FilterLogicSetting.None);
			    AddPopupLabel(m, effectiveType, FilterLogicSetting.Include);
			    AddPopupLabel(m, effectiveType, FilterLogicSetting.Exclude);
			    if (linkedFilterList.allowRequirements) {
				    AddPopupLabel(m, effectiveType, FilterLogicSetting.Require);
			    }
			    
			    if (effectiveType != ItemType.FilterPackable && effectiveType != ItemType.FilterPackage) {
				    m.AddSpacer();
				    AddPopupLabel(m, effectiveType, FilterPackageSetting.None);
				    AddPopupLabel(m, effectiveType, FilterPackageSetting.OnlyAllowPacked);
				    AddPopupLabel(m, effectiveType, FilterPackageSetting.OnlyAllowUnpacked);
			    }
		    }
		    else if (linkedItemSlot != null) {
			    ItemType effectiveType = selectedEntity.AsGenericItem();
			    if (effectiveType != ItemType.FilterPackable && effectiveType != ItemType.FilterPackage) {
				    PopupMenu m = Menu.Instance.ShowPopupMenu();
				    AddPopupLabel(m, effectiveType, FilterPackageSetting.None);
				    AddPopupLabel(m, effectiveType, FilterPackageSetting.OnlyAllowPacked);
				    AddPopupLabel(m, effectiveType, FilterPackageSetting.OnlyAllowUnpacked);
			    }
		    }
	    }
    }

    /// <summary>
    /// Without shift, the filter list is cleared first, so the chosen setting replaces every
    /// existing filter; with shift it is added alongside them. For a slot, the clicked type also
    /// becomes its designated type and its change delegates run. The popup closes whatever was
    /// clicked.
    /// </summary>
    void OnSelectedRightClickItem(InteractiveMenuElement sender) {
	    var t = selectedEntity.AsGenericItem();
	    LabelButton label = sender as LabelButton;
	    if (label != null) {
		    if (linkedFilterList != null) {
				if (!CustomCursor.Instance.userInput.isShiftButtonDown) {
				    linkedFilterList.Clear();
				}

				var logicSetting = label.loadedObject as FilterLogicSetting?;
				if (logicSetting != null) {
					linkedFilterList.AssignFilterSetting(t, logicSetting.Value);
				} else {
					var packageSetting = label.loadedObject as FilterPackageSetting?;
					if (packageSetting != null) {
						linkedFilterList.AssignPackageSetting(t, packageSetting.Value);
					}
				}
			}
			else if (linkedItemSlot != null) {
			    var packageSetting = label.loadedObject as FilterPackageSetting?;
			    if (packageSetting != null) {
				    linkedItemSlot.slotPackageSetting = packageSetting.Value;
			    }
			    linkedItemSlot.designatedItemType = t;
			    linkedItemSlot.ActivateChangeDelegates();
		    }
		    UpdateAllDisplayStates();
	    }
	    Menu.Instance.HidePopupMenu();
    }
    
    /// <summary>
    /// prev is copied before Hide because Hide sets previousNavigationElement to null.
    /// </summary>
    public override void NavigateBack () {
	    if (null != previousNavigationElement) {
		    var prev = previousNavigationElement;
		    Hide();
		    CustomCursor.Instance.SetSelectedMenuElement(prev);
	    } else { 
		    base.NavigateBack();
	    }
    }
}
