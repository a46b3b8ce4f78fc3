/*
 * A two-tab panel listing either the game's victory conditions or the conditions for the tech
 * levels not yet reached. Tab selection sets displayMode and marks the layout stale, then calls
 * Show. Show rebuilds the rows only when the layout is stale, which happens on first show, on a
 * tab change, or when the game's conditions object differs from the one displayed. It then
 * refreshes every counter through UpdateDisplay. UpdateDisplay also runs whenever the panel is
 * minimized or restored, hiding headings and row labels and centering counters while minimized.
 * Rows are VictoryConditionListButtons created through GetListButton, with spacer labels as group
 * headings.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class VictoryConditionsPanel : MenuListPanel
{
    /// <summary>
    /// isLayoutStale is set by tab selection, by the first Show, and by a change of conditions
    /// object, and is cleared by RebuildLayout. isDisplayStale is set by RebuildLayout and cleared
    /// by UpdateDisplay.
    /// </summary>
    public bool isLayoutStale = false;
    public bool isDisplayStale = false;

    public VictoryConditionListButton happinessListItem;
    public List<VictoryConditionListButton> requiredBuildings;
    public List<VictoryConditionListButton> requiredItems;
    /// <summary>
    /// The conditions the current rows were built from; Show compares this with GameManager's
    /// current value to decide on a rebuild.
    /// </summary>
    public VictoryConditions displayedConditions;
    /// <summary>
    /// Starts at None; Show turns None into VictoryConditions, so the first display opens on that
    /// tab.
    /// </summary>
    VictoryConditionsMode displayMode;

    public InteractiveMenuElement victoryConditionsButton;
    public InteractiveMenuElement techLevelsButton;
    public TextMeshProUGUI victoryConditionsLabel;
    public TextMeshProUGUI techLevelsLabel;    

    protected override void Awake()
    {
        // Minimizing or restoring the panel re-runs UpdateDisplay, so label visibility and counter
        // alignment follow the minimized state.
        onMinimizedStateChanged += UpdateDisplay;

        victoryConditionsButton.onSelectedDelegate += OnSelectedVictoryConditions;
        techLevelsButton.onSelectedDelegate += OnSelectedTechLevels;
        base.Awake();
    }

    public void OnSelectedVictoryConditions(InteractiveMenuElement sender)
    {
        // Rows differ per tab, so the layout is marked stale and Show performs the rebuild.
        displayMode = VictoryConditionsMode.VictoryConditions;
        isLayoutStale = true;
        Show();
    }

    public void OnSelectedTechLevels(InteractiveMenuElement sender)
    {
        displayMode = VictoryConditionsMode.TechLevels;
        isLayoutStale = true;
        Show();
    }

    public override void Show()
    {
        if(displayMode == VictoryConditionsMode.None)
            displayMode = VictoryConditionsMode.VictoryConditions;

        // Exactly one tab button is marked selected, matching the current mode.
        victoryConditionsButton.SetSelectionState(displayMode == VictoryConditionsMode.VictoryConditions);
        techLevelsButton.SetSelectionState(displayMode == VictoryConditionsMode.TechLevels);

        // On the first Show the row list does not exist yet, so it is created and a full build is
        // forced.
        if (listItems == null)
        {
            listItems = new List<InteractiveMenuElement>();
            isLayoutStale = true;
        }

        var conditions = GameManager.Instance.victoryConditions;
        if(displayedConditions != conditions)
        {
            // The stored reference is updated here, so the next Show with the same conditions
            // skips the rebuild.
            isLayoutStale = true;
            displayedConditions = conditions;
        }

        if (isLayoutStale)
        {
            // The grid and the row list are both cleared before rebuilding, so old rows are not
            // kept alongside new ones.
            Menu.ClearGrid(listItemGrid);
            listItems.Clear();
            RebuildLayout();
        }

        // Counters are refreshed on every Show, even when no rebuild happened, because progress
        // changes while the panel is closed.
        UpdateDisplay();

        victoryConditionsLabel.text = TextDisplay.Text("VictoryConditions");
        
        techLevelsLabel.text = TextDisplay.Text("TechLevel");
       
        // The tutorial is told the victory menu was shown and the build panel recalculates its
        // highlights before base.Show runs.
        TutorialManager.Instance.OnFinishedVictoryMenuDisplay();
        Menu.Instance.buildActionPanel.CalcTutorialHighlightState();
        base.Show();
    }

    /// <summary>
    /// Adds rows in this fixed order: tech level, happiness, base level, buildings, workers, owned
    /// items, produced items, sold items. When includeSpacers is set, each present group gets its
    /// heading first. Entries whose target is zero or less are skipped, but the heading is still
    /// added, so a base-level requirement of 0 leaves a heading with no row. Tech-level and
    /// happiness rows are added whenever they are non-null. The cast assumes the panel's list
    /// button prefab is a VictoryConditionListButton.
    /// </summary>
    void RebuildLayout(VictoryConditions v, bool includeSpacers)
    {
        if (v.techLevelRequirement != null)
        {
            if (includeSpacers)
            {
                AddSpacer(TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.VictoryConditionTechLevel));
            }
            ((VictoryConditionListButton)GetListButton()).LoadRequirement(v.techLevelRequirement);
        }

        if (v.happinessRequirement != null)
        {
            if (includeSpacers)
            {
                AddSpacer(TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.VictoryConditionHappiness));
            }
            ((VictoryConditionListButton)GetListButton()).LoadRequirement(v.happinessRequirement);
        }

        if (v.minBaseLevels != null)
        {
            if (includeSpacers)
            {
                AddSpacer(TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.VictoryConditionBaseLevel));
            }
            RequiredMinBaseLevel baseLevelRequirement = v.minBaseLevels;
            if (baseLevelRequirement.requiredLevel > 0)
            {
                ((VictoryConditionListButton)GetListButton()).LoadRequirement(baseLevelRequirement);
            }
        }

        if (v.requiredBuildings != null)
        {

            if (includeSpacers)
            {
                AddSpacer(TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.VictoryConditionBuildingCount));
            }
            foreach (var req in v.requiredBuildings)
            {
                if (req.numBuildingsRequired > 0)
                {
                    ((VictoryConditionListButton)GetListButton()).LoadRequirement(req);
                }
            }
        }

        if (v.requiredWorkers != null)
        {
            if (includeSpacers)
            {
                AddSpacer(TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.VictoryConditionWorkerCount));
            }
            foreach (var req in v.requiredWorkers)
            {
                if (req.numRequired > 0)
                {
                    ((VictoryConditionListButton)GetListButton()).LoadRequirement(req);
                }
            }
        }
        if (v.requiredOwnedItems != null)
        {
            if (includeSpacers)
            {
                AddSpacer(TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.VictoryConditionItemCountOwned));
            }
            foreach (var req in v.requiredOwnedItems)
            {
                if (req.count > 0)
                {
                    ((VictoryConditionListButton)GetListButton()).LoadRequirement(req);
                }
            }
        }
        if (v.requiredProductionCounts != null)
        {
            if (includeSpacers)
            {
                AddSpacer(TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.VictoryConditionItemCountProduced));
            }
            foreach (var req in v.requiredProductionCounts)
            {
                if (req.count > 0)
                {
                    ((VictoryConditionListButton)GetListButton()).LoadRequirement(req);
                }
            }
        }
        if (v.requiredItemSales != null)
        {
            if (includeSpacers)
            {
                AddSpacer(TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.VictoryConditionItemCountSold));
            }
            foreach (var req in v.requiredItemSales)
            {
                if (req.count > 0)
                {
                    ((VictoryConditionListButton)GetListButton()).LoadRequirement(req);
                }
            }
        }
    }

    void RebuildLayout()
    {
        // The tech-level tab lists, for each index from numTechLevelsGained up to but not
        // including Crafting.maxTechLevel - 1, a heading followed by that level's conditions. For
        // example, with 2 levels gained and maxTechLevel 5, indices 2 and 3 are listed. Their
        // headings are built from 4 and 5 via i+2.
        if (displayMode == VictoryConditionsMode.TechLevels)
        {
            // include all tech levels, but only for tech levels we havent reached
            for (int i = 0; i < Data.Instance.techLevelConditions.Count; i++)
            {
                int maxTechLevel = Crafting.maxTechLevel-1;
                if (i >= MenuPanel.gm.numTechLevelsGained && i < maxTechLevel)
                {
                    var conditions = Data.Instance.techLevelConditions[i];

                    // this (i+2) is a bit dodgy, but we'll just rely on the fact that Localization.LocalizedNumber 
                    // knows how to interpret and convert zero based indices.
                    AddSpacer(TextDisplay.FormattedKeyValue("TechLevel", TextDisplay.LocalizedNumber(i+2, true)));

                    // Per-group headings are turned off here because each tech level already has
                    // its own heading.
                    RebuildLayout(conditions, false);
                }
            }
        } else if (displayMode == VictoryConditionsMode.VictoryConditions)
        {
            RebuildLayout(GameManager.Instance.victoryConditions, true);
        }

        // After a rebuild the layout is current but the new rows hold no progress yet, which the
        // following UpdateDisplay call in Show supplies.
        isLayoutStale = false;
        isDisplayStale = true;
    }

    /// <summary>
    /// Does nothing before the first Show has created the list. For each row it matches the loaded
    /// requirement type and pushes live progress into the counter. Unlike the row's own
    /// UpdateDisplay, produced, sold and owned counts are not capped at their target here.
    /// Happiness reads GameManager's happinessProvided directly. Rows of other kinds are left
    /// untouched. Spacers are hidden while the panel is minimized.
    /// </summary>
    public void UpdateDisplay()
    {
        if (listItems == null)
            return;

        foreach(var ele in listItems)
        {
            VictoryConditionListButton rqBtn = ele as VictoryConditionListButton;
            if(rqBtn != null)
            {
                var happinessReq = rqBtn.loadedObject as RequiredMinHappiness;
                if (happinessReq != null)
                {
                    UpdateCounter(rqBtn, MenuPanel.gm.happinessProvided, happinessReq.requiredValue);
                    continue;
                }

                RequiredMinBuildingCount building = rqBtn.loadedObject as RequiredMinBuildingCount;
                if (building != null)
                {
                    UpdateCounter(rqBtn, building.CurrentCount(), building.numBuildingsRequired);
                    continue;
                }

                RequiredPlayerInventory inv = rqBtn.loadedObject as RequiredPlayerInventory;
                if (inv != null)
                {
                    UpdateCounter(rqBtn, inv.CurrentCount(), inv.count);
                    continue;
                }

                RequiredProductionCount prod = rqBtn.loadedObject as RequiredProductionCount;
                if (prod != null)
                {
                    UpdateCounter(rqBtn, prod.CurrentCount(), prod.count);
                    continue;
                }

                RequiredItemSales sales = rqBtn.loadedObject as RequiredItemSales;
                if (sales != null)
                {
                    UpdateCounter(rqBtn, sales.CurrentCount(), sales.count);
                    continue;
                }

                RequiredMinBaseLevel baseReq = rqBtn.loadedObject as RequiredMinBaseLevel;
                if (baseReq != null)
                {
                    UpdateCounter(rqBtn, baseReq.CurrentMaxLevel(), baseReq.requiredLevel);
                    continue;
                }

                RequiredTechLevel techReq = rqBtn.loadedObject as RequiredTechLevel;
                if (techReq != null)
                {
                    UpdateCounter(rqBtn, techReq.CurrentLevel(), techReq.requiredLevel);
                    continue;
                }

                RequiredMinWorkerCount worker = rqBtn.loadedObject as RequiredMinWorkerCount;
                if (worker != null)
                {
                    UpdateCounter(rqBtn, worker.CurrentCount(), worker.numRequired);
                    continue;
                }
            }
            else
            {
                SpacerLabel spacer = ele as SpacerLabel;
                if(spacer != null)
                    spacer.gameObject.SetActive(!isMinimized);
            }
        }

        isDisplayStale = false;
    }

    /// <summary>
    /// Wraps the row's counter update with the minimized layout: the main label is hidden and the
    /// counter is centered when minimized, and right-aligned otherwise.
    /// </summary>
    void UpdateCounter(VictoryConditionListButton b, int currentCount, int requiredCount)
    {
        b.UpdateCounter(currentCount, requiredCount);
        b.mainLabel.enabled = !isMinimized;
        b.counterLabel.alignment = isMinimized ? TextAlignmentOptions.Center : TextAlignmentOptions.MidlineRight;
    }

    public override bool TryNavigateTab(int dir)
    {
        // one tab or the other is selected
        if(dir == 1 && displayMode == VictoryConditionsMode.VictoryConditions)
        {
            OnSelectedTechLevels(null);
        }
        else if(dir == -1 && displayMode == VictoryConditionsMode.TechLevels)
        {
            OnSelectedVictoryConditions(null);
        }
        return true;
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
