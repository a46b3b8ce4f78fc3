/*
 * Builds the details panel for the selected world entity by rebuilding all its rows from scratch.
 * Show sets the target and calls DisplayCurrentTarget, which tears down the previous rows, picks a
 * layout by the target's runtime type (item source, building, conveyor or structure) and adds
 * status groups, slots and config widgets under rootLayoutGroup, mostly through MenuUtility. After
 * each rebuild it collects the enabled grid items for selection lookup and joystick navigation and
 * clears both stale flags. RefreshInventoryGrid updates existing inventory items in place without
 * a rebuild.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SelectionPanel : MenuPanel {
    public GameObject selectionHeaderPrefab;
    public GameObject triggerTypeGridItemPrefab;
    public GameObject configurableLabelGridItemPrefab;
    public GameObject chargeProgressItemPrefab;
    public GameObject happinessSummaryItemPrefab;
    public GameObject labelGridItemPrefab;
    public GameObject basicButtonPrefab;
    public GameObject powerConsumerListItemPrefab;
    /// <summary>
    /// Enabled grid items found under the root layout during the last rebuild, in hierarchy order;
    /// SelectedGridItem and RefreshInventoryGrid read it.
    /// </summary>
    List<GridItem> gridItems;
    /// <summary>
    /// Searched by SelectedGridItem after gridItems, and only its entries that are active in the
    /// hierarchy are considered.
    /// </summary>
    List<GridItem> cachedGridItems;
    public LayoutGroup rootLayoutGroup;
    public GameObject gridInventoryStatusGroup;
    public GameObject statusGroupGridPrefab;
    /// <summary>
    /// Entity being shown; Hide sets it to null.
    /// </summary>
    public WorldEntity target;
    /// <summary>
    /// Cleared after every full rebuild and every inventory refresh.
    /// </summary>
    public bool isDisplayStale;
    /// <summary>
    /// Set through SetLayoutStale so Show rebuilds even for the same target; cleared after each
    /// rebuild.
    /// </summary>
    public bool isLayoutStale { get; private set; }

    /// <summary>
    /// Both lists are created here, so they exist before any Show or refresh call.
    /// </summary>
    protected void Awake(){
        gridItems = new List<GridItem>();
        cachedGridItems = new List<GridItem>();
    }

    public bool IsShowing(WorldEntity otherObject) {
        // Needs the very same instance and an active panel, so a hidden panel whose target is
        // still set returns false.
        return target != null && ReferenceEquals(target, otherObject) && gameObject.activeInHierarchy;
    }

    public void SetLayoutStale() {
        isLayoutStale = true;
    }

    public void UpdateDisplay(){
        if(target != null){
            DisplayCurrentTarget();
        }
    }

    /// <summary>
    /// Pooled player inventory items go back to the pool first, before the loop below destroys
    /// every child of the root layout.
    /// </summary>
    void ResetToDefault(){
        foreach(GridItem gridItem in gridItems) {
            if(gridItem is PlayerInventoryItem inventoryItem && inventoryItem.isFromPool){
                Menu.ReturnPooledPlayerInventoryItem(inventoryItem);
            }
        }
        // Runs backwards because each child is detached inside the loop; going forward, removing
        // index 0 of three children would move the next child to index 0 and skip it.
        for(int i = rootLayoutGroup.transform.childCount - 1; i >= 0; i--) {
            Transform child = rootLayoutGroup.transform.GetChild(i);
            // Destroy takes effect only at the end of the frame, so detaching first keeps dying
            // rows out of the layout and out of the grid item search that DisplayCurrentTarget
            // runs in the same frame.
            child.SetParent(null, false);
            Destroy(child.gameObject);
        }
        gridItems.Clear();
    }

    /// <summary>
    /// The target is cleared first, so IsShowing and UpdateDisplay treat the panel as empty from
    /// here on.
    /// </summary>
    public override void Hide() {
        target = null;
        base.Hide();
    }

    void SetMainHeader(string localizedText) {
        header.headerText.text = localizedText;
    }

    /// <summary>
    /// Each header is added as the last child of the root, so the order of calls sets the order on
    /// screen.
    /// </summary>
    void AddSubHeader(string localizedText) {
        GameObject newHeader = Instantiate(selectionHeaderPrefab, rootLayoutGroup.transform);
        newHeader.GetComponentInChildren<Text>().text = localizedText;
    }

    /// <summary>
    /// A null target hides the panel; the same target with no stale layout returns without
    /// rebuilding, so reselecting it keeps the current rows.
    /// </summary>
    public void Show(WorldEntity targetToShow) {
        if(targetToShow == null) {
            Hide();
            return;
        }

        // Check this here so that the layoutStale state can overwrite it
        // in change handlers, even if the target is set to the null object initially
        if(ReferenceEquals(target, targetToShow) && !isLayoutStale) {
            return;
        }

        target = targetToShow;
        Show();
        DisplayCurrentTarget();
    }

    /// <summary>
    /// Rebuilds the whole panel for the current target. The type checks run in this order, so an
    /// entity matching several types takes the first branch; a target matching none still has its
    /// old rows cleared but gets no header or rows.
    /// </summary>
    public void DisplayCurrentTarget(){
        WorldEntity displayedTarget = target;
        ResetToDefault();
        if(target is ItemSource itemSource){
            SetMainHeader(displayedTarget.Title());
            DrawItemSourceDetails(itemSource);
        } else if(target is Building displayBuilding){
            SetMainHeader(displayedTarget.Title());
            TryShowName(displayBuilding.assignedName);
            // Base, Market and House show their inventory as an icon grid with full tooltips;
            // every other building shows typed slot groups.
            if(displayBuilding is Base baseBuilding) {
                DrawInventoryAsIconGrid(baseBuilding);
            } else if(displayBuilding is Market market){
                DrawInventoryAsIconGrid(market);
            } else if(displayBuilding is House){
                DrawInventoryAsIconGrid(displayBuilding);
            } else {
                DrawInventoryAsSlots(displayBuilding);
            }
            ShowConfigGrid(displayBuilding);
        } else if(target is ItemConveyor displayConveyor){
            SetMainHeader(displayedTarget.Title());
            // Only agents and rail carts have a name row here.
            if(target is ItemAgent agent) {
                TryShowName(agent.assignedName);
            } else if(target is RailCart cart) {
                TryShowName(cart.assignedName);
            }
            DrawInventoryAsSlots(displayConveyor);
            // Tasks are added after the slots, so they sit below them.
            if(displayConveyor is ItemAgent conveyorAgent){
                ShowTasks(conveyorAgent);
            }
            ShowConfigGrid(displayConveyor);
        } else if(target is Structure structure) {
            SetMainHeader(displayedTarget.Title());
            // Planters show the water and fertilizer slots only when the structure is a FarmTile,
            // then affinity for the block's coordinate, and skip the config grid.
            if(Structure.IsPlanter(structure.type)){
                if(structure is FarmTile tile){
                    ShowFarmTileDetails(tile);
                }
                MenuUtility.ShowAffinity(rootLayoutGroup.transform, structure.block.Position.AsCoord);
            } else if(target is MineShaft mineShaft) {
                AddSubHeader(mineShaft.Title());
                ShowMineShaftDetails(mineShaft);
            } else {
                ShowConfigGrid(structure);
            }
        }
        // Set this state for every display refresh. It makes components fetchable to joystick input
        RecursivelyStoreGridItems(rootLayoutGroup.transform);
        // With both flags cleared, a later Show of the same target returns early until
        // SetLayoutStale is called again.
        isDisplayStale = false;
        isLayoutStale = false;
    }

    /// <summary>
    /// Depth-first walk that includes the root itself; disabled grid items are left out.
    /// </summary>
    void RecursivelyStoreGridItems(Transform parent) {
        GridItem gridItem;
        if(parent.TryGetComponent(out gridItem)){
            if(gridItem.enabled){
                gridItems.Add(gridItem);
            }
        }
        foreach(Transform child in parent) {
            RecursivelyStoreGridItems(child);
        }
    }

    /// <summary>
    /// The "Name" row with an editable label is added only when the property exists and holds
    /// non-empty text.
    /// </summary>
    void TryShowName(PropertyItem<string> assignedName) {
        if(assignedName != null && !string.IsNullOrEmpty(assignedName.value)) {
            var statusGroup = AddStatusGroup("Name");
            statusGroup.ResetGroup();
            TriggerTypeGridItem gridItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(configurableLabelGridItemPrefab, statusGroup);
            gridItem.Load(new ConfigurableString(assignedName, "Name", showLabel: true));
            if(string.IsNullOrEmpty(assignedName.value)){
                gridItem.buttonText.text = TextDisplay.Text("None");
            }
        }
    }

    /// <summary>
    /// Grown sources show their slots; ungrown mine outputs show slots when growSpeed is zero or
    /// below and growth progress otherwise; any other ungrown source shows growth. Further sections
    /// follow in a fixed order: fish growth, farm tile, pickaxe, earth mana, affinity and yield,
    /// then the mine shaft last.
    /// </summary>
    void DrawItemSourceDetails(ItemSource itemSource){
        if(itemSource.IsGrown()){
            DrawInventoryAsSlots(itemSource);
        } else if(Item.MatchesFilterCache(itemSource.item, ItemType.FilterMineOutput)) {
            if(itemSource.growSpeed <= 0.0f){
                DrawInventoryAsSlots(itemSource);
            }else {
                MenuUtility.DrawItemSourceGrowth(rootLayoutGroup.transform, itemSource);
            }
        }else {
            MenuUtility.DrawItemSourceGrowth(rootLayoutGroup.transform, itemSource);
        }
        
        if(itemSource is ItemSourceFish fish){
            MenuUtility.DrawFishGrowth(rootLayoutGroup.transform, fish);
        }
        
        if(itemSource.block.structure is FarmTile tile){
            AddSubHeader(tile.Title());
            ShowFarmTileDetails(tile);
        }
        
        if(itemSource is ItemSourceUnderground underground && underground.pickaxeSlot != null){
            // && binds tighter than ||, so the pickaxe row shows when linked child buildings
            // exist, or whenever the block has a path structure even without links.
            if(itemSource.linkedBuildings != null && itemSource.linkedBuildings.childEntities.Count > 0 || itemSource.block.pathStructure != null){
                ShowPickaxeDetails(underground);
            }
        }
        
        // The shaft is captured here but drawn at the end, so its section comes after the yield.
        MineShaft mineShaft = null;
        if(itemSource.block.pathStructure is MineShaft shaft){
            mineShaft = shaft;
        }
        
        if(itemSource.localEarthManaAmount != null) {
            // Earth mana shows when the source is linked to a shrine, holds mana above zero, or
            // its block has an OmniPlanter default structure; an unlinked source at zero elsewhere
            // shows nothing.
            if(itemSource.isLinkedToEarthShrine || itemSource.localEarthManaAmount.currentValue > 0.0f || itemSource.block.HasDefaultStructureOfType(StructureType.OmniPlanter)){
                ShowEarthManaGrowthDetails(itemSource);
            }
        }
        if(itemSource.ShouldShowYield()){
            // Affinity is left out for overlay blocks, but the yield still shows.
            if(!itemSource.block.isOverlay){
                MenuUtility.ShowAffinity(rootLayoutGroup.transform, itemSource.block.Position.AsCoord);
            }
            MenuUtility.ShowYield(rootLayoutGroup.transform, itemSource);
        }

        if(mineShaft != null){
            AddSubHeader(mineShaft.Title());
            ShowMineShaftDetails(mineShaft);
        }
    }

    void OnHoverAffinityGrowth(InteractiveMenuElement sender){
        Menu.Instance.ShowTooltip(TextDisplay.Text("MessageAffinityGrowth"));
    }
    
    void OnHoverAffinity(InteractiveMenuElement sender){
        Menu.Instance.itemTooltipPanel.ShowEntity(EntityId.FromItem(ItemType.UtilityAffinity));
    }
    
    void OnHoverYield(InteractiveMenuElement sender) {
        // Only when TryGetSingleEntity succeeds is the farm assessment for that source's item and
        // block position shown as yield calculations.
        if(c.selectedWorldEntities.TryGetSingleEntity(out ItemSource itemSource)){
            FarmingAssessment assessment = BlockManager.Instance.GetFarmAssessment(itemSource.item, itemSource.block.Position);
            Menu.Instance.floatingCursorTooltipPanel.ShowYieldCalculations(assessment);
        }
    }

    void ShowBoostDetails(ProgressValue v){
        StatusGroup statusGroup = AddStatusGroup(ItemType.UtilityBoostWorker);
        MenuUtility.AddChargeProgress(v, statusGroup);
    }

    void ShowEarthManaGrowthDetails(ItemSource itemSource){
        StatusGroup statusGroup = AddStatusGroup(ItemType.UtilityRegenerateResources);
        MenuUtility.AddChargeProgress(itemSource.localEarthManaAmount, statusGroup);
    }

    void ShowMineShaftDetails(MineShaft mineShaft){
    }

    /// <summary>
    /// Water and fertilizer slots sit side by side in one untitled group.
    /// </summary>
    void ShowFarmTileDetails(FarmTile farmTile){
        StatusGroup statusGroup = AddStatusGroup();
        ((InventoryGridItem)Menu.InstantiatedGridItem(Menu.Instance.inventorySlotItemPrefab, statusGroup)).LoadItemSlot(farmTile, farmTile.waterSlot);
        ((InventoryGridItem)Menu.InstantiatedGridItem(Menu.Instance.inventorySlotItemPrefab, statusGroup)).LoadItemSlot(farmTile, farmTile.fertilizerSlot);
    }

    void ShowTerrainDetails(Coord coord){
        AddSubHeader(TextDisplay.Text("Terrain"));
        StatusGroup statusGroup = AddStatusGroup();
        
        // Terrain is derived from the coordinate's x and z only.
        TerrainType type = TerrainManager.DerivedResourceTerrainForLocalCoord(coord.x, coord.z);
        GridItem terrainLabel = (GridItem)Menu.InstantiatedGridItem(labelGridItemPrefab, statusGroup);
        terrainLabel.iconImage.sprite = IconManager.SpriteForTerrainType(type);
        terrainLabel.buttonText.text = TextDisplay.LabelForTerrainType(type);
    }

    void ShowPickaxeDetails(ItemSourceUnderground itemSource){
        StatusGroup statusGroup = AddStatusGroup(ItemType.Pickaxe);
        ((InventoryGridItem)Menu.InstantiatedGridItem(Menu.Instance.inventorySlotItemPrefab, statusGroup)).LoadItemSlot(itemSource, itemSource.pickaxeSlot);
    }

    /// <summary>
    /// Refreshes the current PlayerInventoryItems without rebuilding; an item's selection state
    /// follows whether the slot detail panel is showing its slot, and items without a slot keep
    /// their state.
    /// </summary>
    public void RefreshInventoryGrid(){
        foreach(GridItem gridItem in gridItems){
            if(gridItem is PlayerInventoryItem inventoryItem){
                inventoryItem.Refresh();
                if(inventoryItem.displayedSlot != null){
                    inventoryItem.SetSelectionState(Menu.Instance.itemSlotDetailPanel.IsShowingSlot(inventoryItem.displayedSlot));
                }
            }
        }
        isDisplayStale = false;
    }

    /// <summary>
    /// A SlotInventory gives one icon per slot in list order and a SingleItemInventory one icon;
    /// any other inventory leaves the group empty.
    /// </summary>
    void DrawInventoryAsIconGrid(BehaviorTarget b){
        StatusGroup statusGroup = AddStatusGroup("Inventory");
        if(b.inventory is SlotInventory listInventory) {
            foreach(ItemSlot itemSlot in listInventory.itemSlotList.itemSlots){
                PlayerInventoryItem gridItem = Menu.AddPlayerInventoryGridItem(statusGroup.gridGroup);
                gridItem.LoadSlot(itemSlot);
                gridItem.itemTooltipStyle = ItemTooltipStyle.Full;
            }
        }else if(b.inventory is SingleItemInventory singleItemInventory) {
            PlayerInventoryItem gridItem = Menu.AddPlayerInventoryGridItem(statusGroup.gridGroup);
            gridItem.LoadSlot(singleItemInventory.singleItemSlot);
            gridItem.itemTooltipStyle = ItemTooltipStyle.Full;
        }
    }

    /// <summary>
    /// Slot groups are drawn in this fixed order, and only the Inactive group asks to be shown even
    /// when empty.
    /// </summary>
    void DrawInventoryAsSlots(BehaviorTarget behaviorTarget){
        MenuUtility.DrawSlotGroup(rootLayoutGroup.transform, behaviorTarget, SlotType.Input);
        MenuUtility.DrawSlotGroup(rootLayoutGroup.transform, behaviorTarget, SlotType.Output);
        MenuUtility.DrawSlotGroup(rootLayoutGroup.transform, behaviorTarget, SlotType.Storage);
        MenuUtility.DrawSlotGroup(rootLayoutGroup.transform, behaviorTarget, SlotType.Resource);
        MenuUtility.DrawSlotGroup(rootLayoutGroup.transform, behaviorTarget, SlotType.Utility);
        MenuUtility.DrawSlotGroup(rootLayoutGroup.transform, behaviorTarget, SlotType.WorkerTransport);
        MenuUtility.DrawSlotGroup(rootLayoutGroup.transform, behaviorTarget, SlotType.WorkerTransportDedicated);
        MenuUtility.DrawSlotGroup(rootLayoutGroup.transform, behaviorTarget, SlotType.Inactive, showEmpty: true);

        // The boost row follows the slots, and only for agents that have a boost amount.
        if(behaviorTarget is ItemAgent agent && agent.boostAmount != null){
            ShowBoostDetails(agent.boostAmount);
        }
    }

    /// <summary>
    /// Current rows are checked before active cached items, and the first selected one wins; null
    /// when nothing is selected.
    /// </summary>
    public GridItem SelectedGridItem() {
        if(gridItems == null){
            return null;
        }
        foreach(GridItem gridItem in gridItems){
            if(gridItem.isSelected) {
                return gridItem;
            }
        }
        foreach(GridItem gridItem in cachedGridItems){
            if(gridItem.gameObject.activeInHierarchy && gridItem.isSelected){
                return gridItem;
            }
        }
        return null;
    }

    public void ClearSelection(){
    }

    /// <summary>
    /// Sections are appended in order: item filter (only when editable), the Base groups, a
    /// Boosters group, coin boosters, market rows, then house status.
    /// </summary>
    void ShowConfigGrid(Building b){
        if(b.itemFilter != null && b.IsFilterEditable()){
            MenuUtility.ShowItemFilter(rootLayoutGroup.transform, b);
        }

        if(b is Base baseBuilding){
            MenuUtility.DrawTownSpecialtyGroup(rootLayoutGroup.transform, baseBuilding);
            MenuUtility.DrawLinkedTownBuildingsGroup(rootLayoutGroup.transform, b as Base);
            MenuUtility.DrawHappinessSummaryGroup(rootLayoutGroup.transform, b as Base);
        }

        StatusGroup boosterStatus = null;
        foreach(ItemType itemType in Crafting.ItemsAndFiltersInFilter(ItemType.FilterLinkableBoosts)){
            if(b.ProgressValueForElement(itemType) is ProgressValueBooster booster){
                // The Boosters group is created on the first matching booster, so it appears only
                // when at least one exists.
                if(null == boosterStatus){
                    boosterStatus = AddStatusGroup("Boosters");
                }
                ItemSlot slot = null;
                // Takes the first Booster slot whose designated item is the one the booster
                // consumes; with no such slot the progress row is drawn without one.
                foreach(ItemSlot itemSlot in b.slotInventory.itemSlotList.itemSlots) {
                    if((SlotType.Booster == itemSlot.baseSlotType) && (itemSlot.designatedItemType == booster.consumedItem)) {
                        slot = itemSlot;
                        break;
                    }
                }
                var chargeProgress = MenuUtility.AddChargeProgress(booster, boosterStatus, slot);
                chargeProgress.showNumBoosts = true;
            }
        }

        // One coin booster group holds whichever of the four boosters exist; each row shows its
        // boost count and uses the building's hover handler.
        if(b.progressValueYellowCoinBooster != null
           || b.progressValueRedCoinBooster != null
           || b.progressValueBlueCoinBooster != null
           || b.progressValuePurpleCoinBooster != null){
            StatusGroup boostStatus = AddStatusGroup("CoinBoosters");
            boostStatus.ResetGroup();
            if(b.progressValueYellowCoinBooster != null){
                var progress = MenuUtility.AddChargeProgress(b.progressValueYellowCoinBooster, boostStatus, null);
                progress.showNumBoosts = true;
                progress.onHoverDelegate = b.OnHoverCoinBooster;
            }
            if(b.progressValueRedCoinBooster != null){
                var progress = MenuUtility.AddChargeProgress(b.progressValueRedCoinBooster, boostStatus, null);
                progress.showNumBoosts = true;
                progress.onHoverDelegate = b.OnHoverCoinBooster;
            }
            if(b.progressValueBlueCoinBooster != null){
                var progress = MenuUtility.AddChargeProgress(b.progressValueBlueCoinBooster, boostStatus, null);
                progress.showNumBoosts = true;
                progress.onHoverDelegate = b.OnHoverCoinBooster;
            }
            if(b.progressValuePurpleCoinBooster != null){
                var progress = MenuUtility.AddChargeProgress(b.progressValuePurpleCoinBooster, boostStatus, null);
                progress.showNumBoosts = true;
                progress.onHoverDelegate = b.OnHoverCoinBooster;
            }
        }

        if(b is Market market){
            MenuUtility.ShowMarketLinkedHouses(rootLayoutGroup.transform, market);
            MenuUtility.ShowMarketHappinessSummary(rootLayoutGroup.transform, market);
        }

        if(b is House house){
            var statusGroup = MenuUtility.AddStatusGroup(rootLayoutGroup.transform, "Status");
            MenuUtility.ShowHouseLevelInfo(statusGroup, house);
            MenuUtility.ShowHouseXpInfo(statusGroup, house);
            MenuUtility.ShowHouseHappinessInfo(rootLayoutGroup.transform, house);
        }
    }

    void ShowTasks(ItemAgent agent){
        // The task group is added only when the agent has at least one command behavior.
        if(agent.commandBehaviors.Count > 0){
            MenuUtility.AddTaskGroup(rootLayoutGroup.transform, agent);
        }
    }

    void ShowConfigGrid(ItemConveyor displayConveyor){
        // Unlike buildings, conveyors always get the item filter row.
        MenuUtility.ShowItemFilter(rootLayoutGroup.transform, displayConveyor);
        if(displayConveyor is RailCart cart){
            MenuUtility.ShowRailCartSignalTag(rootLayoutGroup.transform, cart);
            MenuUtility.ShowRailCartFuelProgress(rootLayoutGroup.transform, cart);
        }
    }

    void ShowConfigGrid(Structure s){
        // The label row is added before the generic config grid, so it appears above it.
        if(s is ILabelStructure label && label.TryGetLabel(out PropertyItem<string> name)){ // structures with a configurable name
            var statusGroup = AddStatusGroup("Label");
            TriggerTypeGridItem gridItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(configurableLabelGridItemPrefab, statusGroup);
            gridItem.Load(new ConfigurableString(name, "Label"));
        }
        MenuUtility.ShowConfigGrid(rootLayoutGroup.transform, s);
    }

    void AddToggle(PropertyItem<bool> propertyItem, StatusGroup parentGroup, string localizationKey){
        MenuUtility.AddToggle(propertyItem, parentGroup, localizationKey);
    }

    void AddToggleSection(PropertyItem<bool> propertyItem, string groupLocalizationKey){
        MenuUtility.AddToggleSection(rootLayoutGroup.transform, propertyItem, groupLocalizationKey);
    }
    
    /// <summary>
    /// Every overload attaches the new group to the root layout, so groups stack in the order they
    /// are added.
    /// </summary>
    StatusGroup AddStatusGroup(string localizationKey){
        return MenuUtility.AddStatusGroup(rootLayoutGroup.transform, localizationKey);
    }
    
    StatusGroup AddStatusGroup(SlotType headerSlot) {
        return MenuUtility.AddStatusGroup(rootLayoutGroup.transform, headerSlot);
    }
    
    StatusGroup AddStatusGroup(ItemType headerItem){
        return MenuUtility.AddStatusGroup(rootLayoutGroup.transform, headerItem);
    }
    
    StatusGroup AddStatusGroup(){
        return MenuUtility.AddStatusGroup(rootLayoutGroup.transform);
    }
    #region implemented abstract members of Menu
    public override MenuClassification IsModal(){
        return MenuClassification.BackgroundOverlay;
    }
    #endregion
    public override void Navigate(MoveDirection moveDirection) {
        // When the selected element lies under defaultNavigationTransform, navigation moves on
        // from that element; otherwise the base panel handles the move.
        if(null != c.selectedMenuElement && GameUtility.IsChildOf(c.selectedMenuElement, defaultNavigationTransform)){
            NavigationUtility.NavigateFromCurrent(moveDirection);
        } else {
            base.Navigate(moveDirection);
        }
    }
}
