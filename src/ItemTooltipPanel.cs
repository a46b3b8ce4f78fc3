/*
 * Fills a tooltip panel with details about an item, building, entity, town specialty or arbitrary
 * object. Every Show method that gets past its early checks starts, directly or through
 * ShowEntity, with ResetDisplay and Show, then sets the icon, label and description at the top
 * before it appends rows. Rows are made from three prefabs (header, list row and nested grid)
 * under the panel's own transform or under gridGroup. Each of them is recorded in listItems so
 * that the next reset destroys it. Pooled inventory cells go into gridItems instead and are handed
 * back to Menu on reset.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ItemTooltipPanel : MenuPanel {
    /// <summary>
    /// Not serialized by Unity. ShowItem, ShowSatisfactionCategory, ShowEntity and
    /// ShowBuildingHappinessDetails set it, while ShowBuilding, ShowObject and
    /// ShowLockedRequirements leave the previous value in place.
    /// </summary>
    [System.NonSerialized]
    public EntityId displayedEntityId;

    public Image itemIcon;
    public Text itemLabel;
    public Text itemDescription;
    public Text secondaryTitleText;

    /// <summary>
    /// headerPrefab builds section headers, listItemPrefab builds ordinary rows and grid cells, and
    /// gridItemPrefab builds the nested grid used by ShowSpecialtyDetails; each instance is read
    /// through GetComponent&lt;ItemTooltipListItem&gt;.
    /// </summary>
    public GameObject headerPrefab;
    public GameObject listItemPrefab;
    public GameObject gridItemPrefab;
    /// <summary>
    /// Shared grid for item cells. ResetDisplay hides it, and only the filter views, the currency
    /// detail and the building happiness view turn it back on.
    /// </summary>
    public GridLayoutGroup gridGroup;

    /// <summary>
    /// Every header, row, grid cell and nested grid created since the last ResetDisplay, in
    /// creation order; the reset destroys their GameObjects. It is created on first reset if null.
    /// The grid column counts below read its Count, which therefore includes headers and list rows
    /// as well as grid cells.
    /// </summary>
    public List<ItemTooltipListItem> listItems;
    /// <summary>
    /// Pooled PlayerInventoryItem cells added by ShowSpecialtyDetails; ResetDisplay returns them to
    /// Menu's pool rather than destroying them, and this list is only allocated there.
    /// </summary>
    List<PlayerInventoryItem> gridItems;

    /// <summary>
    /// Not serialized; UpdateDisplay is the only place that clears it, and UpdateDisplay does
    /// nothing else.
    /// </summary>
    [System.NonSerialized]
    public bool isStale = false;

    public void UpdateDisplay() {
        isStale = false;
    }

    /// <summary>
    /// Shorthand for the full overload with no cost icon, so no double-output chance rows appear,
    /// and with the sellable section shown.
    /// </summary>
    public void ShowItem(ItemType item) {
        ShowItem(item, null);
    }

    /// <summary>
    /// Returns before touching the panel when the item tooltip preference is off, so the previous
    /// content stays. Otherwise it fills the header, then adds one priced row per sellable item:
    /// for a filter, every physical item it contains recursively, otherwise just the item itself.
    /// </summary>
    public void ShowSatisfactionCategory(ItemType item) {
        if (!Preferences.GetBoolValue("PrefInterfaceKeyItemTooltips")) {
            return;
        }

        ResetDisplay();
        Show();

        displayedEntityId = EntityId.FromItem(item);

        itemIcon.SetOrHideSprite(IconManager.SpriteForItem(item));
        itemLabel.text = TextDisplay.LabelForItem(item);
        itemDescription.enabled = true;
        itemDescription.text = TextDisplay.DescriptionForItem(item);

        if (Item.IsFilter(item)) {
            HashSet<ItemType> physicalItems = Crafting.PhysicalItemsInRecursiveFilter(item);
            foreach (var physicalItem in physicalItems) {
                AddConsumptionItem(physicalItem);
            }
        }
        else {
            AddConsumptionItem(item);
        }
    }

    /// <summary>
    /// Adds a row only when the item has house sell data marked sellable; other items are skipped,
    /// so a filter with no sellable members shows only the header.
    /// </summary>
    void AddConsumptionItem(ItemType t) {
        HouseSellData data;
        if (Crafting.houseSellData.TryGetValue(t, out data)) {
            if (data.isSellable) {
                ItemTooltipListItem newItem = GetNewItem();
                newItem.FormatBasic(IconManager.SpriteForItem(t), TextDisplay.LabelForItem(t));
                newItem.AddItemCount(data.coinType, data.goldValue);
            }
        }
    }

    /// <summary>
    /// Has to run before any rows are added: it hides the shared grid and the secondary title,
    /// returns pooled cells and destroys every row from the previous display.
    /// </summary>
    void ResetDisplay() {
        gridGroup.gameObject.SetActive(false);

        if (gridItems == null) {
            gridItems = new List<PlayerInventoryItem>();
        }
        else {
            foreach (var gridItem in gridItems) {
                Menu.ReturnPooledPlayerInventoryItem(gridItem);
            }
            gridItems.Clear();
        }

        if (listItems == null) {
            listItems = new List<ItemTooltipListItem>();
        }
        else {
            foreach (var listItem in listItems) {
                Destroy(listItem.gameObject);
            }
            listItems.Clear();
        }
        secondaryTitleText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Goes through ShowEntity for the happiness utility item, which resets the panel and fills
    /// icon, label and description, then appends three plain rows read from gm.
    /// </summary>
    public void ShowHappinessDetails() {
        ShowEntity(EntityId.FromItem(ItemType.UtilityHappiness));

        string productionModifierText = TextDisplay.SignedPercent(gm.happinessProductionModifier);

        // With a positive next target, the first row reads provided over target, for example 40 /
        // 100; a target of zero or less shows just the provided amount as a key-value row.
        if (gm.nextHappinessTarget > 0) {
            AddTooltipItem(null, TextDisplay.Text("Happiness") + ": " + TextDisplay.LocalizedNumber(gm.happinessProvided) + " / " + TextDisplay.LocalizedNumber(gm.nextHappinessTarget));
        }
        else {
            AddTooltipItem(null, TextDisplay.FormattedKeyValue("Happiness", TextDisplay.LocalizedNumber(gm.happinessProvided)));
        }
        AddTooltipItem(null, TextDisplay.FormattedString("FormattedLevelAbbreviation", TextDisplay.LocalizedNumber(gm.happinessLevel)));
        AddTooltipItem(null, TextDisplay.FormattedKeyValue("HappinessProductionMultiplier", productionModifierText));

    }

    /// <summary>
    /// Builds the item tooltip in a fixed order of sections: harvest source, producing buildings
    /// with inputs, linked town specialties, trading post, currency detail, filter contents, sell
    /// data and research links. parentCostIcon may be null and only adds double-output chance rows;
    /// passing false for showSellable drops the sell section.
    /// </summary>
    public void ShowItem(ItemType item, CostIcon parentCostIcon, bool showSellable = true) {
        // Both ItemType.None and a disabled tooltip preference return before ResetDisplay, leaving
        // whatever was shown before.
        if (item == ItemType.None) {
            return;
        }

        if (!Preferences.GetBoolValue("PrefInterfaceKeyItemTooltips")) {
            return;
        }

        ResetDisplay();
        Show();

        displayedEntityId = EntityId.FromItem(item);

        var displayedItem = item;

        itemIcon.SetOrHideSprite(IconManager.SpriteForItem(displayedItem));
        itemLabel.text = TextDisplay.LabelForItem(displayedItem);
        itemDescription.enabled = true;
        // Research items get a localized Research tag in brackets before their description.
        if (Item.IsResearch(displayedItem)) {
            itemDescription.text = "[" + TextDisplay.Text("Research") + "] " + TextDisplay.DescriptionForItem(displayedItem);
        }
        else {
            itemDescription.text = TextDisplay.DescriptionForItem(displayedItem);
        }

        if (Crafting.naturalResources.Contains(displayedItem)) {
            AddTooltipHeader(IconManager.Instance.itemTooltipHarvestSource, TextDisplay.Text("TooltipHarvestedFrom"));
            AddTooltipItem(IconManager.SpriteForNaturalResource(displayedItem), TextDisplay.LabelForNaturalResource(displayedItem));
        }

        var buildings = Crafting.BuildingsProviding(displayedItem);
        if (buildings != null && buildings.Count > 0) {
            AddTooltipHeader(IconManager.Instance.itemTooltipProducingBuilding, TextDisplay.Text("TooltipProducedBy"));

            // Collects the specialties linked to matching recipes, each only once even when
            // several recipes share it, so that they can be listed after all building rows.
            List<TownSpecialty> specialties = GameUtility.GetFreshTownSpecialtyList();

            // One row is added per building and per potential recipe whose unique outputs include
            // the item, skipping trade recipes and ids that GetRecipe returns null for. A single
            // building can therefore give several rows, each listing that recipe's inputs with
            // counts.
            foreach (var building in buildings) {
                var recipeTypes = Crafting.PotentialRecipeTypesForBuilding(building);
                foreach ( var id in recipeTypes) {
                Recipe r = Crafting.GetRecipe(id);
                    if (r != null) {
                        if (r.uniqueOutputs.Contains(displayedItem)) {
                            if (r.category != RecipeCategory.Trade) {
                                foreach (TownSpecialty specialty in r.linkedSpecialties) {
                                    if (!specialties.Contains(specialty)) {
                                        specialties.Add(specialty);
                                    }
                                }
                                ItemTooltipListItem newItem = GetNewItem();
                                newItem.FormatBasic(IconManager.SpriteForBuilding(building), TextDisplay.LabelForBuilding(building));
                                foreach (var input in r.cachedInput) {
                                    newItem.AddItemCount(input.itemType, input.count);
                                }
                            }
                        }            
                    }
                }
            }
            // Each specialty gets one row, followed by a double-output chance row when a cost icon
            // with a positive specialtyPercent was passed; the same percentage repeats under every
            // specialty.
            if (specialties.Count > 0) {
                AddTooltipHeader(IconManager.Instance.itemTooltipProducingBuilding, TextDisplay.Text("TownSpecialty"));
                foreach (TownSpecialty t in specialties) {
                    AddTooltipItem(EntityId.FromTownSpecialty(t));
                    if (null != parentCostIcon && parentCostIcon.specialtyPercent > 0) {
                        ItemTooltipListItem newItem = GetNewItem();
                        newItem.FormatBasic(IconManager.Instance.star, TextDisplay.Text("DoubleOutputChance"));
                        newItem.valueText.text = TextDisplay.ShortPercent(parentCostIcon.specialtyPercent);
                    }
                }
            }
        }

        // Trading post output is listed under its own Produced By header, after the building
        // section.
        if (GameManager.Instance.IsTradingPostOutput(displayedItem)) {
            AddTooltipHeader(IconManager.Instance.itemTooltipProducingBuilding, TextDisplay.Text("TooltipProducedBy"));
            AddTooltipItem(Building.ToId(BuildingType.TradingPost));
        }

        // Currency items list as grid cells every item sold for that currency, plus the lab that
        // produces research point currencies.
        if (Item.IsCurrency(displayedItem)) {
            ShowCurrencyDetail(displayedItem);
        }

        // The Anything, Packable and Package filters show no contents. Four named filters show
        // their direct items and sub-filters as plain grid cells. Other filters that match the
        // sellable filter cache show their recursive physical items as priced cells, and any
        // remaining filter lists its physical items as rows.
        if (Item.IsFilter(displayedItem)  && displayedItem != ItemType.FilterAnything && displayedItem != ItemType.FilterPackable && displayedItem != ItemType.FilterPackage) {

            if (displayedItem == ItemType.FilterSellable || displayedItem == ItemType.FilterRollable || displayedItem == ItemType.FilterNaturalResource || displayedItem == ItemType.FilterTempleOfferings ) {
                gridGroup.gameObject.SetActive(true);
                var items = Crafting.ItemsAndFiltersInFilter(displayedItem);
                foreach (ItemType it in items) {
                    AddGridItem(it);
                }
                // Five columns while listItems holds fewer than ten entries, otherwise ten; for
                // example 4 earlier rows plus 3 cells make 7, giving 5 columns.
                if (listItems.Count < 10) {
                    gridGroup.constraintCount = 5;
                }
                else {
                    gridGroup.constraintCount = 10;
                }
            }
            else if (Item.MatchesFilterCache(displayedItem,ItemType.FilterSellable)) {
                HashSet<ItemType> set = Crafting.PhysicalItemsInRecursiveFilter(displayedItem);
                if (set != null && set.Count > 0) {
                    gridGroup.gameObject.SetActive(true);
                    foreach (ItemType i in set) {
                        AddTooltipMarketItem(i);
                    }
                    if (listItems.Count < 10) {
                        gridGroup.constraintCount = 5;
                    }
                    else {
                        gridGroup.constraintCount = 10;
                    }
                }
            }
            else {
                HashSet<ItemType> set = Crafting.PhysicalItemsInRecursiveFilter(displayedItem);
                if (set != null) {
                    // Sorted ascending by ConvertedFilterValue for this filter, and the value is
                    // computed again for the row text; values of zero or less leave the value text
                    // unset.
                    foreach (var i in set.OrderBy(x => Item.ConvertedFilterValue(x, displayedItem)).ToList()) {
                        int value = Item.ConvertedFilterValue(i, displayedItem);
                        AddTooltipItemIngredient(i, value);
                    }
                }

            }
        }

        // The sell section appears only when the item has house sell data flagged sellable.
        if (showSellable) {
            HouseSellData data;
            if (Crafting.houseSellData.TryGetValue(displayedItem, out data)) {
                if (data.isSellable) {
                    AddHouseSellData(data);
                }
            }
        }

        if (Item.IsResearch(displayedItem)) {
            var unlocks = Crafting.UnlocksForResearch(displayedItem);
            bool hasUnlockHeader = false;
            // The unlocks header uses the build icon here, but the research unlock icon when only
            // civics capacity rows follow; hasUnlockHeader keeps it to a single header either way.
            if (unlocks.Count > 0) {                
                AddTooltipHeader(IconManager.Instance.actionBuild, TextDisplay.Text("TooltipUnlocks"));
                hasUnlockHeader = true;
                foreach (EntityId i in unlocks) {
                    AddTooltipItem(i);
                }
            }

            // For the five civics research levels, the base capacity row appears only for a
            // positive bonus, while the lodge capacity row is always added and shows the signed
            // value even when it is zero.
            if (displayedItem == ItemType.KnowledgeCivics1 || displayedItem == ItemType.KnowledgeCivics2 || displayedItem == ItemType.KnowledgeCivics3 || displayedItem == ItemType.KnowledgeCivics4 || displayedItem == ItemType.KnowledgeCivics5) {
                int baseBonus = Research.AdditionalBaseCapacityForCivics(displayedItem);
                if (baseBonus > 0) {
                    if (!hasUnlockHeader) {
                        hasUnlockHeader = true;
                        AddTooltipHeader(IconManager.Instance.itemTooltipResearchUnlock, TextDisplay.Text("TooltipUnlocks"));
                    }
                    AddBuildingCapacityItem(BuildingType.Base, baseBonus);
                }

                int houseBonus = Research.AdditionalHouseCapacityForCivics(displayedItem);
                if (!hasUnlockHeader) {
                    hasUnlockHeader = true;
                    AddTooltipHeader(IconManager.Instance.itemTooltipResearchUnlock, TextDisplay.Text("TooltipUnlocks"));
                }
                AddBuildingCapacityItem(BuildingType.Lodge, houseBonus);
            }
            // Lists under a Required For header the entries that depend on this research.
            var dependencies = Crafting.DependenciesForResearch(displayedItem);
            if (dependencies.Count > 0) {
                AddTooltipHeader(IconManager.Instance.research, TextDisplay.Text("RequiredFor"));
                foreach (EntityId i in dependencies) {
                    AddTooltipItem(i);
                }
            }
        }

    }

    void AddTownSpecialties(ItemType t) {

    }

    /// <summary>
    /// Shows only icon, label and description for a building type and leaves displayedEntityId
    /// unchanged.
    /// </summary>
    public void ShowBuilding(BuildingType buildingType) {
        ResetDisplay();
        Show();

        itemIcon.SetOrHideSprite(IconManager.SpriteForBuilding(buildingType));
        itemLabel.text = TextDisplay.LabelForBuilding(buildingType);
        itemDescription.enabled = true;
        itemDescription.text = TextDisplay.DescriptionForBuilding(buildingType);
    }

    /// <summary>
    /// Town specialties also get base level and doubling chance rows when the linked entity is a
    /// Base, then the specialty's recipe grid and its requirements. Other entities show
    /// requirements only when showRequirements is true. A null or empty requirement list adds
    /// nothing.
    /// </summary>
    public void ShowEntity(EntityId id, WorldEntity linkedEntity = null, bool showRequirements = false) {
        ResetDisplay();
        Show();
        // Stores the result of GetCopy rather than the caller's id.
        displayedEntityId = id.GetCopy();

        itemIcon.SetOrHideSprite(IconManager.SpriteForEntity(id));
        itemLabel.text = TextDisplay.LabelForEntity(id);
        itemDescription.enabled = true;
        itemDescription.text = TextDisplay.DescriptionForEntity(id);

        // Runs before displayedEntity is read below and in AddTooltipItemRequirement, both of
        // which may cast it to Base.
        SetDisplayedEntity(linkedEntity);

        TownSpecialty item;
        if (id.TryAsTownSpecialty(out item)) {
            Base b = displayedEntity as Base;
            if (null != b) {

                ItemTooltipListItem linkedBaseLevel = GetNewItem();
                linkedBaseLevel.FormatBasic(IconManager.Instance.baseBuilding, TextDisplay.Text("BaseLevel"));
                TextDisplay.SetLabelText(linkedBaseLevel.valueText, TextDisplay.LocalizedNumber(b.displayedLevel));
                // Passes one more than the base's primaryUpgradeCount, so a base with 2 upgrades
                // asks for 3; the result is shown as a short percent.
                float chance = Data.ProbabilityForDoublingSpecialty(item, b.primaryUpgradeCount + 1);

                ItemTooltipListItem chanceToDoubleItem = GetNewItem();
                chanceToDoubleItem.FormatBasic(IconManager.Instance.star, TextDisplay.Text("DoubleOutputChance"));
                TextDisplay.SetLabelText(chanceToDoubleItem.valueText, TextDisplay.ShortPercent(chance));
            }
            ShowSpecialtyDetails(item);

            var list = Research.RequirementsForSpecialty(item);
            if (list != null && list.Count > 0) {
                ShowRequirements(list);
            }
        }
        else if (showRequirements) {
            var list = Research.RequirementsForEntity(id);
            if (list != null && list.Count > 0) {
                ShowRequirements(list);
            }
        }
    }

    /// <summary>
    /// Adds a grid cell with coin type and value for each house-sell entry paid in this currency,
    /// then sizes the grid columns and appends the producing lab for research point currencies.
    /// </summary>
    void ShowCurrencyDetail(ItemType t) {


        gridGroup.gameObject.SetActive(true);
        foreach (KeyValuePair<ItemType, HouseSellData> kvp in Crafting.houseSellData) {
            if (kvp.Value.coinType == t) {
                AddTooltipMarketItem(kvp.Key);
            }
        }

        // Column count follows listItems.Count, which includes rows added earlier in ShowItem. Up
        // to 8 uses that count, so 5 gives 5 columns; 9 to 16 gives 8 columns; more gives 12.
        if (listItems.Count <= 8) {
            gridGroup.constraintCount = listItems.Count;
        }
        else if (listItems.Count <= 16) {
            gridGroup.constraintCount = 8;
        }
        else {
            gridGroup.constraintCount = 12;
        }

        // Industry and nature points list the tech lab, and magic plus the four element points
        // list the magic lab; other currencies get no producer rows.
        if (t == ItemType.ResearchPointsIndustry || t == ItemType.ResearchPointsNature) {
            AddTooltipHeader(IconManager.Instance.itemTooltipProducingBuilding, TextDisplay.Text("TooltipProducedBy"));
            AddTooltipItem(Building.ToId(BuildingType.TechLab));
        }
        else if (t == ItemType.ResearchPointsMagic || t == ItemType.ResearchPointsFire || t == ItemType.ResearchPointsWater || t == ItemType.ResearchPointsEarth || t == ItemType.ResearchPointsAir) {
            AddTooltipHeader(IconManager.Instance.itemTooltipProducingBuilding, TextDisplay.Text("TooltipProducedBy"));
            AddTooltipItem(Building.ToId(BuildingType.MagicLab));
        }

    }

    /// <summary>
    /// Only a specialty with a non-empty recipe set adds a header and a nested grid under the
    /// panel. Each of its recipes that is neither trade nor research becomes a pooled inventory
    /// cell showing its icon item without a count.
    /// </summary>
    void ShowSpecialtyDetails(TownSpecialty s) {

        HashSet<RecipeType> recipeTypes;
        if (Crafting.recipeSpecialties.TryGetValue(s, out recipeTypes)) {
            if (recipeTypes.Count > 0) {
                AddTooltipHeader(IconManager.Instance.itemTooltipProducingBuilding, TextDisplay.Text("TownSpecialty"));
                GridLayoutGroup g = AddTooltipGrid(transform).GetComponent<GridLayoutGroup>();

                foreach (var id in recipeTypes) {
                    Recipe r = Crafting.GetRecipe(id);
                    if (r != null) {
                        if (r.category != RecipeCategory.Trade && r.category != RecipeCategory.Research) {
                            // Tracked in gridItems so that ResetDisplay returns it to the pool;
                            // the nested grid itself sits in listItems and is destroyed.
                            PlayerInventoryItem item = Menu.AddPlayerInventoryGridItem(g);
                            item.LoadNonCountedItem(r.IconItem());
                            gridItems.Add(item);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Header-only view for any object. The object goes straight to the IconManager and TextDisplay
    /// lookups, and displayedEntityId is not touched.
    /// </summary>
    public void ShowObject(object obj) {
        ResetDisplay();
        Show();

        itemIcon.SetOrHideSprite(IconManager.GetSprite(obj));
        itemLabel.text = TextDisplay.GetLabel(obj);
        itemDescription.enabled = true;
        itemDescription.text = TextDisplay.GetDescription(obj);
    }

    /// <summary>
    /// Hides the description and picks requirements by the object's runtime type: entity ids,
    /// building, structure and item types, farming actions, recipe types and Recipe instances. Any
    /// other object gets only the header.
    /// </summary>
    public void ShowLockedRequirements(object obj) {
        ResetDisplay();
        Show();

        itemIcon.SetOrHideSprite(IconManager.GetSprite(obj));
        itemLabel.text = TextDisplay.GetLabel(obj);
        itemDescription.enabled = false;

        // EntityId is matched with is, but the enum cases compare GetType exactly, so a boxed
        // value has to be exactly that type to match.
        if (obj is EntityId) {
            EntityId id = (EntityId)obj;
            var list = Research.RequirementsForEntity(id);
            if (list != null) {
                ShowRequirements(list);
            }
        }
        else if (obj.GetType() == typeof(BuildingType)) {
            ShowRequirements(Crafting.RequirementsForBuilding((BuildingType)obj));
        }
        else if (obj.GetType() == typeof(StructureType)) {
            ShowRequirements(Crafting.RequirementsForStructure((StructureType)obj));
        }
        else if (obj.GetType() == typeof(ItemType)) {
            // An ItemType is looked up through the conveyor requirement table.
            ShowRequirements(Research.RequirementsForItemConveyor((ItemType)obj));
        }
        else if (obj.GetType() == typeof(FarmingAction)) {
            ShowRequirements(Research.RequirementsForItemFarming((FarmingAction)obj));
        }
        else if (obj.GetType() == typeof(RecipeType)) {
            var recipe = Crafting.GetRecipe((RecipeType)obj);
            ShowRequirements(recipe.requirements);
        } else {
            Recipe recipe = obj as Recipe;
            if (recipe != null) {
                ShowRequirements(recipe.requirements);
            }
        }
    }

    /// <summary>
    /// Makes two passes so that base level, building count and tech level rows come before research
    /// rows. Each group has its own header, added once and only if the group has a row; any other
    /// requirement type is not shown.
    /// </summary>
    void ShowRequirements(List<Requirement> requirementList) {
        bool hasHeader = false;
        foreach (var r in requirementList) {
            if (r is RequiredMinBaseLevel || r is RequiredMinBuildingCount || r is RequiredTechLevel) {
                if (!hasHeader) {
                    AddTooltipHeader(IconManager.Instance.locked, TextDisplay.Text("Requirements"));
                    hasHeader = true;
                }
                AddTooltipItemRequirement(r);
            }
        }

        bool hasResearchHeader = false;
        foreach (var r in requirementList) {
            if (r is RequiredResearch) {
                if (!hasResearchHeader) {
                    AddTooltipHeader(IconManager.Instance.filterSchoolKnowledge, TextDisplay.Text("TooltipRequiredResearch"));
                    hasResearchHeader = true;
                }
                AddTooltipItemRequirement(r);
            }
        }
    }


    /// <summary>
    /// Headers are built from headerPrefab under the panel itself and tracked in listItems like
    /// rows.
    /// </summary>
    void AddTooltipHeader(Sprite sprite, string text) {
        ItemTooltipListItem newItem = Instantiate(headerPrefab, transform).GetComponent<ItemTooltipListItem>();
        newItem.image.sprite = sprite;
        newItem.label.text = text;
        listItems.Add(newItem);
    }

    void AddTooltipItem(EntityId entityId) {
        AddTooltipItem(IconManager.SpriteForEntity(entityId), TextDisplay.LabelForEntity(entityId));
    }

    void AddBuildingCapacityItem(BuildingType t, int capacity) {
        ItemTooltipListItem newItem = GetNewItem();
        newItem.FormatBasic(IconManager.SpriteForBuilding(t), TextDisplay.FormattedKeyValue("CapacityCount", TextDisplay.LabelForBuilding(t)));
        newItem.valueText.text = TextDisplay.SignedInt(capacity);
    }

    void AddTooltipItem(Sprite sprite, string labelText) {
        ItemTooltipListItem newItem = GetNewItem();
        newItem.FormatBasic(sprite, labelText);
    }

    /// <summary>
    /// Nested grid instance parented to the given transform; callers add children through its
    /// GridLayoutGroup.
    /// </summary>
    ItemTooltipListItem AddTooltipGrid(Transform parent) {
        ItemTooltipListItem newItem = Instantiate(gridItemPrefab, parent).GetComponent<ItemTooltipListItem>();
        listItems.Add(newItem);
        return newItem;
    }

    /// <summary>
    /// Builds one row for a supported requirement type and returns after the first matching branch,
    /// with a status icon chosen from the requirement's state.
    /// </summary>
    void AddTooltipItemRequirement(Requirement r) {

        // Holds the IsMet result: true selects activeStateOn and false selects activeStateOff in
        // every branch below.
        bool locked = r.IsMet();

        var baseLevel = r as RequiredMinBaseLevel;
        if (baseLevel != null) {

            ItemTooltipListItem newItem = GetNewItem();
            newItem.FormatBasic(IconManager.Instance.baseBuilding, TextDisplay.FormattedString("MenuBuildingLevel", TextDisplay.LabelForBuilding(BuildingType.Base), baseLevel.DisplayedLevel()));

            // The base level row sets its status sprite through FormatSecondary, while the other
            // branches assign currencyImage.sprite directly.
            newItem.currencyImage.enabled = true;
            newItem.FormatSecondary(locked ? IconManager.Instance.activeStateOn : IconManager.Instance.activeStateOff);
            return;
        }

        var techLevel = r as RequiredTechLevel;
        if (techLevel != null) {
            ItemTooltipListItem newItem = GetNewItem();
            newItem.FormatBasic(IconManager.Instance.research, TextDisplay.FormattedKeyValue("TechLevel", techLevel.DisplayedLevel()));

            newItem.currencyImage.enabled = true;
            newItem.currencyImage.sprite = locked ? IconManager.Instance.activeStateOn : IconManager.Instance.activeStateOff;
            return;
        }

        var researchRequirement = r as RequiredResearch;
        if (researchRequirement != null) {
            ItemTooltipListItem newItem = GetNewItem();
            ItemType researchType = researchRequirement.requiredResearch;
            newItem.FormatBasic(IconManager.SpriteForItem(researchType), TextDisplay.GetLabel(researchType));
            newItem.currencyImage.enabled = true;
            newItem.currencyImage.sprite = locked ? IconManager.Instance.activeStateOn : IconManager.Instance.activeStateOff;
            return;
        }


        var buildingCount = r as RequiredMinBuildingCount;
        if (buildingCount != null) {

            ItemTooltipListItem newItem = GetNewItem();
            int quantityDisplay = 0;
            // Town-wide counts need a Base as the displayed entity; its town network count then
            // replaces IsMet, so 2 built of 3 required gives false and the off icon. Without a
            // Base the row shows only the building, with no status icon. Non-town counts display a
            // quantity of 0 while the icon still follows IsMet.
            if (buildingCount.isTownCount) {
                Base b = displayedEntity as Base;
                if (null != b) {
                    quantityDisplay = b.townNetwork.Count(buildingCount.buildingType);
                    locked = quantityDisplay >= buildingCount.numBuildingsRequired;
                }
                else {
                    newItem.FormatBasic(IconManager.SpriteForBuilding(buildingCount.buildingType), TextDisplay.GetLabel(buildingCount.buildingType));
                    newItem.currencyImage.enabled = false;
                    return;
                }
            }
            newItem.FormatBuildingCount(IconManager.SpriteForBuilding(buildingCount.buildingType), TextDisplay.GetLabel(buildingCount.buildingType), quantityDisplay, buildingCount.numBuildingsRequired);

            newItem.currencyImage.enabled = true;
            newItem.currencyImage.sprite = locked ? IconManager.Instance.activeStateOn : IconManager.Instance.activeStateOff;
            return;
        }

    }

    ItemTooltipListItem GetNewItem() {
        return GetNewItem(transform);
    }

    /// <summary>
    /// Every row is tracked in listItems, including grid cells parented elsewhere, so that
    /// ResetDisplay destroys it.
    /// </summary>
    ItemTooltipListItem GetNewItem(Transform parent) {
        ItemTooltipListItem newItem = Instantiate(listItemPrefab, parent).GetComponent<ItemTooltipListItem>();
        listItems.Add(newItem);
        return newItem;
    }

    void AddTooltipItemIngredient(ItemType type, int conversionValue) {
        ItemTooltipListItem newItem = GetNewItem();
        newItem.FormatBasic(IconManager.SpriteForItem(type), TextDisplay.LabelForItem(type));
        if (conversionValue > 0) {
            newItem.valueText.text = conversionValue.ToString();
        }
    }

    /// <summary>
    /// Plain grid cell without a value, used for the named filters' contents.
    /// </summary>
    void AddGridItem(ItemType type) {
        ItemTooltipListItem newItem = GetNewItem(gridGroup.transform);
        newItem.FormatBasic(IconManager.SpriteForItem(type), TextDisplay.LabelForItem(type));
    }

    /// <summary>
    /// Items without house sell data produce no cell; the sellable flag is not checked here, so
    /// entries that have data still show their coin value.
    /// </summary>
    void AddTooltipMarketItem(ItemType type) {
        HouseSellData data;
        if (Crafting.houseSellData.TryGetValue(type, out data)) {
            ItemTooltipListItem newItem = GetNewItem(gridGroup.transform);
            newItem.FormatBasic(IconManager.SpriteForItem(type), TextDisplay.LabelForItem(type));
            newItem.AddItemCount(data.coinType, data.goldValue);
        }
    }

    /// <summary>
    /// Header for the happiness speed boost with no description, then one grid cell naming the
    /// building's parent base, with a sprite picked by its upgrade count; a building without a
    /// parent base shows no cell.
    /// </summary>
    public void ShowBuildingHappinessDetails(Building b) {
        ResetDisplay();
        Show();

        displayedEntityId = EntityId.FromItem(ItemType.UtilityHappinessSpeedBoost);
        itemIcon.SetOrHideSprite(IconManager.SpriteForEntity(displayedEntityId));

        itemLabel.text = TextDisplay.LabelForItem(ItemType.UtilityHappinessSpeedBoost);
        itemDescription.enabled = false;
        gridGroup.gameObject.SetActive(true);

        if (b.parentBaseBuilding != null) {
            ItemTooltipListItem newItem = GetNewItem(gridGroup.transform);
            newItem.image.sprite = IconManager.SpriteForBaseLevel(b.parentBaseBuilding.primaryUpgradeCount);
            newItem.label.text = b.parentBaseBuilding.assignedName.value;
        }
    }

    /// <summary>
    /// Always adds the Sellable header, then optional rows in a fixed order: sell building when not
    /// None, coin value when there is a coin type and a positive value, experience, happiness, and
    /// timers for consumption and happiness durations when positive.
    /// </summary>
    void AddHouseSellData(HouseSellData d) {
        AddTooltipHeader(IconManager.Instance.itemTooltipSellableValue, TextDisplay.Text("TooltipSellable"));
        BuildingType buildingType = d.derivedSellBuilding;
        if (buildingType != BuildingType.None) {
            ItemTooltipListItem newItem = GetNewItem();
            newItem.FormatBasic(IconManager.SpriteForBuilding(buildingType), TextDisplay.LabelForBuilding(buildingType));
        }

        if (d.coinType != ItemType.None && d.goldValue > 0) {
            ItemTooltipListItem newItem = GetNewItem();
            newItem.FormatBasic(IconManager.SpriteForItem(d.coinType), TextDisplay.LabelForItem(d.coinType));
            newItem.valueText.text = TextDisplay.LocalizedNumber(d.goldValue);
        }

        if (d.xpValue > 0) {
            ItemTooltipListItem newItem = GetNewItem();
            newItem.FormatBasic(IconManager.SpriteForItem(ItemType.UtilityExperiencePoint), TextDisplay.Text("ExperiencePoints"));
            newItem.valueText.text = TextDisplay.LocalizedNumber(d.xpValue);
        }

        if (d.happinessValue > 0) {
            ItemTooltipListItem newItem = GetNewItem();
            newItem.FormatBasic(IconManager.SpriteForItem(ItemType.UtilityHappiness), TextDisplay.Text("Happiness"));
            newItem.valueText.text = TextDisplay.LocalizedNumber(d.happinessValue);
        }

        if (d.consumptionDuration > 0) {
            ItemTooltipListItem newItem = GetNewItem();
            newItem.LoadTimer(ItemType.UtilityConsumptionTime,d.consumptionDuration);
        }

        if (d.happinessDuration > 0) {
            ItemTooltipListItem newItem = GetNewItem();
            newItem.LoadTimer(ItemType.UtilityHappinessDuration, d.happinessDuration);
        }
    }
}
