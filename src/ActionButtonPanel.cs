/*
 * Builds and shows the details and actions for one selected world entity, split into tabs.
 * ShowTarget is the central path: it tears the layout down when the entity changes or
 * isLayoutStale is set, recomputes which tabs the entity supports, then builds into layoutGroup
 * only the elements of the tab named by menuTabItem.displayedTabType. Booster rows are grouped
 * into expandable sections: each row's GameObject is registered per ItemType in
 * expandableSectionContents, expandedItems records which categories are open, and
 * UpdateExpandedItemsDisplay applies that after every build and toggle. Most button callbacks
 * change the target's state and then call RedrawLayout, which marks the layout stale and reruns
 * ShowTarget, so every change is shown by a full rebuild of the current tab.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Reports itself as a modal overlay. It keeps a single displayed entity in target, and tab and
/// focus state in menuTabItem, expandedItems and the recently-added fields, across rebuilds.
/// </summary>
public class ActionButtonPanel : MenuPanel
{
    /// <summary>
    /// Builds the recipe list for the Recipes tab into layoutGroup; created once with the panel and
    /// reused for every building shown.
    /// </summary>
    private readonly RecipeSelectManager recipeSelectManager = new RecipeSelectManager();

    public TMPro.TextMeshProUGUI entityName;
    public Text entityDetails;
    public LayoutGroup layoutGroup;
    public ScrollRect scrollRect;
    /// <summary>
    /// The entity being displayed, or null while the panel is hidden. ShowTarget compares against
    /// it to decide whether to rebuild, and Hide resets it so the next ShowTarget always rebuilds.
    /// </summary>
    public WorldEntity target = null;
    public Image lockedIcon;
    public GameObject buttonGroupPrefab;
    public GameObject upgradeButtonPrefab;
    public GameObject craftButtonPrefab;
    public GameObject genericButtonPrefab;
    public GameObject railsControlPrefab;
    public GameObject tabItemPrefab;
    public GameObject switchControlPrefab;
    public GameObject workerAssignmentButtonPrefab;
    public GameObject productionModifierRowPrefab;
    public GameObject parentTownRowPrefab;
    public GameObject progressDisplayPrefab;
    public GameObject questDisplayPrefab;
    public GameObject researchProgressDisplayPrefab;
    public GameObject logicConnectionSummaryButtonPrefab;
    /// <summary>
    /// Set while building the Production tab when the building shows work units; reset to null on
    /// every rebuild so it never refers to a row from a previous layout.
    /// </summary>
    ProductionModifierRow productionModifierRow;
    /// <summary>
    /// Set by AddRecipeSelectButton when the Production tab offers recipe selection;
    /// SelectDefaultButtonFallback gives it focus first. Reset to null on every rebuild.
    /// </summary>
    LayoutGroupContainer recipeGroupContainer;
    public MenuTabItem menuTabItem;
    /// <summary>
    /// Progress type of the booster whose upgrade was bought most recently in
    /// OnCraftManuallyPressed. On the next build GetExpandableAssignmentGroup records the status
    /// group with this progress type in recentlyAddedStatusGroup, and SelectDefaultButtonFallback
    /// focuses that group once and then clears both fields.
    /// </summary>
    ItemType recentlyAddedBoosterSection;
    StatusGroup recentlyAddedStatusGroup;
    /// <summary>
    /// Tabs collected during the current tab refresh; cleared at the start of each refresh and
    /// handed to HideMissingTabs so every tab not added this time is hidden.
    /// </summary>
    List<ActionTabType> tabsToDisplay;
    [System.NonSerialized]
    public bool isLayoutStale; // marked true when something would cause the entire page to rebuild, like switching between 2 buildings both showing the actions panel at once
    [System.NonSerialized]
    public bool isDisplayStale; // marked true when something would cause the apge to refresh, like data found in the building has updated on a second of the same building type
    /// <summary>
    /// Categories of open expandable sections. ShowTarget never clears this list, so a section
    /// stays open across rebuilds, tab switches and different targets that share the same booster
    /// category.
    /// </summary>
    List<ItemType> expandedItems;
    // associates the ItemType of the expandable section
    // With the expanded elements so that we may easily show and hide them
    Dictionary<ItemType, List<GameObject>> expandableSectionContents;
    /// <summary>
    /// When set before a tab refresh, the entity's DefaultActionTabType is selected instead of
    /// keeping the current tab. It is reset to false after every tab refresh, so the default is
    /// applied only once.
    /// </summary>
    [System.NonSerialized]
    public bool isFirstApperanceForEntity;
    /// <summary>
    /// Initializes the collections before any ShowTarget call, since ShowTarget and the expand
    /// handlers use them without null checks. Every tab button is created here once; later, per
    /// target, they are only shown or hidden with SetTabActive and HideMissingTabs.
    /// </summary>
    protected void Awake()
    {
        tabsToDisplay = new List<ActionTabType>(8);
        expandedItems = new List<ItemType>(4); // should be enough for the amount of expandable rows we see
        expandableSectionContents = new Dictionary<ItemType, List<GameObject>>();


        CreateTab(ActionTabType.Production);
        CreateTab(ActionTabType.Recipes);
        CreateTab(ActionTabType.Research);
        CreateTab(ActionTabType.Tasks);
        CreateTab(ActionTabType.Inventory);
        CreateTab(ActionTabType.WaterIntake);
        CreateTab(ActionTabType.LinkedResources);
        CreateTab(ActionTabType.Upgrades);
        CreateTab(ActionTabType.OmniConstruction);
        CreateTab(ActionTabType.OmniOfferings);
        CreateTab(ActionTabType.MarketConsumption);
        CreateTab(ActionTabType.MarketHappiness);
        CreateTab(ActionTabType.HouseHappiness);
        CreateTab(ActionTabType.Configuration);
        CreateTab(ActionTabType.AddRailCars);
        CreateTab(ActionTabType.LogicConnectionsInbound);
        CreateTab(ActionTabType.LogicConnectionsOutbound);
        CreateTab(ActionTabType.Farming);
        CreateTab(ActionTabType.Yield);
        CreateTab(ActionTabType.Misc);
        CreateTab(ActionTabType.Status);
        CreateTab(ActionTabType.Delete);

        // ShowTarget looks up this manager on layoutGroup to turn multi-selection on for the
        // Recipes tab only.
        layoutGroup.gameObject.AddComponent<SingleSelectionManager>();

    }
    /// <summary>
    /// Routes every tab button's selection to OnSelectedTab.
    /// </summary>
    void CreateTab(ActionTabType tabType)
    {
        menuTabItem.CreateTab(tabType, OnSelectedTab, false);
    }
    /// <summary>
    /// c.RevertToSelect runs before the base navigation back.
    /// </summary>
    public override void NavigateBack()
    {
        c.RevertToSelect();
        base.NavigateBack();
    }
    /// <summary>
    /// Clearing target makes the next ShowTarget treat any entity as new, so it refreshes the tabs
    /// and rebuilds the layout.
    /// </summary>
    public override void Hide()
    {
        target = null;
        base.Hide();
    }
    /// <summary>
    /// Only marks the layout stale; the rebuild waits until the next ShowTarget. A null testTarget
    /// is ignored, so a hidden panel (target null) is never marked.
    /// </summary>
    public void TestForDisplayRebuild(WorldEntity testTarget)
    {
        if (testTarget != null && target == testTarget)
        {
            isLayoutStale = true;
        }
    }
    /// <summary>
    /// Unlike the rebuild test, a null testTarget matches when no target is displayed, which sets
    /// the flag while hidden. The next rebuild clears it.
    /// </summary>
    public void TestForDisplayRefresh(WorldEntity testTarget)
    {
        if (target == testTarget)
        {
            isDisplayStale = true;
        }
    }

    /// <summary>
    /// Rebuilds at once, unlike the Test methods, and only when the given object is the entity
    /// being displayed.
    /// </summary>
    public void RedrawIfDisplaying(BehaviorTarget testTarget)
    {
        if (target != null)
        {
            if (target == testTarget)
            {
                isLayoutStale = true;
                ShowTarget(target);
            }
        }
    }
    /// <summary>
    /// Forces a full rebuild of the current target's selected tab and does nothing while hidden.
    /// Callbacks use it after changing the target's state or the selected tab.
    /// </summary>
    public void RedrawLayout()
    {
        if (target != null)
        {
            isLayoutStale = true;
            ShowTarget(target);
        }

    }
    public void RefreshDisplay()
    {
    }
    /// <summary>
    /// Fills the header title and icon from the current target; left unchanged when no target is
    /// set.
    /// </summary>
    void UpdateHeader()
    {
        if (target != null)
        {
            header.headerText.text = target.Title();
            header.headerIcon.sprite = IconManager.SpriteForEntity(target.AsEntityId());
        }
    }
    /// <summary>
    /// Takes the reference by ref so the caller's field is set to null together with destroying the
    /// GameObject; a null button is ignored.
    /// </summary>
    void ClearAssignmentButton(ref WorkerAssignmentButton button)
    {
        if (null != button)
        {
            Object.Destroy(button.gameObject);
            button = null;
        }
    }
    /// <summary>
    /// Builds the header row of one expandable booster section: an expand button and a worker
    /// assignment button inside statusGroup. Selecting the row toggles the section through
    /// OnSelectedExpandableRow. Its initial expanded look comes from expandedItems, so an open
    /// section still shows as open after a rebuild.
    /// </summary>
    WorkerAssignmentButton GetExpandableAssignmentGroup(StatusGroup statusGroup, Building b, ProgressValueAdjustableBooster booster)
    {
        ExpandButton expandButton = MenuUtility.AddExpandButton(statusGroup.transform);
        GameObject go = Instantiate(workerAssignmentButtonPrefab, statusGroup.transform) as GameObject;
        WorkerAssignmentButton wabtn = go.GetComponent<WorkerAssignmentButton>();
        wabtn.onSelectedDelegate += OnSelectedExpandableRow;
        wabtn.AttachExpandButton(expandButton);
        // Entering the group focuses the add button, and cancelling on either the add or the
        // remove button hands focus back to the group.
        statusGroup.defaultNavigationTransform = wabtn.addButton;
        wabtn.addButton.onCancelDelegate = statusGroup.TriggerGainFocus;
        wabtn.removeButton.onCancelDelegate = statusGroup.TriggerGainFocus;
        wabtn.ConfigureForBooster(booster, b);
        UpdateAssignmentButton(wabtn);
        wabtn.DisplayExpandedState(expandedItems.Contains(booster.progressType));
        // Lets SelectDefaultButtonFallback focus the section of a booster that was just bought.
        if (booster.progressType == recentlyAddedBoosterSection)
        {
            recentlyAddedStatusGroup = statusGroup;
        }
        return wabtn;
    }

    /// <summary>
    /// Worker section of the Production tab. The happiness, global knowledge and work-unit rows are
    /// stored under ItemType.Worker, which is the key UpdateExpandedItemsDisplay checks against
    /// expandedItems to show or hide them.
    /// </summary>
    void AddWorkerBoostGroup(Building b)
    {
        StatusGroup workerStatusGroup = MenuUtility.AddStatusGroup(layoutGroup.transform);

        WorkerAssignmentButton wabtn = GetExpandableAssignmentGroup(workerStatusGroup, b, b.progressValueWorkers);

        KeyValueItem happinessItem = MenuUtility.AddKeyValueItem(workerStatusGroup);
        happinessItem.itemImage.sprite = IconManager.Instance.happinessSpeedBoost;
        happinessItem.keyLabel.text = TextDisplay.Text("Happiness");
        happinessItem.updateDelegate = b.UpdateHappinessDetails;
        // Runs the update delegate once at creation so the row shows values right away instead of
        // waiting for the next update.
        happinessItem.updateDelegate(happinessItem);
        StoreExpandableItem(ItemType.Worker, happinessItem.gameObject);

        KeyValueItem globalKnowledgeItem = MenuUtility.AddKeyValueItem(workerStatusGroup);
        globalKnowledgeItem.itemImage.sprite = IconManager.SpriteForItem(ItemType.KnowledgeGlobalSpeed);
        globalKnowledgeItem.keyLabel.text = TextDisplay.LabelForItem(ItemType.KnowledgeGlobalSpeed);
        globalKnowledgeItem.updateDelegate = b.UpdateGlobalResearchDetails;
        globalKnowledgeItem.updateDelegate(globalKnowledgeItem);
        StoreExpandableItem(ItemType.Worker, globalKnowledgeItem.gameObject);


        ChargeProgressItem workProgress = MenuUtility.AddWorkUnitsProgress(b.progressValueWorkers, workerStatusGroup);
        StoreExpandableItem(ItemType.Worker, workProgress.gameObject);
    }
    /// <summary>
    /// Creates the category's list the first time it is used and appends to it; adding the same
    /// object twice stores it twice. ShowTarget clears the lists on rebuild but keeps the keys.
    /// </summary>
    void StoreExpandableItem(ItemType expandedItemCategory, GameObject go)
    {
        List<GameObject> dependents;
        if (!expandableSectionContents.TryGetValue(expandedItemCategory, out dependents))
        {
            dependents = new List<GameObject>();
            expandableSectionContents[expandedItemCategory] = dependents;
        }
        dependents.Add(go);
    }
    /// <summary>
    /// Senders that aren't MenuTabButton are ignored. Only the selected tab's content is ever
    /// built, so switching tabs needs a full rebuild.
    /// </summary>
    public void OnSelectedTab(InteractiveMenuElement sender)
    {
        MenuTabButton tabButton = sender as MenuTabButton;
        if (tabButton != null)
        {
            tabButton.SetSelectionState(true);
            menuTabItem.displayedTabType = tabButton.actionTabType;
            RedrawLayout();
        }
    }
    /// <summary>
    /// Despite the name, it always adds the tab. Recording it in tabsToDisplay keeps
    /// HideMissingTabs from hiding it later in the same refresh.
    /// </summary>
    void TryShowTab(ActionTabType tabType)
    {
        tabsToDisplay.Add(tabType);
        menuTabItem.SetTabActive(tabType, true);
    }
    /// <summary>
    /// Changes only the tab selection; the caller decides when to rebuild.
    /// </summary>
    void SwitchToTab(ActionTabType tabType)
    {
        menuTabItem.SetSelectedTab(tabType);
    }
    /// <summary>
    /// Works in three phases. First it resets the layout and cached references when the entity
    /// differs from target or isLayoutStale is set. Second, when the tabs need refreshing, it
    /// recomputes which tabs exist and builds the selected tab's elements. Third, on every call, it
    /// applies expanded states, tab icons and the header. Calling it again for the same entity with
    /// no stale flag skips the first two phases, so the built elements are kept and only the third
    /// phase runs.
    /// </summary>
    public void ShowTarget(WorldEntity targetToShow)
    {
        // A null entity hides the panel, which also resets target.
        if (targetToShow == null)
        {
            Hide();
            return;
        }
        bool shouldRefreshTabs = false;
        Show();
        if (target == null)
        {
            shouldRefreshTabs = true;
        }
        // Re-enabled further down only when the tabs are refreshed and the target is a locked
        // building.
        lockedIcon.enabled = false;
        // Any change of entity, or a stale layout, discards everything built for the previous one.
        if (target != targetToShow || isLayoutStale)
        {
            target = targetToShow;
            Menu.ClearGridExcept(layoutGroup, null);
            // this may have changed and may need to be rebuilt on next display 
            foreach (var kvp in expandableSectionContents)
            {
                kvp.Value?.Clear();
            }
            shouldRefreshTabs = true;
            // Cached elements and focus references are reset so neither default selection nor
            // navigation points at an element from the old layout.
            recipeGroupContainer = null;
            productionModifierRow = null;
            selectableWithFocus = null;
            transformWithFocus = null;
            isLayoutStale = false;
            isDisplayStale = false;
        }

        if (shouldRefreshTabs)
        {
            // Starts the tab list from empty so tabs the new entity doesn't support are hidden by
            // HideMissingTabs.
            tabsToDisplay.Clear();

            #region Testing tab display
            // Most tabs ask the entity through ShouldShowTab. Water intake depends on
            // Building.CanAbsorbWater; the market, house and Omni temple tabs are added purely by
            // type; Delete depends on IsDeletable.
            if (target.ShouldShowTab(ActionTabType.Status))
            {
                TryShowTab(ActionTabType.Status);
            }
            if (target.ShouldShowTab(ActionTabType.Tasks))
            {
                TryShowTab(ActionTabType.Tasks);
            }

            if (target.ShouldShowTab(ActionTabType.Inventory))
            {
                TryShowTab(ActionTabType.Inventory);
            }
            if (target.ShouldShowTab(ActionTabType.LogicConnectionsInbound))
            {
                TryShowTab(ActionTabType.LogicConnectionsInbound);
            }
            if (target.ShouldShowTab(ActionTabType.Configuration))
            {
                TryShowTab(ActionTabType.Configuration);
            }
            if (target.ShouldShowTab(ActionTabType.LogicConnectionsOutbound))
            {
                TryShowTab(ActionTabType.LogicConnectionsOutbound);
            }
            if (target.ShouldShowTab(ActionTabType.Misc))
            {
                TryShowTab(ActionTabType.Misc);
            }
            if (target.ShouldShowTab(ActionTabType.Farming))
            {
                TryShowTab(ActionTabType.Farming);
            }
            if (target.ShouldShowTab(ActionTabType.Yield))
            {
                TryShowTab(ActionTabType.Yield);
            }
            if (target is Building building)
            {
                if (building.ShouldShowTab(ActionTabType.Recipes))
                {
                    TryShowTab(ActionTabType.Recipes);
                }
                if (building.ShouldShowTab(ActionTabType.Research))
                {
                    TryShowTab(ActionTabType.Research);
                }


                if (building.ShouldShowTab(ActionTabType.Production))
                {
                    TryShowTab(ActionTabType.Production);
                }

                if (Building.CanAbsorbWater(building.type))
                {
                    TryShowTab(ActionTabType.WaterIntake);
                }
            }

            if (target.ShouldShowTab(ActionTabType.AddRailCars))
            {
                TryShowTab(ActionTabType.AddRailCars);
            }
            if (target is Market)
            {
                TryShowTab(ActionTabType.MarketHappiness);
                TryShowTab(ActionTabType.MarketConsumption);
            }

            if (target is House)
            {
                TryShowTab(ActionTabType.HouseHappiness);
            }

            if (target is OmniTemple)
            {
                TryShowTab(ActionTabType.OmniConstruction);
                TryShowTab(ActionTabType.OmniOfferings);
                // The offerings tab is disabled until the temple has finished building. If it was
                // the selected tab, the selection moves to construction so the switch below never
                // builds an unfinished temple's offerings.
                if (menuTabItem.TryGetTab(ActionTabType.OmniOfferings, out MenuTabButton otb))
                {
                    otb.SetDisabledState(!((OmniTemple)target).hasFinishedBuilding);
                    if (!((OmniTemple)target).hasFinishedBuilding && menuTabItem.displayedTabType == ActionTabType.OmniOfferings)
                    {
                        SwitchToTab(ActionTabType.OmniConstruction);
                    }
                }

            }
            if (target.ShouldShowTab(ActionTabType.Upgrades))
            {
                TryShowTab(ActionTabType.Upgrades);
            }
            if (target.IsDeletable())
            {
                TryShowTab(ActionTabType.Delete);
            }

            // Without this, displayedTabType keeps whatever tab was selected before, even for a
            // different entity. Example: Inventory selected on one building stays selected when
            // another building that also has Inventory is shown.
            if (isFirstApperanceForEntity)
            {
                ActionTabType suggestedTabType = target.DefaultActionTabType();
                if (suggestedTabType != ActionTabType.None)
                {
                    menuTabItem.SetSelectedTab(suggestedTabType);
                }
            }
            isFirstApperanceForEntity = false;

            #endregion
            // HideMissingTabs hides every tab not recorded above, and ShowDefaultIfNecessary may
            // then change the selection. From this point on, displayedTabType decides what the
            // switch builds.
            menuTabItem.HideMissingTabs(tabsToDisplay);
            menuTabItem.ShowDefaultIfNecessary();

            if (layoutGroup.TryGetComponent<SingleSelectionManager>(out var selMan))
            {
                // only allow multi select when we are on the recipes page
                selMan.allowMultiSelection = menuTabItem.displayedTabType == ActionTabType.Recipes;
            }

            // assembling our elements
            switch (menuTabItem.displayedTabType)
            {
                // The replace button appears only when commands already exist; otherwise an idle
                // label takes its place. The add button is shown in both cases, and the clear
                // button goes after the task list.
                case ActionTabType.Tasks:
                    if (target is ItemAgent agent)
                    {
                        if (agent.commandBehaviors.Count > 0)
                        {
                            // add button for replacing the current task   
                            AddPanelSelectionButton(layoutGroup, TextDisplay.Text("ReplaceTask"), OnReplaceTaskSelected);
                        }
                        else
                        {
                            MenuUtility.GetMenuItem<LabelListItem>(Menu.Instance.labelListItemPrefab, layoutGroup.transform).label.text = TextDisplay.LabelForEntityAlert(EntityAlertType.AgentIsIdle);
                        }
                        AddPanelSelectionButton(layoutGroup, TextDisplay.Text("AddTask"), OnAddTaskSelected); // always add the ability to add a new task                                                             // if there are currently behaviors, we will present clear tasks option

                        Menu.Instance.workerTasksPanel.DisplayTasks(layoutGroup, agent);

                        if (agent.commandBehaviors.Count > 0)
                        {
                            AddPanelSelectionButton(layoutGroup, TextDisplay.Text("Clear"), OnClearTasksSelected);
                        }
                    }
                    break;
                case ActionTabType.Inventory:
                    AddInventoryDetails();
                    break;
                // A LabelStructure shows its name here, while other entities show it on the Misc
                // tab, so the name appears on only one tab. Rail carts also get their controls,
                // inventory and signal tag here.
                case ActionTabType.Configuration:
                    if (target is LabelStructure)
                    {
                        PropertyItem<string> assignedName = target.AssignedNameProperty();
                        if (assignedName != null)
                        {
                            TryShowName(assignedName, "Label");
                        }
                    }
                    if (target is Structure targetStructure)
                    {
                        AddTriggerGroup(targetStructure);
                        MenuUtility.ShowConfigGrid(layoutGroup.transform, targetStructure);
                    }
                    var rt = target as RailCart;
                    if (rt != null)
                    {
                        var group = Instantiate(buttonGroupPrefab, layoutGroup.transform).GetComponent<LayoutGroup>();
                        AddRailControlsButton(group, rt);
                        AddInventoryDetails();
                        MenuUtility.ShowRailCartSignalTag(layoutGroup.transform, rt);
                    }
                    break;
                // Creative mode adds a lock toggle for buildings. Some building and structure
                // types add an overlay button, and rotatable targets get one button per direction.
                case ActionTabType.Misc:
                    if (!(target is LabelStructure))
                    {
                        PropertyItem<string> assignedName = target.AssignedNameProperty();
                        if (assignedName != null)
                        {
                            TryShowName(assignedName, "Name");
                        }
                    }
                    Building editTarget = target as Building;
                    if (editTarget != null && GameManager.Instance.creativeMode)
                    {
                        AddToggleGroup("Locked", editTarget.isLocked, OnToggleLockPressed).iconImage.sprite = IconManager.Instance.locked;
                    }


                    Building bt = target as Building;
                    if (bt != null)
                    {

                        if (bt.type == BuildingType.Mine)
                        {
                            AddGenericButton("PlayerActionMiningOverlay", ShowMiningOverlay);
                        }
                    }

                    Structure st = target as Structure;
                    if (st != null)
                    {

                        if (st.type == StructureType.WaterConnector)
                        {
                            AddGenericButton("PlayerActionFluidPipeOverlay", ShowFluidOverlay);
                        }
                        else if (st.type == StructureType.SteamConnector)
                        {
                            AddGenericButton("PlayerActionSteamPipeOverlay", ShowSteamOverlay);
                        }

                        else if (st.type == StructureType.ManaConsumer)
                        {
                            AddGenericButton("PlayerActionManaPipeOverlay", ShowManaOverlay);
                        }
                        else if (st.type == StructureType.OmniConnector)
                        {
                            AddGenericButton("PlayerActionOmniPipeOverlay", ShowOmniOverlay);
                        }
                    }

                    if (target.IsRotatable())
                    {
                        // Both rotate buttons use the same localization key, and their labels are
                        // then overwritten: the second one gets the reverse action label.
                        AddGenericButton("PlayerActionObjectRotate", RotateClockwise).buttonText.text = TextDisplay.LabelForGameAction("PlayerActionObjectRotate");
                        AddGenericButton("PlayerActionObjectRotate", RotateCounterClockwise).buttonText.text = TextDisplay.LabelForGameAction("PlayerActionObjectRotateReverse");
                    }

                    AddGenericButton("PlayerActionHelp", ShowHelp);

                    break;
                // Each check is independent, so a target matching more than one type gets the
                // groups of all of them.
                case ActionTabType.Status:
                    if (target is Base b)
                    {
                        MenuUtility.DrawTownSpecialtyGroup(layoutGroup.transform, b);
                        MenuUtility.DrawLinkedTownBuildingsGroup(layoutGroup.transform, b);
                        MenuUtility.DrawHappinessSummaryGroup(layoutGroup.transform, b);
                        // add primary storage spec
                        AddToggleGroup("IsPrimaryStorage", b.isPrimaryStorage, OnPrimaryStoragePressed).iconImage.sprite = IconManager.Instance.baseBuilding;
                    }
                    // for house, add some population
                    if (target is House h)
                    {
                        StatusGroup levelStatusGroup = MenuUtility.AddStatusGroup(layoutGroup.transform);
                        MenuUtility.ShowHouseLevelInfo(levelStatusGroup, h);
                        MenuUtility.ShowHouseXpInfo(levelStatusGroup, h);

                        MenuUtility.ShowHousePopulationInfo(MenuUtility.AddStatusGroup(layoutGroup.transform), h);
                    }

                    if (target is PersonAgent)
                    {
                        var group = MenuUtility.AddStatusGroup(layoutGroup.transform);
                        var button = (GridItem)Menu.InstantiatedGridItem(Menu.Instance.selectionPanel.basicButtonPrefab, group, forDetails: false);
                        button.iconImage.sprite = IconManager.SpriteForItem(ItemType.Worker);
                        button.buttonText.text = TextDisplay.Text("Customize");
                        button.onSelectedDelegate = OnCustomizeWorkerSelected;
                        group.onSelectedDelegate = OnCustomizeWorkerSelected;
                    }

                    break;
                // With no assigned recipe, only the recipe selection button appears, and only if
                // the building allows it; otherwise the active recipes are listed with
                // ShowRecipeSelect as their callback. Trading posts skip the input slot group.
                // Worker and coin boost sections need the building to be unlocked, or the world to
                // be in editing mode.
                case ActionTabType.Production:
                    if (target is Building targetBuilding)
                    {
                        if (targetBuilding.currentlyAssignedRecipes.Count == 0)
                        {
                            if (targetBuilding.ShouldShowRecipeSelect())
                            {
                                StatusGroup recipeButtonGroup = MenuUtility.AddStatusGroup(layoutGroup.transform, "GuideCategoryRecipes");
                                AddRecipeSelectButton(recipeButtonGroup, targetBuilding);
                            }
                        }

                        else
                        {
                            MenuUtility.AddActiveRecipes(layoutGroup.transform, targetBuilding, ShowRecipeSelect);
                        }
                        if (targetBuilding.type != BuildingType.TradingPost)
                        {
                            MenuUtility.DrawSlotGroup(layoutGroup.transform, targetBuilding, SlotType.Input);
                        }
                        MenuUtility.DrawSlotGroup(layoutGroup.transform, targetBuilding, SlotType.Output);

                        if (targetBuilding.ShouldShowWorkUnits())
                        {
                            StatusGroup productionModifierStatusGroup = MenuUtility.AddStatusGroup(layoutGroup.transform, "Production");
                            productionModifierStatusGroup.headerText.text = TextDisplay.Text("Production") + " (" + TextDisplay.Text("Total") + ")";
                            GameObject instance = Instantiate(productionModifierRowPrefab, productionModifierStatusGroup.transform);
                            productionModifierRow = instance.GetComponent<ProductionModifierRow>();
                            productionModifierRow.FormatForBuildingWorkUnits(targetBuilding);
                            productionModifierRow.UpdateDisplay();
                        }

                        if (targetBuilding.isLocked == false || GameManager.isEditingWorld)
                        {

                            if (targetBuilding.canSupportWorkers)
                            {
                                AddWorkerBoostGroup(targetBuilding);
                            }



                        }
                        if (targetBuilding.isLocked == false || GameManager.isEditingWorld)
                        {
                            if (targetBuilding.progressValueYellowCoinBooster != null)
                            {
                                AddCoinBoostGroup(targetBuilding, targetBuilding.progressValueYellowCoinBooster);
                            }
                            if (targetBuilding.progressValueRedCoinBooster != null)
                            {
                                AddCoinBoostGroup(targetBuilding, targetBuilding.progressValueRedCoinBooster);
                            }
                            if (targetBuilding.progressValueBlueCoinBooster != null)
                            {
                                AddCoinBoostGroup(targetBuilding, targetBuilding.progressValueBlueCoinBooster);
                            }
                            if (targetBuilding.progressValuePurpleCoinBooster != null)
                            {
                                AddCoinBoostGroup(targetBuilding, targetBuilding.progressValuePurpleCoinBooster);
                            }
                        }

                        // Only boost item types for which the building returns a
                        // ProgressValueBooster get a section; the others are skipped.
                        foreach (ItemType boostItemType in Crafting.ItemsAndFiltersInFilter(ItemType.FilterLinkableBoosts))
                        {
                            if (targetBuilding.ProgressValueForElement(boostItemType) is ProgressValueBooster booster)
                            {
                                StatusGroup linkableBoostGroup = MenuUtility.AddStatusGroup(layoutGroup.transform);

                                // Takes the first booster slot designated for the booster's
                                // consumed item. If no slot matches, null is passed to
                                // AddChargeProgress.
                                ItemSlot boostSlot = null;
                                foreach (ItemSlot s in targetBuilding.slotInventory.itemSlotList.itemSlots)
                                {
                                    if (s.baseSlotType == SlotType.Booster && s.designatedItemType == booster.consumedItem)
                                    {
                                        boostSlot = s;
                                        break;
                                    }
                                }
                                GetExpandableAssignmentGroup(linkableBoostGroup, targetBuilding, booster);
                                ChargeProgressItem boost = MenuUtility.AddChargeProgress(booster, linkableBoostGroup, boostSlot);
                                boost.onHoverDelegate = boost.OnHoverConsumedItem;
                                StoreExpandableItem(booster.progressType, boost.gameObject);
                                ChargeProgressItem workProgress = MenuUtility.AddWorkUnitsProgress(booster, linkableBoostGroup);
                                StoreExpandableItem(booster.progressType, workProgress.gameObject);
                            }
                        }

                        // Buttons for recipes in the booster and upgrade categories are added
                        // after all the boost sections.
                        LoadOneOffButtonsForCategory(targetBuilding, RecipeCategory.ProductionBooster);
                        LoadOneOffButtonsForCategory(targetBuilding, RecipeCategory.ProductionUpgrade);
                    }
                    break;
                case ActionTabType.LinkedResources:
                    if (target is Building linkedResourcesBuilding)
                    {
                        // Only entries with a positive count that map to a natural resource are
                        // drawn; others are skipped, even though the group header has already been
                        // added.
                        if (linkedResourcesBuilding.linkedResources.Count() > 0)
                        {
                            StatusGroup linkedResourcesStatusGroup = MenuUtility.AddStatusGroup(layoutGroup.transform, "LinkedTo");
                            foreach (KeyValuePair<ItemType, int> kvp in linkedResourcesBuilding.linkedResources.items)
                            {
                                if (kvp.Value > 0)
                                {
                                    NaturalResource nat = Item.NaturalResourceFromItem(kvp.Key);
                                    if (nat != NaturalResource.None)
                                    {
                                        PlayerInventoryGridItem pigi = Menu.AddPlayerInventoryGridItem(linkedResourcesStatusGroup.gridGroup);
                                        pigi.LoadNaturalResource(nat, kvp.Value);
                                    }
                                }
                            }
                        }
                    }
                    break;
                case ActionTabType.WaterIntake:
                    if (target is Building waterBuilding)
                    {
                        if (Building.CanAbsorbWater(waterBuilding.type))
                        {
                            int numConnectedWater = waterBuilding.linkedResources.Count(ItemType.UtilityNearbyWater);
                            StatusGroup waterStatus = MenuUtility.AddStatusGroup(layoutGroup.transform);
                            KeyValueItem waterDetails = MenuUtility.AddKeyValueItem(waterStatus);
                            waterDetails.itemImage.sprite = IconManager.Instance.waterBlock;
                            waterDetails.keyLabel.text = TextDisplay.LabelForItem(ItemType.UtilityNearbyWater);
                            TextDisplay.SetFractionalIntWide(waterDetails.valueLabel, numConnectedWater, 40);
                            waterDetails.onHoverDelegate = ShowConnectedWaterTooltip;

                            // add a summary of the connected items
                            foreach (ItemSlot itemSlot in waterBuilding.slotInventory.itemSlotList.itemSlots)
                            {
                                if (itemSlot.designatedItemType == ItemType.Water && itemSlot.MatchesSlotFilter(SlotFilter.Deposit))
                                {
                                    // add a ProgressValue bar for each connected water to the waterDetails status group
                                    ChargeProgressItem waterProgress = MenuUtility.AddChargeProgress(waterBuilding.progressValueAbsorbWater, waterStatus, itemSlot);
                                    waterProgress.onHoverDelegate = waterProgress.OnHoverConsumedItem;
                                }
                            }
                        }
                    }
                    break;
                // A full build progress shows only the progress display; otherwise the build
                // recipe comes first. The completion button stays visible until the temple is
                // finished and is disabled until progress is full. Input slots are shown only
                // while progress is not full.
                case ActionTabType.OmniConstruction:
                    if (target is OmniTemple omniTemple)
                    {
                        if (omniTemple.buildProgress.IsFull())
                        {
                            MenuUtility.AddConstructionProgress(MenuUtility.AddStatusGroup(layoutGroup.transform).transform, omniTemple);
                        }
                        else
                        {
                            StatusGroup buildGroup = MenuUtility.AddStatusGroup(layoutGroup.transform, "GuideCategoryRecipes");
                            buildGroup.headerText.text = TextDisplay.LabelForRecipeType(RecipeType.ProgressOmniTempleBuild);
                            AddSingleRecipe(buildGroup.transform, RecipeType.ProgressOmniTempleBuild, omniTemple);
                            MenuUtility.AddConstructionProgress(buildGroup.transform, omniTemple);
                        }
                        if (omniTemple.hasFinishedBuilding == false)
                        {
                            ListButton lb = AddGenericButton(null, CompleteOmniTempleConstruction);
                            lb.buttonText.text = TextDisplay.LabelForRecipeType(RecipeType.CompleteOmniTempleConstruction);
                            lb.SetDisabledState(!omniTemple.buildProgress.IsFull());
                        }

                        if (omniTemple.buildProgress.IsFull() == false)
                        {
                            MenuUtility.DrawSlotGroup(layoutGroup.transform, omniTemple, SlotType.Input);
                        }
                    }
                    break;
                case ActionTabType.OmniOfferings:
                    if (target is OmniTemple omniTempleOfferings)
                    {
                        StatusGroup offeringGroup = MenuUtility.AddStatusGroup(layoutGroup.transform, "GuideCategoryRecipes");
                        offeringGroup.headerText.text = TextDisplay.LabelForRecipeType(RecipeType.OmniTempleConsumeRequestedItems);
                        AddSingleRecipe(offeringGroup.transform, RecipeType.OmniTempleConsumeRequestedItems, omniTempleOfferings);
                        MenuUtility.AddOfferingProgress(offeringGroup.transform, omniTempleOfferings);
                        MenuUtility.DrawSlotGroup(layoutGroup.transform, omniTempleOfferings, SlotType.Input);
                    }
                    break;
                case ActionTabType.Research:
                    AddGenericButton("PlayerActionResearchMenu", ShowResearch);
                    break;
                // The item source is either the target itself or the item source of a structure's
                // block. Grown sources show their resource slots. Mine outputs with a growSpeed of
                // zero or less also show resource slots; every other source shows its growth
                // instead.
                case ActionTabType.Farming:
                    ItemSource source = null;
                    if (target is ItemSource itemSource)
                    {
                        source = itemSource;
                    }
                    else if (target is Structure targetS)
                    {
                        source = targetS.block.itemSource;
                    }
                    if (source != null)
                    {

                        if (source.IsGrown())
                        {
                            MenuUtility.DrawSlotGroup(layoutGroup.transform, source, SlotType.Resource);
                        }

                        else if (source.item.MatchesFilterCache(ItemType.FilterMineOutput))
                        {
                            if (source.growSpeed <= 0f)
                            {
                                MenuUtility.DrawSlotGroup(layoutGroup.transform, source, SlotType.Resource);
                            }
                            else
                            {
                                MenuUtility.DrawItemSourceGrowth(layoutGroup.transform, source);
                            }

                        }
                        else
                        {
                            MenuUtility.DrawItemSourceGrowth(layoutGroup.transform, source);
                        }



                    }
                    if (target is FarmTile ft)
                    {
                        StatusGroup inputGroup = MenuUtility.AddStatusGroup(layoutGroup.transform);
                        MenuUtility.DrawItemSlot(inputGroup, ft, ft.waterSlot);
                        MenuUtility.DrawItemSlot(inputGroup, ft, ft.fertilizerSlot);
                    }
                    if (target is ItemSourceFish isf)
                    {
                        MenuUtility.DrawFishGrowth(layoutGroup.transform, isf);
                    }
                    if (source != null)
                    {
                        if (source is ItemSourceUnderground under)
                        {
                            if (under.pickaxeSlot != null)
                            {
                                MenuUtility.DrawItemSlot(MenuUtility.AddStatusGroup(layoutGroup.transform), under, under.pickaxeSlot);
                            }
                        }

                        if (source.localEarthManaAmount != null)
                        {
                            // The earth mana bar appears only when the source is linked to an
                            // earth shrine, holds mana above zero, or its block has an OmniPlanter
                            // structure.
                            if (source.isLinkedToEarthShrine
                            || source.localEarthManaAmount.currentValue > 0f
                            || source.block.HasDefaultStructureOfType(StructureType.OmniPlanter))
                            {
                                StatusGroup manaInfusionGroup = MenuUtility.AddStatusGroup(layoutGroup.transform, ItemType.UtilityRegenerateResources);
                                MenuUtility.AddChargeProgress(source.localEarthManaAmount, manaInfusionGroup, null);
                            }
                        }
                    }
                    break;
                case ActionTabType.Yield:
                    ItemSource yieldSource = null;
                    if (target is ItemSource isYield)
                    {
                        yieldSource = isYield;
                    }
                    // Unlike the Farming case this is not an else-if, so a target that is both an
                    // ItemSource and a Structure uses its block's item source.
                    if (target is Structure yieldTarget)
                    {
                        yieldSource = yieldTarget.block.itemSource;
                    }
                    if (yieldSource != null)
                    {
                        MenuUtility.ShowAffinity(layoutGroup.transform, yieldSource.block.Position.AsCoord);
                        MenuUtility.ShowYield(layoutGroup.transform, yieldSource);
                        FarmingAssessment fa = BlockManager.Instance.GetFarmAssessment(yieldSource.item, yieldSource.block.Position);
                        MenuUtility.ShowYieldCalculations(layoutGroup.transform, fa, MenuUtility.GetTooltipListItem);
                    }
                    break;
                case ActionTabType.Recipes:
                    if (target is Building recipesBuilding)
                    {
                        // Multi-selection was enabled above only for this tab, so the recipe list
                        // can hold several selections.
                        if (recipesBuilding.NumCraftableRecipes() > 0)
                        {
                            recipeSelectManager.ShowBuilding(recipesBuilding, layoutGroup);
                        }
                    }
                    break;
                case ActionTabType.MarketHappiness:
                    if (target is Market ttMh)
                    {
                        MenuUtility.ShowMarketLinkedHouses(layoutGroup.transform, ttMh);
                        MenuUtility.ShowMarketHappinessDetails(layoutGroup.transform, ttMh);
                    }

                    break;
                case ActionTabType.MarketConsumption:
                    if (target is Market ttMc)
                    {
                        MenuUtility.ShowMarketLinkedHouses(layoutGroup.transform, ttMc);
                        MenuUtility.ShowMarketConsumptionDetails(layoutGroup.transform, ttMc);

                    }
                    break;
                case ActionTabType.HouseHappiness:
                    if (target is House hh)
                    {
                        MenuUtility.ShowHouseHappinessInfo(layoutGroup.transform, hh);
                        StatusGroup happinessGroup = MenuUtility.AddStatusGroup(layoutGroup.transform);
                        happinessGroup.SetLayoutContainer(true);
                        foreach (ItemType factorCategory in Crafting.satisfactionCategories)
                        {
                            MenuUtility.AddSatisfactionCategory(happinessGroup, hh, factorCategory);
                        }
                    }

                    break;
                case ActionTabType.AddRailCars:
                    if (target is RailCart railCart)
                    {
                        LayoutGroup group = null;
                        foreach (ItemType con in Crafting.workerItemTypes)
                        {
                            // Only rail cart units that are not engines and are currently
                            // available get a button. The button group is created on the first
                            // match, so no empty group is added.
                            if (Item.IsRailCartUnit(con) && !ItemConveyor.IsTrainEngine(con) && UnlockManager.GetAvailability(EntityId.FromItemConveyor(con)) == BuildObjectAvailability.Available)
                            {
                                if (null == group)
                                {
                                    group = Instantiate(buttonGroupPrefab, layoutGroup.transform).GetComponent<LayoutGroup>();
                                }
                                AddOneOffButton(group, railCart, EntityId.FromItemConveyor(con));
                            }
                        }
                    }

                    break;
                case ActionTabType.LogicConnectionsInbound:
                    if (target is Structure ce && ce.logicStructure != null)
                    {
                        Menu.Instance.logicConnectionsPanel.displayedLogicStructure = ce.logicStructure;
                        // Headers are numbered from 1 in parentLinks order. Example: three parent
                        // links are labeled 1, 2 and 3.
                        int inboundLinkIndex = 0;
                        foreach (LogicLink connection in ce.logicStructure.parentLinks)
                        {
                            inboundLinkIndex++;
                            GameObject go = Instantiate(logicConnectionSummaryButtonPrefab, layoutGroup.transform);
                            go.transform.localScale = Vector3.one;
                            LogicConnectionGroupListItem lcgli = go.GetComponent<LogicConnectionGroupListItem>();
                            lcgli.ConfigureAsSource(connection);
                            lcgli.headerText.text = TextDisplay.LocalizedNumber(inboundLinkIndex);
                        }
                    }

                    break;
                case ActionTabType.LogicConnectionsOutbound:
                    if (target is Structure targetStructureLogic && targetStructureLogic.logicStructure != null)
                    {
                        Menu.Instance.logicConnectionsPanel.displayedLogicStructure = targetStructureLogic.logicStructure;
                        foreach (LogicLink l in targetStructureLogic.logicStructure.linkedStructures)
                        {
                            AddOutboundLink(l);
                        }
                        // add link creation button
                        var group = Instantiate(buttonGroupPrefab, layoutGroup.transform).GetComponent<LayoutGroup>();

                        AddPanelSelectionButton(group, TextDisplay.Text("Add"), OnAddLinkSelected);
                    }
                    break;
                case ActionTabType.Upgrades:
                    if (target is Building upgradeBuilding)
                    {
                        LoadOneOffButtonsForCategory(upgradeBuilding, RecipeCategory.Upgrade);
                    }
                    break;
                case ActionTabType.Delete:
                    if (targetToShow.IsDeletable())
                    {
                        ListButton listButton = AddGenericButton("Delete", OnDeleteTargetPressed);
                        // The delete button is colored red only when it has a background animator;
                        // otherwise it keeps the prefab's look.
                        if (null != listButton.backgroundAnimator)
                        {
                            listButton.backgroundAnimator.hideColor = Color.red;
                            listButton.buttonText.color = Color.white;
                        }
                    }
                    break;

            }
            // Only buildings can show the lock icon.
            if (target is Building targetBuilding2)
            {
                lockedIcon.enabled = targetBuilding2.isLocked;
            }
        }

        // A tab that produced no elements leaves layoutGroup inactive, so an empty layout group
        // isn't shown.
        layoutGroup.gameObject.SetActive(layoutGroup.transform.childCount > 0);

        // Runs on every call, so rows from a fresh build get the correct visibility from
        // expandedItems.
        UpdateExpandedItemsDisplay();
        UpdateTabIcons();
        UpdateHeader();

    }

    /// <summary>
    /// Only tabs that are active in the hierarchy are updated. The Yield icon follows the source's
    /// item, found the same way as in the Yield case, and the Configuration icon follows the
    /// entity. ShowTarget returns early for a null target, so target is set whenever this runs.
    /// </summary>
    void UpdateTabIcons()
    {
        if (menuTabItem.TryGetTab(ActionTabType.Yield, out MenuTabButton yieldButton))
        {

            if (yieldButton.gameObject.activeInHierarchy)
            {
                ItemSource yieldSource = null;
                if (target is ItemSource isYield)
                {
                    yieldSource = isYield;
                }
                else if (target is Structure yieldTarget)
                {
                    yieldSource = yieldTarget.block.itemSource;
                }
                if (yieldSource != null)
                {
                    yieldButton.iconImage.sprite = IconManager.SpriteForItemYield(yieldSource.item);
                }

            }
        }
        if (menuTabItem.TryGetTab(ActionTabType.Configuration, out MenuTabButton configButton))
        {
            if (configButton.gameObject.activeInHierarchy)
            {
                configButton.iconImage.sprite = IconManager.SpriteForEntity(target.AsEntityId());
            }
        }
    }
    /// <summary>
    /// Both task buttons hide the panel. They differ only in the preserveCommandsOnBehaviorAssign
    /// value they set: true when adding a task, false when replacing.
    /// </summary>
    public void OnAddTaskSelected(InteractiveMenuElement sender)
    {
        Hide();
        c.preserveCommandsOnBehaviorAssign = true;
    }
    public void OnReplaceTaskSelected(InteractiveMenuElement sender)
    {
        Hide();
        c.preserveCommandsOnBehaviorAssign = false;
    }
    /// <summary>
    /// After the commands are cleared, the rebuild shows the idle label in place of the replace and
    /// clear buttons.
    /// </summary>
    void OnClearTasksSelected(InteractiveMenuElement sender)
    {
        if (target is ItemAgent agent)
        {
            agent.ClearCommandBehavior();
            RedrawLayout();
        }
    }
    /// <summary>
    /// Before a link is added, the last child (the Add button group) is captured. The new link is
    /// read as the last entry of linkedStructures, its row is appended, and the Add group is moved
    /// back to the end. The method relies on layoutGroup having at least one child, which holds
    /// because the Add button that calls it is there. In directional navigation mode the new row is
    /// selected.
    /// </summary>
    public void OnAddLinkSelected(InteractiveMenuElement sender)
    {
        if (target is Structure structureTarget && structureTarget.logicStructure != null)
        {
            Transform ownTransform = layoutGroup.transform;
            Transform objToPutAtEnd = layoutGroup.transform.GetChild(ownTransform.childCount - 1);
            LogicStructure ownerStructure = structureTarget.logicStructure;
            ownerStructure.LinkStructure(null);
            LogicConnectionGroupListItem lcgli = AddOutboundLink(ownerStructure.linkedStructures[ownerStructure.linkedStructures.Count - 1]);
            objToPutAtEnd.SetAsLastSibling();
            if (c.userInput.menuNavigationMode == MenuNavigationMode.DirectionalNavigation)
            {
                c.SetSelectedMenuElement(lcgli.gameObject);
            }
        }
    }

    /// <summary>
    /// Only message types in the trigger category become buttons. Each button carries its message
    /// type in loadedObject for OnLogicMessageTriggered, and the group is created on the first
    /// trigger, so an entity without triggers adds nothing.
    /// </summary>
    void AddTriggerGroup(Structure s)
    {
        LayoutGroup group = null;
        if (Data.Instance.logicMessageTypes.TryGetValue(s.AsEntityId(), out List<LogicMessageType> triggers))
        {
            foreach (LogicMessageType lmt in triggers)
            {
                if (LogicLink.CategoryForMessage(lmt) == LogicMessageCategory.Trigger)
                {
                    if (null == group)
                    {
                        group = Instantiate(buttonGroupPrefab, layoutGroup.transform).GetComponent<LayoutGroup>();
                    }
                    AddPanelSelectionButton(group, TextDisplay.LabelForLogicMessage(lmt), OnLogicMessageTriggered, lmt);
                }
            }
        }
    }
    private void ShowConnectedWaterTooltip(InteractiveMenuElement sender)
    {
        Menu.Instance.ShowTooltip(TextDisplay.Text("TooltipNearbyWaterAbsorb"));
    }
    /// <summary>
    /// The header shows the link's position in linkedStructures, counted from 1. Example: the link
    /// at index 2 is labeled 3.
    /// </summary>
    LogicConnectionGroupListItem AddOutboundLink(LogicLink link)
    {
        GameObject go = Instantiate(logicConnectionSummaryButtonPrefab, layoutGroup.transform);
        go.transform.localScale = Vector3.one;
        LogicConnectionGroupListItem lcgli = go.GetComponent<LogicConnectionGroupListItem>();
        lcgli.ConfigureAsTarget(link);
        if (target is Structure s && s.logicStructure != null)
            lcgli.headerText.text = TextDisplay.LocalizedNumber(s.logicStructure.linkedStructures.IndexOf(link) + 1);

        return lcgli;
    }
    /// <summary>
    /// Same layout as a linkable boost section, but no booster slot is passed to the charge
    /// progress. Both progress rows are stored under the booster's progress type, so they follow
    /// the header's expanded state.
    /// </summary>
    void AddCoinBoostGroup(Building b, ProgressValueAdjustableBooster progressValue)
    {
        StatusGroup statusGroup = MenuUtility.AddStatusGroup(layoutGroup.transform);
        GetExpandableAssignmentGroup(statusGroup, b, progressValue);
        ChargeProgressItem boost = MenuUtility.AddChargeProgress(progressValue, statusGroup);
        boost.onHoverDelegate = boost.OnHoverConsumedItem;
        StoreExpandableItem(progressValue.progressType, boost.gameObject);
        ChargeProgressItem workProgress = MenuUtility.AddWorkUnitsProgress(progressValue, statusGroup);
        StoreExpandableItem(progressValue.progressType, workProgress.gameObject);
    }
    /// <summary>
    /// Toggles the row's category in expandedItems and applies it to every stored row of that
    /// category. Example: selecting a closed Worker row adds Worker, and its three rows become
    /// active; selecting it again removes Worker and hides them.
    /// </summary>
    void OnSelectedExpandableRow(InteractiveMenuElement sender)
    {
        if (sender is WorkerAssignmentButton wab && wab.progressValue != null)
        {
            ItemType expandedItemCategory = wab.progressValue.progressType;
            bool shouldExpand = !expandedItems.Contains(expandedItemCategory);
            if (shouldExpand)
            {
                expandedItems.Add(expandedItemCategory);
            }
            else
            {
                expandedItems.Remove(expandedItemCategory);
            }
            wab.DisplayExpandedState(shouldExpand);
            UpdateExpandedItemsDisplay();
        }
    }
    /// <summary>
    /// Categories with no list are skipped. Each stored object is active only while its category is
    /// in expandedItems.
    /// </summary>
    void UpdateExpandedItemsDisplay()
    {
        foreach (var itemCategoryValuePair in expandableSectionContents)
        {
            if (itemCategoryValuePair.Value != null)
            {
                bool activeValue = expandedItems.Contains(itemCategoryValuePair.Key);
                foreach (GameObject go in itemCategoryValuePair.Value)
                {
                    go.SetActive(activeValue);
                }
            }
        }
    }
    /// <summary>
    /// Pins the happiness details for building targets; other targets are ignored.
    /// </summary>
    void OnSelectedWorkUnitsGroup(InteractiveMenuElement sender)
    {
        if (target is Building targetBuilding)
        {
            targetBuilding.ShowHappinessDetailsPinned(sender);
        }

    }

    /// <summary>
    /// Shows an editable name item under the given header; a null or empty name is displayed as the
    /// "None" text.
    /// </summary>
    void TryShowName(PropertyItem<string> assignedName, string headerKey)
    {
        if (assignedName != null)
        {
            var nameStatusPanel = MenuUtility.AddStatusGroup(layoutGroup.transform, headerKey);
            nameStatusPanel.ResetGroup();
            var nameItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(Menu.Instance.selectionPanel.configurableLabelGridItemPrefab, nameStatusPanel, forDetails: false);
            // config prop, display name, is string
            nameItem.Load(new ConfigurableString(assignedName, "Name", true));
            if (string.IsNullOrEmpty(assignedName.value))
            {
                nameItem.buttonText.text = TextDisplay.Text("None");
            }
        }
    }

    void OnSelectedRecipeGroup(InteractiveMenuElement sender)
    {
    }
    /// <summary>
    /// A null button is ignored.
    /// </summary>
    static void UpdateAssignmentButton(WorkerAssignmentButton button)
    {
        if (null != button)
        {
            button.UpdateButtonDisplay();
        }
    }
    /// <summary>
    /// The button is always placed directly in layoutGroup with a localized label. The temple
    /// completion button passes a null key and sets its label afterwards.
    /// </summary>
    ListButton AddGenericButton(string localizationKey, InteractiveMenuElement.InteractiveMenuDelegate onSelected)
    {
        return AddPanelSelectionButton(layoutGroup, TextDisplay.Text(localizationKey), onSelected);
    }
    /// <summary>
    /// Each toggle gets its own button group. The callback is responsible for updating the toggle's
    /// look after a press.
    /// </summary>
    ToggleButton AddToggleGroup(string localizationKey, bool initialState, InteractiveMenuElement.InteractiveMenuDelegate onSelected)
    {
        var go = Instantiate(buttonGroupPrefab, layoutGroup.transform);
        LayoutGroup group = go.GetComponent<LayoutGroup>();
        ToggleButton toggle = MenuUtility.GetMenuItem<ToggleButton>(Menu.Instance.toggleButtonPrefab, group.transform);
        toggle.label.text = TextDisplay.Text(localizationKey);
        toggle.onSelectedDelegate = onSelected;
        toggle.UpdateDisplayForState(initialState);
        return toggle;
    }

    /// <summary>
    /// The checks are independent, so one target can add several parts. Example: a rail cart that
    /// is also a BehaviorTarget gets its fuel progress and then every slot group. Trading posts
    /// skip input slots, as on the Production tab. Inventory increase buttons come last.
    /// </summary>
    void AddInventoryDetails()
    {
        if (target is Building itemStorage)
        {
            if (itemStorage.itemFilter != null && itemStorage.IsFilterEditable())
            {
                MenuUtility.ShowItemFilter(layoutGroup.transform, itemStorage);
            }
        }
        if (target is ItemConveyor itemConveyor)
        {
            if (itemConveyor.itemFilter != null)
            {
                MenuUtility.ShowItemFilter(layoutGroup.transform, itemConveyor);
            }
        }
        if (target is RailCart rc)
        {
            MenuUtility.ShowRailCartFuelProgress(layoutGroup.transform, rc);
        }
        if (target is BehaviorTarget bt)
        {
            if (!(bt is Building bb) || bb.type != BuildingType.TradingPost)
            {
                MenuUtility.DrawSlotGroup(layoutGroup.transform, bt, SlotType.Input);
            }
            MenuUtility.DrawSlotGroup(layoutGroup.transform, bt, SlotType.Output);
            MenuUtility.DrawSlotGroup(layoutGroup.transform, bt, SlotType.Booster);
            MenuUtility.DrawSlotGroup(layoutGroup.transform, bt, SlotType.Storage);
            MenuUtility.DrawSlotGroup(layoutGroup.transform, bt, SlotType.Resource);
            MenuUtility.DrawSlotGroup(layoutGroup.transform, bt, SlotType.Utility);
            MenuUtility.DrawSlotGroup(layoutGroup.transform, bt, SlotType.WorkerTransport);
            MenuUtility.DrawSlotGroup(layoutGroup.transform, bt, SlotType.WorkerTransportDedicated);
            MenuUtility.DrawSlotGroup(layoutGroup.transform, bt, SlotType.Inactive);
        }
        if (target is Building tb)
        {
            LoadOneOffButtonsForCategory(tb, RecipeCategory.InventoryIncrease);
        }

    }
    /// <summary>
    /// Shared builder for list buttons. loadedObject lets a callback read a payload, such as the
    /// message type used by OnLogicMessageTriggered, and every button gets a LayoutElement giving
    /// it a minimum height.
    /// </summary>
    ListButton AddPanelSelectionButton(LayoutGroup parentGrid, string localizedLabel, InteractiveMenuElement.InteractiveMenuDelegate onSelected, object loadedObject = null)
    {
        ListButton listButton = MenuUtility.GetMenuItem<ListButton>(genericButtonPrefab, parentGrid.transform);
        listButton.buttonText.text = localizedLabel;
        listButton.onSelectedDelegate = onSelected;
        listButton.loadedObject = loadedObject;
        listButton.gameObject.AddComponent<LayoutElement>().minHeight = 36;
        return listButton;
    }
    /// <summary>
    /// The affordability errors listed first only show a message. A valid result spends the recipe,
    /// although SpendRecipe can still return a reason that is shown. Any other result is logged and
    /// shown. For every UpgradeButton sender the target's alert state is recalculated, and in every
    /// case the layout is redrawn through Menu.Instance.actionButtonPanel and the item tooltip is
    /// hidden.
    /// </summary>
    void OnCraftManuallyPressed(InteractiveMenuElement sender)
    {
        UpgradeButton upgradeButton = sender as UpgradeButton;
        if (upgradeButton != null)
        {
            if (upgradeButton.target == null)
            {
                Debug.LogError("Null building on manual craft button");
                return;
            }

            CraftResult result = upgradeButton.CanAffordRecipeResult();
            if (result == CraftResult.NotEnoughGold || result == CraftResult.NotEnoughHouses || result == CraftResult.NotEnoughHappiness || result == CraftResult.MissingBuildingItems || result == CraftResult.MissingPlayerItems)
            {
                Menu.ShowTimedMessage(TextDisplay.LabelForCraftError(result));

            }

            else if (result == CraftResult.Valid)
            {
                InvalidReason reason = upgradeButton.SpendRecipe();
                // Recorded even when SpendRecipe reports a reason, so the next default selection
                // may focus that booster's section.
                recentlyAddedBoosterSection = Building.ProgressTypeForUpgrade(upgradeButton.UpgradeRecipeType());
                if (reason != InvalidReason.None)
                {
                    Menu.ShowTimedMessage(TextDisplay.LabelForInvalidReason(reason));
                }
            }
            else
            {
                Debug.Log("invalid: " + result);
                Menu.ShowTimedMessage(TextDisplay.LabelForCraftError(result));
            }

            upgradeButton.target.CalcEntityAlertState();
        }

        Menu.Instance.actionButtonPanel.RedrawLayout();
        Menu.Instance.itemTooltipPanel.Hide();
    }

    void ShowRailCartSelect(InteractiveMenuElement sender)
    {
    }
    void ShowResearch(InteractiveMenuElement sender)
    {
        Menu.Instance.researchPanel.Show();

    }

    /// <summary>
    /// Only ListButtons carrying a LogicMessageType trigger anything. The message is sent with 0 as
    /// its second argument, and nothing happens when the structure has no logicStructure.
    /// </summary>
    void OnLogicMessageTriggered(InteractiveMenuElement sender)
    {
        if (sender is ListButton listButton)
        {
            if (listButton.loadedObject is LogicMessageType messageType)
            {
                if (target is Structure targetStructure)
                {
                    targetStructure.logicStructure?.ReceiveMessage(messageType, 0);
                }
            }
        }
    }
    /// <summary>
    /// Checks ShouldShowRecipeSelect again at press time, because the button may come from an older
    /// build.
    /// </summary>
    void ShowRecipeSelect(InteractiveMenuElement sender)
    {
        if (target is Building targetBuilding && targetBuilding.ShouldShowRecipeSelect())
        {
            Menu.Instance.recipeSelectPanel.ShowBuilding(targetBuilding);
        }
    }
    /// <summary>
    /// Reached only from the completion button, which stays disabled until build progress is full.
    /// </summary>
    void CompleteOmniTempleConstruction(InteractiveMenuElement sender)
    {
        if (target is OmniTemple omniTempleTarget)
        {
            omniTempleTarget.ApplyTrigger(RecipeType.CompleteOmniTempleConstruction);
        }
    }
    void StartMoveCursor(InteractiveMenuElement sender)
    {
    }
    void ShowHelp(InteractiveMenuElement sender)
    {
        Menu.Instance.guideMenu.ShowTarget(target);
    }
    void ShowMiningOverlay(InteractiveMenuElement sender)
    {
        Menu.Instance.SetTargetOverlayState(StructureOverlayLayer.Mining);
    }
    void ShowFluidOverlay(InteractiveMenuElement sender)
    {
        Menu.Instance.SetTargetOverlayState(StructureOverlayLayer.Water);
    }
    void ShowSteamOverlay(InteractiveMenuElement sender)
    {
        Menu.Instance.SetTargetOverlayState(StructureOverlayLayer.Steam);
    }
    void ShowManaOverlay(InteractiveMenuElement sender)
    {
        Menu.Instance.SetTargetOverlayState(StructureOverlayLayer.Mana);
    }
    /// <summary>
    /// Rotate(false) is used for clockwise and Rotate(true) for counter-clockwise; both play the
    /// same sound.
    /// </summary>
    void RotateClockwise(InteractiveMenuElement sender)
    {
        target.Rotate(false);
        SoundManager.PlayInterfaceSoundEffect(SoundEffectType.RotateCursor);
    }
    void RotateCounterClockwise(InteractiveMenuElement sender)
    {
        target.Rotate(true);
        SoundManager.PlayInterfaceSoundEffect(SoundEffectType.RotateCursor);
    }
    void ShowOmniOverlay(InteractiveMenuElement sender)
    {
        Menu.Instance.SetTargetOverlayState(StructureOverlayLayer.Omni);
    }
    /// <summary>
    /// The object is instantiated without a parent and then reparented, and its scale is reset to
    /// one.
    /// </summary>
    public SwitchControlsButton AddSwitchControlsButton(LayoutGroup parentGrid, LogicStructure switchable)
    {
        var obj = Instantiate(switchControlPrefab);
        obj.transform.SetParent(parentGrid.transform);
        obj.transform.localScale = Vector3.one; // for some reason it gets scaled by 1/3 in contructing the prefab and we have to reverse that trend when instantiating
        SwitchControlsButton switchButton = obj.GetComponent<SwitchControlsButton>();
        switchButton.LoadSwitch(switchable);
        return switchButton;
    }
    /// <summary>
    /// Built like the switch controls; the cart is assigned straight to the button.
    /// </summary>
    public RailControlsButton AddRailControlsButton(LayoutGroup parentGrid, RailCart cart)
    {
        var obj = Instantiate(railsControlPrefab);
        obj.transform.SetParent(parentGrid.transform);
        obj.transform.localScale = Vector3.one; // for some reason it gets scaled by 1/3 in contructing the prefab and we have to reverse that trend when instantiating
        RailControlsButton railControlButton = obj.GetComponent<RailControlsButton>();
        railControlButton.cart = cart;

        return railControlButton;
    }


    /// <summary>
    /// Shows only the first assigned recipe instance of the given type, with its label hidden; if
    /// none is assigned, nothing is added.
    /// </summary>
    void AddSingleRecipe(Transform targetTransform, RecipeType r, Building b)
    {
        foreach (RecipeInstance rt in b.currentlyAssignedRecipes)
        {
            if (rt.type == r)
            {
                GameObject genericRow = Instantiate(craftButtonPrefab, targetTransform);
                CraftButton ucb = genericRow.GetComponent<CraftButton>();
                ucb.LoadBuildingItem(b, rt);
                ucb.label.enabled = false;
                // this is a stupidly hacky way of doing this
                // but all the formatting gets messed up and it seems to be because
                // of hadoken generated recipe from resources being set to right alignment
                ucb.costGrid.grid.childAlignment = TextAnchor.MiddleLeft;
                return;
            }
        }
    }
    /// <summary>
    /// Goes through the recipe types the building type could have, keeps those available for this
    /// building and in the given category, and adds an upgrade button for each.
    /// </summary>
    void LoadOneOffButtonsForCategory(Building b, RecipeCategory category)
    {
        bool needParentGroup = false;
        LayoutGroup toAttachTo = null;
        foreach (var t in Crafting.PotentialRecipeTypesForBuilding(b.type))
        {
            if (Research.IsRecipeAvailableForBuilding(t, b) == BuildObjectAvailability.Available)
            {
                if (Crafting.GetRecipe(t).category == category)
                {
                    if (needParentGroup)
                    {
                        if (null == toAttachTo)
                        {
                            toAttachTo = Instantiate(buttonGroupPrefab, layoutGroup.transform).GetComponent<LayoutGroup>();
                        }
                        AddOneOffButton(toAttachTo, b, EntityId.FromRecipe(t));
                    }
                    else
                    {
                        AddOneOffButton(layoutGroup, b, EntityId.FromRecipe(t));
                    }
                }
            }
        }
    }
    /// <summary>
    /// Every one-off button is handled by OnCraftManuallyPressed.
    /// </summary>
    UpgradeButton AddOneOffButton(LayoutGroup parentGroup, BehaviorTarget bt, EntityId entityToLoad)
    {
        UpgradeButton ugb = Instantiate(upgradeButtonPrefab, parentGroup.transform).GetComponent<UpgradeButton>();
        ugb.LoadEntityTarget(bt, entityToLoad);
        ugb.onSelectedDelegate = OnCraftManuallyPressed;
        return ugb;
    }
    /// <summary>
    /// True only when the displayed target is a School building.
    /// </summary>
    public bool IsShowingResearch()
    {
        if (target != null)
        {
            if (target is Building tb)
            {
                if (tb.type == BuildingType.School)
                    return true;
            }
        }
        return false;
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
    /// <summary>
    /// Opens a popup whose Delete entry uses the same handler as the Delete tab button.
    /// </summary>
    private void OnMoreButtonPressed(InteractiveMenuElement sender)
    {
        Menu m = Menu.Instance;
        m.ShowPopupMenu().AddLabelButton(TextDisplay.Text("Delete"), null, OnDeleteTargetPressed);
    }
    /// <summary>
    /// Sets the flag rather than toggling it, so pressing again keeps it on. All other bases are
    /// then cleared so that only this base is primary storage.
    /// </summary>
    void OnPrimaryStoragePressed(InteractiveMenuElement sender)
    {
        if (target is Base targetBase)
        {
            targetBase.isPrimaryStorage = true;
            ToggleButton tb = sender as ToggleButton;
            if (tb != null)
            {
                tb.UpdateDisplayForState(targetBase.isPrimaryStorage);
            }
            BuildingManager.ClearPrimaryStorageBaseExcept(targetBase);
        }
    }
    /// <summary>
    /// Flips the lock and updates the toggle. While the world is being edited, a recipe-locked
    /// building also stores its current recipes as its initial ones. The rebuild is needed because
    /// the Production tab's boost sections depend on isLocked.
    /// </summary>
    void OnToggleLockPressed(InteractiveMenuElement sender)
    {
        if (target is Building targetBuilding)
        {
            targetBuilding.isLocked = !targetBuilding.isLocked;
            ToggleButton tb = sender as ToggleButton;
            if (tb != null)
            {
                tb.UpdateDisplayForState(targetBuilding.isLocked);
            }
            if (targetBuilding.isRecipeLocked && GameManager.isEditingWorld)
            {
                targetBuilding.StoreCurrentRecipesAsInitialAssigned();
            }
            RedrawLayout();
        }
    }
    /// <summary>
    /// Closes the popup opened by OnMoreButtonPressed, then hides the panel, which resets target.
    /// </summary>
    void OnDeleteTargetPressed(InteractiveMenuElement sender)
    {
        c.OnDeletePressed();
        Menu.Instance.HidePopupMenu();
        Hide();
    }
    public override Transform GetDefaultNavigationTransform()
    {
        return base.GetDefaultNavigationTransform();
    }
    /// <summary>
    /// Custom navigation applies only when the selected element is a direct child of layoutGroup;
    /// it then moves among siblings and scrolls the element into view. Elements nested inside
    /// status or button groups use the base navigation.
    /// </summary>
    public override void Navigate(MoveDirection moveDirection)
    {
        if (null != c.selectedMenuElement && null != layoutGroup && c.selectedMenuElement.transform.parent == layoutGroup.transform)
        {
            NavigationUtility.NavigateFromCurrent(moveDirection, false);
            MenuUtility.SnapToItem(c.selectedMenuElement.transform, scrollRect);
        }
        else
        {
            base.Navigate(moveDirection);
        }
    }

    /// <summary>
    /// The group's container is cached so SelectDefaultButtonFallback can focus it. The button
    /// opens recipe selection through ShowRecipeSelect.
    /// </summary>
    void AddRecipeSelectButton(StatusGroup recipeButtonGroup, Building b)
    {
        LayoutGroup statusLayoutGroup = recipeButtonGroup.GetComponent<LayoutGroup>();
        recipeGroupContainer = recipeButtonGroup.GetComponent<LayoutGroupContainer>();
        if (null != recipeGroupContainer)
        {
            recipeGroupContainer.onSelectedDelegate = OnSelectedRecipeGroup;
        }
        AddPanelSelectionButton(statusLayoutGroup, TextDisplay.Text("MenuFunctionSelectRecipe"), ShowRecipeSelect);
    }

    /// <summary>
    /// Priority for the default selection: the recipe selection group, then a newly bought booster
    /// section (used once), then the base fallback.
    /// </summary>
    public override void SelectDefaultButtonFallback()
    {
        if (null != recipeGroupContainer)
        {
            c.SetSelectedMenuElement(recipeGroupContainer.gameObject);
        }
        else if (null != recentlyAddedStatusGroup)
        {
            GameObject toSelect = recentlyAddedStatusGroup.gameObject;
            recentlyAddedStatusGroup = null; // we'll just clear this out now that we're here, should be right behind us now
            recentlyAddedBoosterSection = ItemType.None;
            c.SetSelectedMenuElement(toSelect);
        }
        else
        {
            base.SelectDefaultButtonFallback();
        }
    }
    void OnCustomizeWorkerSelected(InteractiveMenuElement sender)
    {
        if (target is PersonAgent agent)
        {
            Menu.Instance.workerCustomizationPanel.ShowForWorker(agent);
        }
    }

    /// <summary>
    /// Rebuilds only when the tab actually changed, but always returns true, so callers treat the
    /// tab input as handled.
    /// </summary>
    public override bool TryNavigateTab(int dir)
    {
        if (menuTabItem.TryNavigateTab(dir))
        {
            RedrawLayout();
        }
        return true;
    }
}
