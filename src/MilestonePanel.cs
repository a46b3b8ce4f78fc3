/*
 * Builds and refreshes the milestone panel's four groups: tech-level upgrade, population (housing)
 * upgrade, victory conditions and tutorial conditions. Each rebuild clears a group's grid and item
 * list, decides from game state whether the group is visible, and creates one prefab button per
 * requirement through AddMilestone. It then sets the group's completion display. Progress updates
 * re-run UpdateConditionsDisplay over the existing items without rebuilding. Confirm buttons
 * trigger the upgrade, victory or tutorial advance, and the expansion button toggles between a
 * narrow and a full-width layout.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MilestonePanel : MenuPanel
{
    public GameObject milestonePrefab;
    public MilestoneGroup techLevelGroup;
    public MilestoneGroup populationLevelGroup;
    public MilestoneGroup victoryConditionsGroup;
    public MilestoneGroup tutorialConditionsGroup;
    public ExpandButton expansionButton;

    /// <summary>
    /// This is true while the grids are hidden and the groups are narrowed. It starts false, so the
    /// first press compresses.
    /// </summary>
    bool isCompressed;

    void Awake()
    {
        // Selection handlers are assigned with =, replacing any existing one, while hover handlers
        // are appended with +=.
        techLevelGroup.confirmUpgradeButton.onSelectedDelegate = OnConfirmedCompletion;
        techLevelGroup.confirmUpgradeButton.onHoverDelegate += OnHoveredTechLevelUpgradeButton;

        populationLevelGroup.confirmUpgradeButton.onSelectedDelegate = OnConfirmedHousingUpgrade;
        populationLevelGroup.confirmUpgradeButton.onHoverDelegate += OnHoveredHousingLevelUpgradeButton;

        victoryConditionsGroup.confirmUpgradeButton.onSelectedDelegate = OnConfirmedVictory;
        victoryConditionsGroup.confirmUpgradeButton.onHoverDelegate += OnHoveredVictoryButton;

        tutorialConditionsGroup.confirmUpgradeButton.onSelectedDelegate = OnConfirmedTutorial;
        tutorialConditionsGroup.confirmUpgradeButton.onHoverDelegate += OnHoveredTutorialButton;

        expansionButton.onSelectedDelegate = OnExpansionButtonPressed;

        // The container hook is optional. Without a LayoutGroupContainer on this object, no
        // selection handler is attached here.
        if (TryGetComponent<LayoutGroupContainer>(out var layoutGroupContainer))
        {
            layoutGroupContainer.onSelectedDelegate = OnSelectedContainer;
        }
    }

    public override void Show()
    {
        // While a trailer is being captured, the panel is neither rebuilt nor shown.
        if (DebugCommands.isCapturingTrailer) { return; }

        // Rebuilding before base.Show makes the groups' contents and visibility current by the
        // time the panel appears.
        Rebuild();
        base.Show();

        // Each show re-pins the panel to its parent's top-left corner, 10 units right and 176
        // units down.
        var rect = (RectTransform)transform;
        // Set anchors to the new position
        rect.anchorMin = new Vector2(0, 1);
        rect.anchorMax = new Vector2(0, 1);

        // Set the anchored position
        rect.anchoredPosition = new Vector2(10, -176);
    }

    void OnSelectedContainer(InteractiveMenuElement sender)
    {
        // Selection passes to the first child, in hierarchy order, that accepts cursor navigation,
        // skipping the expansion button. If none does, the default-in-list navigation is used.
        foreach (Transform child in transform)
        {
            if (child.gameObject == expansionButton.gameObject) { continue; }
            if (child.TryGetComponent<InteractiveMenuElement>(out InteractiveMenuElement childElement) &&
                childElement.AcceptsCursorNavigation())
            {
                c.SetSelectedMenuElement(childElement.gameObject);
                return;
            }
        }
        NavigationUtility.NavigateToDefaultInList(transform);
    }

    public void Rebuild()
    {
        RebuildTechMilestones();
        RebuildPopulationLevel();
        RebuildVictoryConditions();
        RebuildTutorialConditions();
    }

    public void RebuildPopulationLevel()
    {
        // Grid children and the item list are cleared together so that UpdateConditionsDisplay
        // never walks buttons left from an earlier build.
        Menu.ClearGrid(populationLevelGroup.milestoneGrid);
        populationLevelGroup.milestoneItems.Clear();
        LoadHappiness();
    }

    public void RebuildTutorialConditions()
    {
        Menu.ClearGrid(tutorialConditionsGroup.milestoneGrid);
        tutorialConditionsGroup.milestoneItems.Clear();
        LoadTutorialConditions();
    }

    public void RebuildVictoryConditions()
    {
        Menu.ClearGrid(victoryConditionsGroup.milestoneGrid);
        victoryConditionsGroup.milestoneItems.Clear();
        LoadVictoryConditions();
    }

    public void RebuildTechMilestones()
    {
        Menu.ClearGrid(techLevelGroup.milestoneGrid);
        techLevelGroup.milestoneItems.Clear();
        LoadTechMilestones();
    }

    public void UpdatePopulationProgressDisplay()
    {
        UpdateConditionsDisplay(populationLevelGroup);
    }

    /// <summary>
    /// Population progress is not refreshed here; UpdatePopulationProgressDisplay handles it
    /// separately.
    /// </summary>
    public void UpdateAllConditionProgressDisplays()
    {
        UpdateConditionsDisplay(techLevelGroup);
        UpdateConditionsDisplay(victoryConditionsGroup);
        UpdateConditionsDisplay(tutorialConditionsGroup);
    }

    public void UpdateConditionsDisplay(MilestoneGroup targetGroup)
    {
        // A null list means the group's Awake has not run yet.
        if (targetGroup.milestoneItems == null) { return; }

        // allMet needs at least one item carrying a Requirement, and every such requirement must
        // be met. A group with no items, or whose items hold no Requirement, reports incomplete.
        // For example, two requirements with one met give true && false, which is false.
        bool foundUnmetConditions = false;
        bool foundMetConditions = true;
        foreach (var li in targetGroup.milestoneItems)
        {
            li.UpdateDisplay();

            var requirement = li.loadedObject as Requirement;
            if (requirement != null)
            {
                foundUnmetConditions = true;
                foundMetConditions &= requirement.IsMet();
            }
        }
        bool allMet = foundUnmetConditions && foundMetConditions;
        targetGroup.UpdateCompletionStateDisplay(allMet);
    }

    void LoadHappiness()
    {
        // The group shows only below the last level. If Crafting.maxPopulationLevel were 4, the
        // cutoff would be 3, so 0, 1 or 2 levels gained show the group and 3 hides it. The index
        // must also fall inside housingLevelConditions.
        int maxPopulationLevel = Crafting.maxPopulationLevel - 1;
        var populationLevel = GameManager.Instance.numPopulationLevelsGained;

        if (populationLevel < Data.Instance.housingLevelConditions.Count &&
           populationLevel < maxPopulationLevel)
        {
            populationLevelGroup.gameObject.SetActive(true);

            VictoryConditions populationLevelConditions = Data.Instance.housingLevelConditions[populationLevel];
            // Only the happiness requirement is listed for a population upgrade, and a null one
            // leaves the grid empty.
            if (populationLevelConditions.happinessRequirement != null)
            {
                AddMilestone(populationLevelConditions.happinessRequirement, populationLevelGroup);
            }

            UpdateConditionsDisplay(populationLevelGroup);

            // The label shows gm.numPopulationLevelsGained plus two, so with none gained it reads
            // 2.
            TextDisplay.SetLocalizedNumber(populationLevelGroup.upgradeLabel, gm.numPopulationLevelsGained + 2);
        }
        else
        {
            populationLevelGroup.gameObject.SetActive(false);
        }
    }

    void LoadTechMilestones()
    {
        // The cutoff matches population: the index must be below both the condition list count and
        // Crafting.maxTechLevel - 1.
        int maxTechLevel = Crafting.maxTechLevel - 1;
        var techLevel = GameManager.Instance.numTechLevelsGained;

        if (techLevel < Data.Instance.techLevelConditions.Count &&
           techLevel < maxTechLevel)
        {
            techLevelGroup.gameObject.SetActive(true);
            techLevelGroup.milestoneTargetImage.sprite = IconManager.Instance.techLevel;

            VictoryConditions techLevelConditions = Data.Instance.techLevelConditions[techLevel];
            // A tech upgrade lists only production counts, unlike LoadConditions, which adds every
            // requirement kind.
            if (techLevelConditions.requiredProductionCounts != null)
            {
                foreach (var requiredProductionCount in techLevelConditions.requiredProductionCounts)
                {
                    AddMilestone(requiredProductionCount, techLevelGroup);
                }
            }

            UpdateConditionsDisplay(techLevelGroup);

            TextDisplay.SetLocalizedNumber(techLevelGroup.upgradeLabel, gm.numTechLevelsGained + 2);
        }
        else
        {
            techLevelGroup.gameObject.SetActive(false);
        }
    }

    void LoadTutorialConditions()
    {
        // Without a TutorialManager the group is hidden and no items are created.
        if (TutorialManager.Instance == null)
        {
            tutorialConditionsGroup.gameObject.SetActive(false);
            return;
        }
        var newVictoryConditions = TutorialManager.Instance.CurrentTutorialConditions();
        // The group appears only when four things hold: a tutorial is running, its current
        // conditions have a requirement, the tutorial panel is closed, and the assess countdown
        // has reached zero. Otherwise it is hidden with an empty grid.
        if (newVictoryConditions != null && newVictoryConditions.hasAnyRequirement &&
            TutorialManager.IsRunningTutorial &&
            !Menu.Instance.tutorialPanel.IsVisible() &&
            GameManager.Instance.tutorialAssessCountdown <= 0f)
        {
            tutorialConditionsGroup.gameObject.SetActive(true);
            tutorialConditionsGroup.milestoneTargetImage.sprite = IconManager.Instance.tutorial;

            LoadConditions(newVictoryConditions, tutorialConditionsGroup);

            // Handlers are set after LoadConditions so that every created button opens the
            // tutorial panel when selected.
            foreach (var li in tutorialConditionsGroup.milestoneItems)
            {
                li.onSelectedDelegate = ShowTutorial;
            }

            UpdateConditionsDisplay(tutorialConditionsGroup);
        }
        else
        {
            tutorialConditionsGroup.gameObject.SetActive(false);
        }
    }

    void ShowTutorial(InteractiveMenuElement sender)
    {
        var m = Menu.Instance;
        m.tutorialPanel.Show();
    }

    void LoadVictoryConditions()
    {
        // Victory conditions are hidden once victory is achieved and while a tutorial runs.
        if (!gm.hasAchievedVictory && gm.victoryConditions.hasAnyRequirement &&
            !TutorialManager.IsRunningTutorial)
        {
            victoryConditionsGroup.gameObject.SetActive(true);
            victoryConditionsGroup.milestoneTargetImage.sprite = IconManager.Instance.star;

            LoadConditions(gm.victoryConditions, victoryConditionsGroup);
            UpdateConditionsDisplay(victoryConditionsGroup);
        }
        else
        {
            victoryConditionsGroup.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Adds one button per entry of each requirement list in a fixed order: production counts, item
    /// sales, owned items, buildings, workers, flags and counts. The single base-level, happiness
    /// and tech-level requirements follow. Null lists are skipped.
    /// </summary>
    void LoadConditions(VictoryConditions conditions, MilestoneGroup targetGroup)
    {
        if (conditions.requiredProductionCounts != null)
        {
            foreach (var requiredProductionCount in conditions.requiredProductionCounts)
            {
                AddMilestone(requiredProductionCount, targetGroup);
            }
        }

        if (conditions.requiredItemSales != null)
        {
            foreach (var requiredItemSale in conditions.requiredItemSales)
            {
                AddMilestone(requiredItemSale, targetGroup);
            }
        }

        if (conditions.requiredOwnedItems != null)
        {
            foreach (var requiredOwnedItem in conditions.requiredOwnedItems)
            {
                AddMilestone(requiredOwnedItem, targetGroup);
            }
        }

        if (conditions.requiredBuildings != null)
        {
            foreach (var requiredBuilding in conditions.requiredBuildings)
            {
                AddMilestone(requiredBuilding, targetGroup);
            }
        }

        if (conditions.requiredWorkers != null)
        {
            foreach (var requiredWorker in conditions.requiredWorkers)
            {
                AddMilestone(requiredWorker, targetGroup);
            }
        }

        if (conditions.requiredFlags != null)
        {
            foreach (var requiredFlag in conditions.requiredFlags)
            {
                AddMilestone(requiredFlag, targetGroup);
            }
        }

        if (conditions.requiredCounts != null)
        {
            foreach (var requiredTrigger in conditions.requiredCounts)
            {
                AddMilestone(requiredTrigger, targetGroup);
            }
        }

        if (conditions.minBaseLevels != null)
        {
            AddMilestone(conditions.minBaseLevels, targetGroup);
        }

        // These two need no null check because AddMilestone returns on a null requirement.
        AddMilestone(conditions.happinessRequirement, targetGroup);
        AddMilestone(conditions.techLevelRequirement, targetGroup);
    }

    void AddMilestone(Requirement req, MilestoneGroup targetGroup)
    {
        if (req == null) { return; }

        // The item is created under the group's grid, and its local scale is forced to one
        // whatever the prefab's scale.
        GameObject milestoneObject = Instantiate(milestonePrefab, targetGroup.milestoneGrid.transform);
        milestoneObject.transform.localScale = Vector3.one;

        var milestoneListItem = milestoneObject.GetComponent<VictoryConditionListButton>();
        targetGroup.milestoneItems.Add(milestoneListItem);

        // Moves from an item go to its group's MoveController, so navigation stays inside the
        // group and can reach its confirm button.
        milestoneListItem.onMoveDelegate = targetGroup.MoveController;
        milestoneListItem.showTooltip = true;
        milestoneListItem.LoadRequirement(req);
        milestoneListItem.mainLabel.text = string.Empty;  // don't show a description label

        // Tutorial items take their hover text from the tutorial state current at build time. It
        // changes only when the tutorial group is rebuilt.
        if (targetGroup == tutorialConditionsGroup && TutorialManager.Instance != null)
        {
            milestoneListItem.defaultHoverText = TextDisplay.HeaderLabelForTutorialState(TutorialManager.Instance.currentState);
        }
    }

#region -- event handling

    void OnHoveredVictoryButton(InteractiveMenuElement sender)
    {
        Menu.Instance.ShowTooltip(TextDisplay.Text("VictoryConditions"));
    }

    void OnHoveredTechLevelUpgradeButton(InteractiveMenuElement sender)
    {
        Menu.Instance.itemTooltipPanel.ShowItem(ItemType.UtilityTechLevel);
    }

    void OnHoveredHousingLevelUpgradeButton(InteractiveMenuElement sender)
    {
        Menu.Instance.itemTooltipPanel.ShowItem(ItemType.UtilityPopulationLevel);
    }

    void OnConfirmedHousingUpgrade(InteractiveMenuElement sender)
    {
        TestCursorReset();
        // The cursor is reset before the upgrade call runs.
        GameManager.Instance.UpgradeHousingLevel();
    }

    void OnConfirmedCompletion(InteractiveMenuElement sender)
    {
        TestCursorReset();
        GameManager.Instance.UpgradeTechLevel();
    }

    void OnConfirmedTutorial(InteractiveMenuElement sender)
    {
        TestCursorReset();
        Menu.Instance.tutorialPanel.OnAdvancePressed(sender);
        // Rebuilding after the advance makes the items match the tutorial's new conditions.
        RebuildTutorialConditions();
    }

    /// <summary>
    /// Only directional navigation mode triggers the revert; in any other mode nothing changes.
    /// </summary>
    void TestCursorReset()
    {
        // Reset cursor or it will be lost and never return
        if (c.userInput.menuNavigationMode == MenuNavigationMode.DirectionalNavigation)
        {
            c.RevertToSelect();
        }
    }

    void OnHoveredTutorialButton(InteractiveMenuElement sender)
    {
        var m = Menu.Instance;
        m.ShowTooltip(TextDisplay.Text("Tutorial"));
    }

    void OnConfirmedVictory(InteractiveMenuElement sender)
    {
        TestCursorReset();
        GameManager.Instance.TryConfirmVictory();
        // The group is rebuilt after the attempt, and LoadVictoryConditions hides it once victory
        // is achieved.
        RebuildVictoryConditions();
    }

    public void OnExpansionButtonPressed(InteractiveMenuElement sender)
    {
        // Compressing hides all four grids and narrows the groups and the expansion button to 46.
        // Expanding restores the grids at 233.
        isCompressed = !isCompressed;

        populationLevelGroup.milestoneGrid.gameObject.SetActive(!isCompressed);
        techLevelGroup.milestoneGrid.gameObject.SetActive(!isCompressed);
        victoryConditionsGroup.milestoneGrid.gameObject.SetActive(!isCompressed);
        tutorialConditionsGroup.milestoneGrid.gameObject.SetActive(!isCompressed);

        // Set the width
        var width = isCompressed ? 46 : 233;
        expansionButton.GetComponent<RectTransform>().SetWidth(width);
        populationLevelGroup.GetComponent<RectTransform>().SetWidth(width);
        techLevelGroup.GetComponent<RectTransform>().SetWidth(width);
        victoryConditionsGroup.GetComponent<RectTransform>().SetWidth(width);
        tutorialConditionsGroup.GetComponent<RectTransform>().SetWidth(width);
        expansionButton.DisplayExpandedState(!isCompressed);
    }

    public override bool SelectPanelOnNavigateInto()
    {
        // This returns true unconditionally.
        return true;
    }

    public override void SelectDefaultButtonFallback()
    {
        c.SetSelectedMenuElement(gameObject);
    }

    public override bool TryNavigateTab(int dir)
    {
        var m = Menu.Instance;
        // A tab value of 1 jumps to the build action panel and -1 to the inventory panel. Any
        // other value does nothing, yet true is returned in every case.
        if (dir == 1)
        {
            m.JumpIntoBackgroundMenu(m.buildActionPanel);
        }
        else if (dir == -1)
        {
            m.JumpIntoBackgroundMenu(m.inventoryPanel);
        }
        return true;
    }

#endregion
}
