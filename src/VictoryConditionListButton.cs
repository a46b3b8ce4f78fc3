/*
 * A list row that shows one victory or tech-level requirement. LoadRequirement stores the
 * requirement in loadedObject and sets the row's icon, label and tooltip entity. UpdateDisplay
 * later reads live progress from that same object. It then fills the counter text, progress slider
 * and completion toggle through UpdateCounter, or through UpdateFlag for yes/no requirements.
 * LoadSingleRequirement shows the first requirement found in a conditions set, or hides the row if
 * there is none. OnHover adds a "label = target" tooltip when showTooltip is set.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class VictoryConditionListButton : ListButton
{
    public TextMeshProUGUI mainLabel;
    public TextMeshProUGUI counterLabel;
    public Slider progressSlider;
    public Toggle toggle;
    public EntityTooltip entityTooltip;
    /// <summary>
    /// Gates the requirement tooltip in OnHover; when false, hovering runs only the base hover
    /// behaviour.
    /// </summary>
    public bool showTooltip;

    /// <summary>
    /// Sets the counter text, the slider and the toggle from one count pair. The slider ratio is
    /// computed in float, so 1 of 3 gives 0.333 rather than integer 0, and Clamp01 keeps overshoot
    /// at 1. For example, 3 of 4 gives slider 0.75 with the toggle off, and 5 of 4 gives slider 1
    /// with the toggle on. The toggle turns on as soon as the count reaches the target.
    /// </summary>
    public void UpdateCounter(int currentCount, int requiredCount)
    {
        TextDisplay.SetFractionalInt(counterLabel, currentCount, requiredCount, false);
        progressSlider.value = Mathf.Clamp01((float)currentCount / (float)requiredCount);
        toggle.isOn = currentCount >= requiredCount;
    }

    /// <summary>
    /// Handles yes/no requirements that have no count. The counter text is blanked, and the slider
    /// jumps straight to empty or full to match the toggle.
    /// </summary>
    public void UpdateFlag( RequiredGenericFlag flagReq)
    {
        bool flagIsMet = flagReq.IsMet();

        counterLabel.text = string.Empty;
        progressSlider.value = flagIsMet ? 1f : 0f;
        toggle.isOn = flagIsMet;    
    }

    /// <summary>
    /// A null conditions set hides the row. Otherwise the first present requirement is taken in
    /// this fixed order: happiness, base levels, tech level, then the buildings, workers, owned
    /// items, production, sales, flags and generic counts lists. Only element 0 of a list is ever
    /// shown, and empty lists fall through to the next kind.
    /// </summary>
    public void LoadSingleRequirement(VictoryConditions conditions)
    {
        if (conditions == null)
        {
            gameObject.SetActive(false);
            return;
        }
        // The row is reactivated first, so a row hidden by an earlier call can show again; the
        // final else hides it once more when nothing matched.
        gameObject.SetActive(true);

        if (conditions.happinessRequirement != null)
        {
            LoadRequirement(conditions.happinessRequirement);
        }
        else if (conditions.minBaseLevels != null)
        {
            LoadRequirement(conditions.minBaseLevels);
        }
        else if (conditions.techLevelRequirement != null)
        {
            LoadRequirement(conditions.techLevelRequirement);
        }
        else if (conditions.requiredBuildings != null && conditions.requiredBuildings.Count > 0)
        {
            LoadRequirement(conditions.requiredBuildings[0]);
        }
        else if (conditions.requiredWorkers != null && conditions.requiredWorkers.Count > 0)
        {
            LoadRequirement(conditions.requiredWorkers[0]);
        }
        else if (conditions.requiredOwnedItems != null && conditions.requiredOwnedItems.Count > 0)
        {
            LoadRequirement(conditions.requiredOwnedItems[0]);
        }
        else if (conditions.requiredProductionCounts != null && conditions.requiredProductionCounts.Count > 0)
        {
            LoadRequirement(conditions.requiredProductionCounts[0]);
        }
        else if (conditions.requiredItemSales != null && conditions.requiredItemSales.Count > 0)
        {
            LoadRequirement(conditions.requiredItemSales[0]);
        }
        else if (conditions.requiredFlags != null && conditions.requiredFlags.Count > 0)
        {
            LoadRequirement(conditions.requiredFlags[0]);
        }
        else if (conditions.requiredCounts != null && conditions.requiredCounts.Count > 0)
        {
            LoadRequirement(conditions.requiredCounts[0]);
        }
        else
        {
            // Reached when every requirement is null and every list is null or empty.
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Tries each concrete requirement type in turn; the first match sets icon, tooltip entity and
    /// label, then returns. loadedObject is assigned before the checks so UpdateDisplay and OnHover
    /// see the same requirement. If no type matches, the label stays empty while the icon and
    /// tooltip keep whatever the row showed before.
    /// </summary>
    public void LoadRequirement(Requirement req)
    {
        loadedObject = req;
        mainLabel.text = string.Empty;
        RequiredProductionCount prodReq = req as RequiredProductionCount;
        if (prodReq != null)
        {
            iconImage.sprite = IconManager.SpriteForItem(prodReq.itemType);
            // Item, building and worker rows pass true as LoadEntity's second argument, while the
            // happiness, tech-level, base-level and generic rows pass false.
            entityTooltip.LoadEntity(EntityId.FromItem(prodReq.itemType), true);
            mainLabel.text = TextDisplay.LabelForItem(prodReq.itemType);
            return;
        }

        var salesReq = loadedObject as RequiredItemSales;
        if (salesReq != null)
        {
            iconImage.sprite = IconManager.SpriteForItem(salesReq.itemType);
            entityTooltip.LoadEntity(EntityId.FromItem(salesReq.itemType), true);
            mainLabel.text = TextDisplay.LabelForItem(salesReq.itemType);
            return;
        }

        var inventoryReq = loadedObject as RequiredPlayerInventory;
        if (inventoryReq != null)
        {
            iconImage.sprite = IconManager.SpriteForItem(inventoryReq.itemType);
            entityTooltip.LoadEntity(EntityId.FromItem(inventoryReq.itemType), true);
            mainLabel.text = TextDisplay.LabelForItem(inventoryReq.itemType);
            return;
        }

        // Happiness and tech level have no item of their own, so both borrow fixed utility item
        // types for their icon and tooltip, and use localized text keys for the label.
        if (loadedObject as RequiredMinHappiness != null)
        {
            iconImage.sprite = IconManager.SpriteForItem(ItemType.UtilityHappiness);
            entityTooltip.LoadEntity(EntityId.FromItem(ItemType.UtilityHappiness), false);
            mainLabel.text = TextDisplay.Text("Happiness");
            return;
        }

        if (loadedObject as RequiredTechLevel != null)
        {
            iconImage.sprite = IconManager.SpriteForItem(ItemType.UtilityTechLevel);
            entityTooltip.LoadEntity(EntityId.FromItem(ItemType.UtilityTechLevel), false);
            mainLabel.text = TextDisplay.Text("TechLevel");
            return;
        }

        if (loadedObject as RequiredMinBaseLevel != null)
        {
            // Base-level requirements are shown with the Base building's sprite and tooltip,
            // whatever the level required.
            iconImage.sprite = IconManager.SpriteForBuilding(BuildingType.Base);
            entityTooltip.LoadEntity(EntityId.FromBuilding(BuildingType.Base), false);
            mainLabel.text = TextDisplay.Text("BaseLevel");
            return;
        }

        var buildingReq = loadedObject as RequiredMinBuildingCount;
        if (buildingReq != null)
        {
            iconImage.sprite = IconManager.SpriteForBuilding(buildingReq.buildingType);
            entityTooltip.LoadEntity(EntityId.FromBuilding(buildingReq.buildingType), true);
            mainLabel.text = TextDisplay.LabelForBuilding(buildingReq.buildingType);
            return;
        }

        var workerReq = loadedObject as RequiredMinWorkerCount;
        if (workerReq != null)
        {
            // The worker type is passed to the item sprite lookup for the icon, but to the
            // conveyor variants for the tooltip entity and label.
            iconImage.sprite = IconManager.SpriteForItem(workerReq.workerType);
            entityTooltip.LoadEntity(EntityId.FromItemConveyor(workerReq.workerType), true);
            mainLabel.text = TextDisplay.LabelForItemConveyor(workerReq.workerType);
            return;
        }

        var genericReq = loadedObject as RequiredGenericCount;
        if (genericReq != null)
        {
            // Generic rows have no tooltip entity (EntityId.None). Their localized key is used as
            // both the hover text and the visible label.
            iconImage.sprite = IconManager.SpriteForEntity(genericReq.imageItem);
            entityTooltip.LoadEntity(EntityId.None, false);
            defaultHoverText = TextDisplay.Text(genericReq.tooltipLocalizationKey);
            mainLabel.text = TextDisplay.Text(genericReq.tooltipLocalizationKey);
            return;
        }

        var genericFlagReq = loadedObject as RequiredGenericFlag;
        if(genericFlagReq != null)
        {
            iconImage.sprite = IconManager.SpriteForEntity(genericFlagReq.imageItem);
            entityTooltip.LoadEntity(EntityId.None, false);
            defaultHoverText = TextDisplay.Text(genericFlagReq.tooltipLocalizationKey);
            mainLabel.text = TextDisplay.Text(genericFlagReq.tooltipLocalizationKey);
            return;
        }
    }

    /// <summary>
    /// Refreshes progress from the stored requirement using the same type order as LoadRequirement.
    /// Produced, sold and owned counts are capped at their target before display, so 12 produced
    /// against 10 is passed as 10 of 10. The other counted kinds hand their raw value to
    /// UpdateCounter. Flag requirements go through UpdateFlag. If no type matches, the row is left
    /// unchanged.
    /// </summary>
    public void UpdateDisplay()
    {
        RequiredProductionCount prodReq = loadedObject as RequiredProductionCount;
        if (prodReq != null)
        {
            int count = prodReq.CurrentCount();
            if (count > prodReq.count)
            {
                count = prodReq.count;
            }
            UpdateCounter(count, prodReq.count);
            return;
        }

        var salesReq = loadedObject as RequiredItemSales;
        if (salesReq != null)
        {
            int count = salesReq.CurrentCount();
            if (count > salesReq.count)
            {
                count = salesReq.count;
            }
            UpdateCounter(count, salesReq.count);
            return;
        }

        var inventoryReq = loadedObject as RequiredPlayerInventory;
        if (inventoryReq != null)
        {
            int count = inventoryReq.CurrentCount();
            if (count > inventoryReq.count)
            {
                count = inventoryReq.count;
            }
            UpdateCounter(count, inventoryReq.count);
            return;
        }

        var happinessReq = loadedObject as RequiredMinHappiness;
        if (happinessReq != null)
        {
            int count = happinessReq.CurrentCount();
            // Happiness compares the requirement's own CurrentCount against requiredValue rather
            // than a count field.
            UpdateCounter(count, happinessReq.requiredValue);
            return;
        }

        var techReq = loadedObject as RequiredTechLevel;
        if (techReq != null)
        {
            int level = techReq.CurrentLevel();
            UpdateCounter(level, techReq.requiredLevel);
            return;
        }

        var baseLevelReq = loadedObject as RequiredMinBaseLevel;
        if (baseLevelReq != null)
        {
            // Base level progress is the highest current base level, compared with requiredLevel.
            int level = baseLevelReq.CurrentMaxLevel();
            UpdateCounter(level, baseLevelReq.requiredLevel);
            return;
        }

        var buildingReq = loadedObject as RequiredMinBuildingCount;
        if (buildingReq != null)
        {
            int count = buildingReq.CurrentCount();
            UpdateCounter(count, buildingReq.numBuildingsRequired);
            return;
        }

        var workerReq = loadedObject as RequiredMinWorkerCount;
        if (workerReq != null)
        {
            int count = workerReq.CurrentCount();
            UpdateCounter(count, workerReq.numRequired);
            return;
        }

        var genericReq = loadedObject as RequiredGenericCount;
        if (genericReq != null)
        {
            int count = genericReq.CurrentCount();
            UpdateCounter(count, genericReq.numRequired);
            return;
        }

        var genericFlagReq = loadedObject as RequiredGenericFlag;
        if (genericFlagReq != null)
        {
            // Flags have no count, so they skip UpdateCounter entirely.
            UpdateFlag(genericFlagReq);
            return;
        }
    }

    /// <summary>
    /// The base hover always runs first. With showTooltip set, each kind builds a "label = target"
    /// string from the required amount, not current progress. For example, a production requirement
    /// of 20 shows the item label followed by "= 20". Item and building kinds wrap that string
    /// under a localized heading key, while happiness, tech level and base level show it bare.
    /// Worker, generic-count and flag rows get no tooltip from this method.
    /// </summary>
    public override void OnHover()
    {
        base.OnHover();

        if (showTooltip)
        {
            RequiredProductionCount prodReq = loadedObject as RequiredProductionCount;
            if (prodReq != null)
            {
                string reqLabel = string.Format("{0} = {1}",
                    TextDisplay.LabelForItem(prodReq.itemType), prodReq.count);

                // ItemsProduced is the heading key, and the formatted pair is its value.
                Menu.Instance.ShowTooltip(TextDisplay.FormattedKeyValue("ItemsProduced", reqLabel));
                return;
            }

            var salesReq = loadedObject as RequiredItemSales;
            if (salesReq != null)
            {
                string reqLabel = string.Format("{0} = {1}",
                    TextDisplay.LabelForItem(salesReq.itemType), salesReq.count);

                Menu.Instance.ShowTooltip(TextDisplay.FormattedKeyValue("ItemsSold", reqLabel));
                return;
            }

            var inventoryReq = loadedObject as RequiredPlayerInventory;
            if (inventoryReq != null)
            {
                string reqLabel = string.Format("{0} = {1}",
                    TextDisplay.LabelForItem(inventoryReq.itemType), inventoryReq.count);

                Menu.Instance.ShowTooltip(TextDisplay.FormattedKeyValue("ItemsOwned", reqLabel));
                return;
            }

            var happinessReq = loadedObject as RequiredMinHappiness;
            if (happinessReq != null)
            {
                string reqLabel = string.Format("{0} = {1}",
                    TextDisplay.Text("Happiness"), happinessReq.requiredValue);

                // Happiness, tech level and base level show the pair without a heading, since the
                // label already names the stat.
                Menu.Instance.ShowTooltip(reqLabel);
                return;
            }

            var techReq = loadedObject as RequiredTechLevel;
            if (techReq != null)
            {
                string reqLabel = string.Format("{0} = {1}",
                    TextDisplay.Text("TechLevel"), techReq.requiredLevel);

                Menu.Instance.ShowTooltip(reqLabel);
                return;
            }

            var baseLevelReq = loadedObject as RequiredMinBaseLevel;
            if (baseLevelReq != null)
            {
                string reqLabel = string.Format("{0} = {1}",
                    TextDisplay.Text("BaseLevel"), baseLevelReq.requiredLevel);

                Menu.Instance.ShowTooltip(reqLabel);
                return;
            }

            var buildingReq = loadedObject as RequiredMinBuildingCount;
            if (buildingReq != null)
            {
                string reqLabel = string.Format("{0} = {1}",
                    TextDisplay.LabelForBuilding(buildingReq.buildingType), buildingReq.numBuildingsRequired);

                // Building requirements use the buildings guide category as their heading.
                Menu.Instance.ShowTooltip(TextDisplay.FormattedKeyValue("GuideCategoryBuildings", reqLabel));
                return;
            }
        }
    }
}
