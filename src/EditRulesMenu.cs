/*
 * Edits a game rule set through a nested menu of categories, entity lists and per-entity property
 * pages. Picking a category in OnSelectedCategory or an entity row in OnSelectedItem pushes the
 * next category; ShowListItemsForCategory then builds the rows for the current property and
 * ConfigureCategoryItem fills in each row's value and tint. Edit handlers write into
 * MenuPanel.gm.ruleSet, either as global rules or through the EntityOverride for selectedObject,
 * and each write ends in OnModifiedRuleSetItem, which reapplies the rule set and refreshes the
 * display. A search field filters list rows through PassesSearch and is shown only for entity
 * lists and the recipe-assignment page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EditRulesMenu : NestedGameConfigMenu
{
	/// <summary>
	/// Entity whose property pages are open. OnSelectedItem sets it when an entity row is picked,
	/// and every ObjectProperty handler, GetCurrentOverride and ResetSelected read or write rules
	/// for this id.
	/// </summary>
	private EntityId selectedObject;
	private object selectedOverride;

	public SearchFilterInput searchFilterInput;

	/// <summary>
	/// Subscribes to the search field before showing. The null check keeps repeated Show calls from
	/// adding OnSearchAction again, which would otherwise run each search action more than once per
	/// event.
	/// </summary>
	public override void Show()
	{
		if (searchFilterInput.onSearchAction == null)
		{
			searchFilterInput.onSearchAction += OnSearchAction;
		}
		
		base.Show();
	}

	/// <summary>
	/// Maps search field events to list actions: typing rebuilds the visible rows under the new
	/// filter, submitting acts like picking the first selected row, and escape closes the menu.
	/// </summary>
	private void OnSearchAction(SearchFieldAction action)
	{
		switch (action)
		{
		case SearchFieldAction.Changed:
			// Rows are cleared before redisplay so that rows the new filter rejects do not linger
			// from the previous build.
			ClearListItems();
			DisplayCurrentList();
			break;
		case SearchFieldAction.Submitted:
			var firstSelected = FirstSelectedItem();
			if (firstSelected != null)
			{
				OnSelectedItem(firstSelected);
			}
			break;
		case SearchFieldAction.Escaped:
			Hide();
			break;
		}
	}

	/// <summary>
	/// Shows or hides the search field and moves the top edge of the list scroll area to fit. With
	/// the field shown the top inset is 95 units, and with it hidden it is 55, so the list gains 40
	/// units of height when search goes away.
	/// </summary>
	public void SetSearchVisible(bool nextState)
	{
		if (nextState)
		{
			searchFilterInput.gameObject.SetActive(true);
			if (listScrollRect.transform is RectTransform rect)
			{
				rect.offsetMax = new Vector2(rect.offsetMax.x, -95f);
			}
		}
		else
		{
			searchFilterInput.gameObject.SetActive(false);
			// Clearing on hide means a filter typed on one page does not keep hiding rows on the
			// next page, where the field is not visible to change it.
			searchFilterInput.Clear();
			if (listScrollRect.transform is RectTransform rect)
			{
				rect.offsetMax = new Vector2(rect.offsetMax.x, -55f);
			}
		}
	}

	/// <summary>
	/// Global rules open as a new root category of their own, while every other category button
	/// falls through to the base navigation.
	/// </summary>
	public override void OnSelectedCategory(InteractiveMenuElement selectedItem)
	{
		if (selectedItem is ListButton button && button.loadedObject is CreateGameProperty cgp &&
		    cgp == CreateGameProperty.GlobalRules)
		{
			PushRootCategory(cgp);
		}
		else
		{
			base.OnSelectedCategory(selectedItem);
		}
	}

	/// <summary>
	/// Fills one category row with its current value text and tints the label blue when the rule
	/// differs from the game's default. How "modified" is decided depends on the kind of property,
	/// as each case below shows.
	/// </summary>
	protected override void ConfigureCategoryItem(CreateGameCategoryItem categoryItem)
	{
		var category = (CreateGameProperty) categoryItem.loadedObject;
		categoryItem.buttonText.text = TextDisplay.GetLabelForCreateGameProperty(category);
		switch (category)
		{
		case CreateGameProperty.GlobalRules:
			categoryItem.valueLabel.text = ">>>";
			// The global rules entry shows ">>>" because it opens a sub-page and has no single
			// value; it is tinted when any global rule is modified.
			ApplyModificationTint(categoryItem.buttonText, MenuPanel.gm.ruleSet.IsGlobalRuleModified());
			break;
		case CreateGameProperty.CreativeMode:
			categoryItem.valueLabel.text = MenuPanel.gm.ruleSet.DisplayValueForGlobal(CreateGameProperty.CreativeMode);
			ApplyModificationTint(categoryItem.buttonText, MenuPanel.gm.ruleSet.creativeMode);
			break;
		case CreateGameProperty.InfiniteMarkets:
			categoryItem.valueLabel.text = MenuPanel.gm.ruleSet.DisplayValueForGlobal(CreateGameProperty.InfiniteMarkets);
			ApplyModificationTint(categoryItem.buttonText, MenuPanel.gm.ruleSet.infiniteMarkets);
			break;
		case CreateGameProperty.TerraformingMode:
		case CreateGameProperty.MinecartsUseGravity:
		case CreateGameProperty.AllowStorageMoving:
		case CreateGameProperty.MinecartInventoryRestricted:
		case CreateGameProperty.AllowOreProspecting:
			// These boolean rules are tinted by comparing the derived value with
			// RuleSet.DefaultGlobalBool, so a rule explicitly set to its default value still shows
			// black.
			var boolRule = MenuPanel.gm.ruleSet.DerivedGlobalBool(category);
			categoryItem.valueLabel.text = TextDisplay.Text(boolRule ? "On" : "Off");
			ApplyModificationTint(categoryItem.buttonText, boolRule != 
														    RuleSet.DefaultGlobalBool(category));
			break;
		case CreateGameProperty.OverallProductionMultiplier:
		case CreateGameProperty.ResearchSpeedMultiplier:
		case CreateGameProperty.ResearchCostMultiplier:
		case CreateGameProperty.HappinessDecayMultiplier:
		case CreateGameProperty.ConsumptionSpeedMultiplier:
			categoryItem.valueLabel.text = MenuPanel.gm.ruleSet.DisplayValueForGlobal(category);
			// For multipliers, a stored global float of any value counts as modified, even one
			// equal to the default.
			ApplyModificationTint(categoryItem.buttonText, MenuPanel.gm.ruleSet.GetGlobalFloat(category) != null);
			break;
		case CreateGameProperty.MaxBaseLevel:
		case CreateGameProperty.MaxHouseLevel:
		case CreateGameProperty.MaxTechLevel:
		case CreateGameProperty.MaxPopulationLevel:
			categoryItem.valueLabel.text = MenuPanel.gm.ruleSet.DisplayValueForGlobal(category);
			// Level caps follow the same rule as multipliers: any stored int, not a differing
			// value, drives the tint.
			ApplyModificationTint(categoryItem.buttonText, MenuPanel.gm.ruleSet.GetGlobalInt(category) != null);
			break;
		case CreateGameProperty.RuleSetRecipes:
		case CreateGameProperty.RuleSetTrades:
		case CreateGameProperty.RuleSetResearch:
		case CreateGameProperty.RuleSetPathStructures:
		case CreateGameProperty.RuleSetStructureBlocks:
		case CreateGameProperty.RuleSetLogisticBlocks:
		case CreateGameProperty.RuleSetComputationalBlocks:
		case CreateGameProperty.RuleSetRailControl:
		case CreateGameProperty.RuleSetRailCars:
		case CreateGameProperty.RuleSetPowerPipes:
		case CreateGameProperty.RuleSetBuildings:
		case CreateGameProperty.RuleSetItems:
		case CreateGameProperty.RuleSetCursorTools:
		case CreateGameProperty.RuleSetFarmingActions:
		case CreateGameProperty.RuleSetItemConveyors:
		case CreateGameProperty.RuleSetNaturalResources:
			categoryItem.valueLabel.text = ">>>";
			// Entity list categories are tinted when any entity in the matching display category
			// has a modified override.
			var displayCategory = NestedMenu.DisplayCategoryForGameProperty(category);
			var isModified = MenuPanel.gm.ruleSet.IsItemInDisplayCategoryModified(displayCategory);
			ApplyModificationTint(categoryItem.buttonText, isModified);
			break;
		case CreateGameProperty.ObjectPropertySellValue:
		case CreateGameProperty.ObjectPropertyXpValue:
		case CreateGameProperty.ObjectPropertySellCategory:
		case CreateGameProperty.ObjectPropertyConsumptionTime:
		case CreateGameProperty.ObjectPropertyHappinessDuration:
			categoryItem.valueLabel.text = MenuPanel.gm.ruleSet.DisplayValueForEntityOverride(selectedObject, category);
			ApplyModificationTint(categoryItem.buttonText, MenuPanel.gm.ruleSet.IsEntityModified(selectedObject, category));
			// Sell, XP, consumption and happiness properties only apply to items with a
			// satisfaction category, so the row is disabled when the derived category is
			// ItemType.None.
			categoryItem.SetDisabledState(MenuPanel.gm.ruleSet.DerivedSatisfactionCategory(selectedObject) == ItemType.None);
			break;
		case CreateGameProperty.ObjectPropertyEnabled:
		case CreateGameProperty.ObjectPropertyCost:
		case CreateGameProperty.ObjectPropertyInput:
		case CreateGameProperty.ObjectPropertyOutput:
		case CreateGameProperty.ObjectPropertyProductionTime:
		case CreateGameProperty.ObjectPropertyNaturalResourceInput:
		case CreateGameProperty.ObjectPropertyPotentialRecipes:
		case CreateGameProperty.ObjectPropertyName:
		case CreateGameProperty.ObjectPropertyIcon:
		case CreateGameProperty.ObjectPropertyMaxCountPerTechLevel:
		case CreateGameProperty.ObjectPropertyMaxCountPerHappinessLevel:
		case CreateGameProperty.ObjectPropertyMaxCountPerResearchLevel:
		case CreateGameProperty.ObjectPropertySatisfactionCategory:
		case CreateGameProperty.ObjectPropertyPopulationProvided:
		case CreateGameProperty.ObjectPropertyMaxWorkers:
		case CreateGameProperty.ObjectPropertyWorkerBonus:
		case CreateGameProperty.ObjectPropertyTier:
		case CreateGameProperty.ObjectPropertyPreserveDepleted:
			categoryItem.valueLabel.text = MenuPanel.gm.ruleSet.DisplayValueForEntityOverride(selectedObject, category);
			ApplyModificationTint(categoryItem.buttonText, MenuPanel.gm.ruleSet.IsEntityModified(selectedObject, category));
			break;
		}
		
		// Each configured row gets the secondary-click handler, so right-clicking a property row
		// reaches OnObjectPropertySecondaryClick just as it does on entity rows.
		categoryItem.secondaryClickDelegate += OnObjectPropertySecondaryClick;
		// Labels are rebalanced after both texts are set, since their lengths are only known at
		// this point.
		categoryItem.RebalanceLabels();
	}

	/// <summary>
	/// Blue marks a modified rule and black an unchanged one; both AddBuildableObjectConfigRow and
	/// ConfigureCategoryItem use this tint.
	/// </summary>
	private void ApplyModificationTint(Text label, bool isModified)
	{
		label.color = isModified ? new Color(0f, 0.25f, 1f) : Color.black;
	}

	/// <summary>
	/// Builds the list rows for the current property. Entity categories list entities from
	/// Crafting.displayCategories, boolean rules list "On"/"Off" rows with the current one
	/// selected, and numeric and text properties get a single input element whose edit handler
	/// writes the rule back.
	/// </summary>
	protected override void ShowListItemsForCategory(CreateGameProperty type)
	{
		if (listItems == null)
		{
			listItems = new List<InteractiveMenuElement>();
		}

		// Only the potential-recipes page lets several checkboxes be on at once; every other list
		// is single-choice.
		listSelectionManager.allowMultiSelection = type == CreateGameProperty.ObjectPropertyPotentialRecipes;

		switch (type)
		{
		case CreateGameProperty.CreativeMode:
			AddItem("On");
			AddItem("Off");
			// The selected row is found by the "On"/"Off" string that
			// Preferences.StringValueForBool produces, so AddItem must use the same strings for
			// the current value to be highlighted.
			SelectItemWithObject(Preferences.StringValueForBool(MenuPanel.gm.ruleSet.creativeMode));
			break;
		case CreateGameProperty.InfiniteMarkets:
			AddItem("On");
			AddItem("Off");
			SelectItemWithObject(Preferences.StringValueForBool(MenuPanel.gm.ruleSet.infiniteMarkets));
			break;
		case CreateGameProperty.RuleSetItems:
			AddBuildableObjectsWithCategory(BuildCategoryType.Item);
			// The "+" button is added after the entity rows so that it sits last in the grid;
			// OnAddItemPressed relies on that order to keep it at the bottom.
			var addItemButton = GetMenuElement<LabelButton>(Menu.Instance.listButtonPrefab, listItemGrid.transform);
			listItems.Add(addItemButton);
			addItemButton.onSelectedDelegate += OnAddItemPressed;
			addItemButton.label.text = "+";
			break;
		case CreateGameProperty.RuleSetResearch:
		case CreateGameProperty.RuleSetPathStructures:
		case CreateGameProperty.RuleSetStructureBlocks:
		case CreateGameProperty.RuleSetLogisticBlocks:
		case CreateGameProperty.RuleSetComputationalBlocks:
		case CreateGameProperty.RuleSetRailControl:
		case CreateGameProperty.RuleSetRailCars:
		case CreateGameProperty.RuleSetPowerPipes:
		case CreateGameProperty.RuleSetBuildings:
		case CreateGameProperty.RuleSetFarmingActions:
		case CreateGameProperty.RuleSetItemConveyors:
		case CreateGameProperty.RuleSetNaturalResources:
			var category = NestedMenu.DisplayCategoryForGameProperty(type);
			AddBuildableObjectsWithCategory(category);
			break;
		case CreateGameProperty.RuleSetRecipes:
			AddBuildableObjectsWithCategory(BuildCategoryType.Recipe);

			var addButton = GetMenuElement<LabelButton>(Menu.Instance.listButtonPrefab, listItemGrid.transform);
			listItems.Add(addButton);
			addButton.onSelectedDelegate += OnAddRecipePressed;
			addButton.label.text = "+";
			break;
		case CreateGameProperty.RuleSetTrades:
			AddBuildableObjectsWithCategory(BuildCategoryType.Trades);

			var addTradeButton = GetMenuElement<LabelButton>(Menu.Instance.listButtonPrefab, listItemGrid.transform);
			listItems.Add(addTradeButton);
			// Trades reuse the recipe add handler, which tells trades apart from recipes by
			// checking selectedProperty.
			addTradeButton.onSelectedDelegate += OnAddRecipePressed;
			addTradeButton.label.text = "+";
			break;
		case CreateGameProperty.RuleSetCursorTools:
			// Cursor tools have no display category, so the two editable tools are added by id
			// directly.
			AddBuildableObjectConfigRow(EntityId.FromCursorTool(CursorTool.RemoveResource));
			AddBuildableObjectConfigRow(EntityId.FromCursorTool(CursorTool.ModifyTerrainHeight));
			break;
		case CreateGameProperty.ObjectPropertyEnabled:
			AddItem("On");
			AddItem("Off");
			// An entity with no override is treated as enabled, so "On" is preselected unless an
			// override says otherwise.
			var enabled = true;
			if (MenuPanel.gm.ruleSet.overrides.TryGetValue(selectedObject, out EntityOverride existingOverride))
			{
				enabled = existingOverride.isEnabled;
			}

			SelectItemWithObject(Preferences.StringValueForBool(enabled));
			break;
		case CreateGameProperty.ObjectPropertyName:
			var textElement = GetTextElement(Menu.Instance.textInputPrefab, false);
			textElement.isClickable = true;
			textElement.buttonText.text = string.Empty;
			textElement.onEditedText += OnNameModified;
			// The field starts with the derived name, meaning the override name if set, so editing
			// begins from what the player currently sees.
			textElement.inputField.text = MenuPanel.gm.ruleSet.DerivedNameForEntity(selectedObject);
			var textRect = textElement.inputField.GetComponent<RectTransform>();
			// Stretches the input field over the whole row, with a 3-unit inset on each side,
			// since this row has no separate label.
			textRect.anchorMin = Vector2.zero;
			textRect.offsetMin = new Vector2(3, 3);
			textRect.offsetMax = new Vector2(-3, -3);
			break;
		case CreateGameProperty.ObjectPropertyIcon:
			var iconTextElement = GetTextIconElement(false);
			iconTextElement.iconImage.sprite = IconManager.SpriteForEntity(selectedObject);
			iconTextElement.buttonText.text = TextDisplay.Text("LoadFile");
			iconTextElement.inputField.text = string.Empty;
			iconTextElement.inputField.contentType = TMP_InputField.ContentType.Standard;
			iconTextElement.isClickable = false;
			// The text typed here is treated as a file path; ParseIconFromFileName loads the image
			// from it when the edit ends.
			iconTextElement.onEditedText += ParseIconFromFileName;
			break;
		case CreateGameProperty.ObjectPropertySatisfactionCategory:
		{
			// Satisfaction categories only exist for items, so any other entity leaves this page
			// empty.
			if (!selectedObject.TryAsItem(out ItemType selectedItem)) return;
			
			// Offers None, the item itself, its default house category and its current derived
			// category, each only once, then a Custom row that opens the full picker. For example,
			// item A with default category B and an override to C gets rows None, A, B, C, Custom;
			// if the override is B, the rows are None, A, B, Custom.
			AddItemSelectionRow(ItemType.None);
			AddItemSelectionRow(selectedItem);
			var derivedSatisfactionCategory = MenuPanel.gm.ruleSet.DerivedSatisfactionCategory(selectedObject);
			
			var defaultHouseSellData = ItemType.None;
			if (Data.Instance.houseSellData.TryGetValue(selectedItem, out HouseSellData value))
			{
				defaultHouseSellData = value.satisfactionCategory;
			}
			
			if (defaultHouseSellData != ItemType.None && defaultHouseSellData != selectedItem)
			{
				AddItemSelectionRow(defaultHouseSellData);
			}

			if (derivedSatisfactionCategory != ItemType.None &&
			    derivedSatisfactionCategory != selectedItem && 
			    derivedSatisfactionCategory != defaultHouseSellData)
			{
				AddItemSelectionRow(derivedSatisfactionCategory);
			}
			
			var customRow = GetMenuElement<LabelButton>(Menu.Instance.listButtonPrefab, listItemGrid.transform);
			listItems.Add(customRow);
			customRow.onSelectedDelegate += OnCustomSatisfactionCategoryPressed;
			customRow.label.text = TextDisplay.Text("Custom");
			break;
		}
		case CreateGameProperty.ObjectPropertySellCategory:
			// None is skipped inside the loop and added after it, so it always comes last in the
			// list whatever its position in marketSellCategories.
			foreach (var itemType in Crafting.marketSellCategories)
			{
				if (itemType == ItemType.None) continue;
				
				AddItemSelectionRow(itemType);
			}
				
			var noneListItem = AddItemSelectionRow(ItemType.None);
			// The row is null when the search filter rejects it, so the sell-category icon is only
			// set on a row that exists.
			if (noneListItem != null)
			{
				noneListItem.iconImage.sprite = IconManager.SpriteForSellCategory(ItemType.None);
				// The icon is hidden when there is no sprite for the None category, so no empty
				// image frame is drawn.
				noneListItem.iconImage.enabled = noneListItem.iconImage.sprite != null;
			}
			
			SelectItemWithObject(MenuPanel.gm.ruleSet.DerivedSellCategory(selectedObject));
			break;
		case CreateGameProperty.ObjectPropertyXpValue:
		{
			var value = MenuPanel.gm.ruleSet.DerivedXpValue(selectedObject);
			var textIconElement = GetTextIconElement(false);
			textIconElement.iconImage.sprite = IconManager.SpriteForItem(ItemType.UtilityExperiencePoint);
			textIconElement.buttonText.text = string.Empty;
			textIconElement.inputField.text = TextDisplay.LocalizedNumber(value);
			// XP is entered as a whole number, while the two time properties below accept
			// decimals.
			textIconElement.inputField.contentType = TMP_InputField.ContentType.IntegerNumber;
			textIconElement.isClickable = false;
			textIconElement.onEditedText += ParseXpValueLevelFromInputField;
			break;
		}
		case CreateGameProperty.ObjectPropertyHappinessDuration:
		{
			var value = MenuPanel.gm.ruleSet.DerivedHappinessDuration(selectedObject);
			var textIconElement = GetTextIconElement(false);
			textIconElement.iconImage.sprite = IconManager.SpriteForItem(ItemType.UtilityProductionTime);
			textIconElement.buttonText.text = string.Empty;
			textIconElement.inputField.text = TextDisplay.LocalizedNumber(value);
			textIconElement.inputField.contentType = TMP_InputField.ContentType.DecimalNumber;
			textIconElement.isClickable = false;
			textIconElement.onEditedText += ParseHappinessDurationFromInputField;
			break;
		}
		case CreateGameProperty.ObjectPropertyConsumptionTime:
		{
			var value = MenuPanel.gm.ruleSet.DerivedConsumptionTime(selectedObject);
			var textIconElement = GetTextIconElement(false);
			textIconElement.iconImage.sprite = IconManager.SpriteForItem(ItemType.UtilityProductionTime);
			textIconElement.buttonText.text = string.Empty;
			textIconElement.inputField.text = TextDisplay.LocalizedNumber(value);
			textIconElement.inputField.contentType = TMP_InputField.ContentType.DecimalNumber;
			textIconElement.isClickable = false;
			textIconElement.onEditedText += ParseConsumptionTimeFromInputField;
			break;
		}
		case CreateGameProperty.ObjectPropertyNaturalResourceInput:
		{
			// The cost editor starts from an empty entry list that ShowCostEntries fills, so
			// entries from a previously opened property do not carry over.
			visibleCostEntries.Clear();

			var resources = MenuPanel.gm.ruleSet.DerivedExternallyRequiredResource(selectedObject);
			
			ShowCostEntries(resources, EntityType.NaturalResource);
			
			// Natural resource input takes a single entry, so the add button only appears while
			// the list is empty.
			if (resources == null || resources.items.Count == 0)
			{
				AppendAddCostItemButton();
			}
			break;
		}
		case CreateGameProperty.ObjectPropertySellValue:
		{
			visibleCostEntries.Clear();

			var cost = MenuPanel.gm.ruleSet.DerivedSellValue(selectedObject);
			
			ShowCostEntries(cost, EntityType.Item);
			
			// As with natural resources, a new sell value entry can only be added when none
			// exists.
			if (cost == null || cost.items.Count == 0)
			{
				AppendAddCostItemButton();
			}
			
			break;
		}
		case CreateGameProperty.ObjectPropertyCost:
		{
			visibleCostEntries.Clear();

			ItemList cost = null;
			// Uses the override cost when one is set, otherwise the default cost, so editing
			// always starts from the cost currently in effect.
			if (MenuPanel.gm.ruleSet.overrides.TryGetValue(selectedObject, out EntityOverride objectOverride) && 
			    objectOverride.cost != null)
			{
				cost = objectOverride.cost;
			}
			else
			{
				cost = Crafting.DefaultCost(selectedObject);
			}

			ShowCostEntries(cost, EntityType.Item);
			AppendAddCostItemButton();
			break;
		}
		case CreateGameProperty.ObjectPropertyInput:
		{
			visibleCostEntries.Clear();
			
			ItemList inputs = null;
			// Inputs fall back to the default recipe definition when there is no override; for a
			// custom recipe with no defaults the list stays null and only the add button appears.
			if (MenuPanel.gm.ruleSet.overrides.TryGetValue(selectedObject, out EntityOverride entityOverride) && 
			    entityOverride.inputs != null)
			{
				inputs = entityOverride.inputs;
			}
			else if (selectedObject.TryAsRecipe(out RecipeType recipeType) && 
			         Data.Instance.defaultRecipeDefs.TryGetValue(recipeType, out Recipe default_recipe))
			{
				inputs = default_recipe.inputs;
			}

			ShowCostEntries(inputs, EntityType.Item);
			AppendAddCostItemButton();
			break;
		}
		case CreateGameProperty.ObjectPropertyOutput:
		{
			visibleCostEntries.Clear();
			
			ItemList outputs = null;
			if (MenuPanel.gm.ruleSet.overrides.TryGetValue(selectedObject, out EntityOverride entityOverride) && 
			    entityOverride.outputs != null)
			{
				outputs = entityOverride.outputs;
			}
			else if (selectedObject.TryAsRecipe(out RecipeType recipeType) && 
			         Data.Instance.defaultRecipeDefs.TryGetValue(recipeType, out Recipe default_recipe))
			{
				outputs = default_recipe.outputs;
			}

			ShowCostEntries(outputs, EntityType.Item);
			AppendAddCostItemButton();
			break;
		}
		case CreateGameProperty.ObjectPropertyProductionTime:
			// Only recipes have a production time; for other entities the page is left empty.
			if (selectedObject.TryAsRecipe(out RecipeType productionRecipeType))
			{
				var productionTimeText = GetTextIconElement(false);
				productionTimeText.iconImage.sprite = IconManager.SpriteForItem(ItemType.UtilityProductionTime);
				productionTimeText.buttonText.text = TextDisplay.GetLabelForCreateGameProperty(type);
				// The field shows the derived time with float.ToString, not the localized
				// formatting used by the other numeric fields.
				productionTimeText.inputField.text = MenuPanel.gm.ruleSet.DerivedProductionTime(selectedObject).ToString();
				productionTimeText.inputField.contentType = TMP_InputField.ContentType.DecimalNumber;
				productionTimeText.isClickable = false;
				productionTimeText.onEditedText += ParseProductionTimeFromInputField;
			}
			break;

		case CreateGameProperty.ObjectPropertyPotentialRecipes:
			if (selectedObject.TryAsBuilding(out BuildingType buildingType))
			{
				// Fills a shared reusable list, cleared first, with the recipes currently assigned
				// to this building and uses it only for the membership checks below.
				var selectedRecipes = GameUtility.Instance.reusableRecipeTypeList;
				selectedRecipes.Clear();
				MenuPanel.gm.ruleSet.DerivedRecipesForBuilding(buildingType, selectedRecipes);

				foreach (var entityId in Crafting.displayCategories[BuildCategoryType.Recipe])
				{
					if (!entityId.TryAsRecipe(out RecipeType recipeType)) continue;
					
					var recipe = Crafting.GetRecipe(recipeType);
					// Disabled recipes are left out, so they cannot be assigned from this page.
					if (recipe == null || !recipe.enabled) continue;

					var label = TextDisplay.LabelForRecipeType(recipeType);
					
					if (!PassesSearch(label)) continue;

					var toggle = GetGenericItem<CheckboxListItem>(Menu.Instance.checkboxItemPrefab);
					toggle.SetSelectionState(selectedRecipes.Contains(recipeType));
					toggle.loadedObject = recipeType;
					// The delegate is assigned rather than added, so a reused checkbox element
					// ends up with exactly one handler.
					toggle.onSelectedDelegate = OnRecipeAssignmentToggleChanged;
					toggle.buttonText.text = label;
				}
			}
			break;
		case CreateGameProperty.ObjectPropertyMaxCountPerTechLevel:
		case CreateGameProperty.ObjectPropertyMaxCountPerHappinessLevel:
		case CreateGameProperty.ObjectPropertyMaxCountPerResearchLevel:
		case CreateGameProperty.ObjectPropertyPopulationProvided:
			var maxCountText = GetTextElement(Menu.Instance.textInputPrefab, false);
			maxCountText.isClickable = true;
			maxCountText.buttonText.text = TextDisplay.GetLabelForCreateGameProperty(type);
			maxCountText.onEditedText += OnMaxCountModified;
			
			// Counts are shown as a comma-separated list, for example 2,4,6, the same format
			// OnMaxCountModified parses back; a null array shows an empty field.
			var rawCounts = MenuPanel.gm.ruleSet.DerivedEntityIntArray(type, selectedObject);

			if (rawCounts == null)
			{
				maxCountText.inputField.text = string.Empty;
			}
			else
			{
				maxCountText.inputField.text = string.Join(",", rawCounts);
			}
			break;
		case CreateGameProperty.MaxBaseLevel:
		case CreateGameProperty.MaxHouseLevel:
		case CreateGameProperty.MaxTechLevel:
		case CreateGameProperty.MaxPopulationLevel:
			var maxLevelText = GetTextElement(Menu.Instance.textInputPrefab, false);
			maxLevelText.isClickable = true;
			maxLevelText.buttonText.text = TextDisplay.GetLabelForCreateGameProperty(type);
			maxLevelText.onEditedText += OnIntInputFieldModified;
			// Global level caps are edited as one integer; OnIntInputFieldModified clamps the
			// value.
			var maxLevelCount = MenuPanel.gm.ruleSet.DerivedGlobalInt(type);
			maxLevelText.inputField.text = TextDisplay.LocalizedNumber(maxLevelCount);
			break;
		case CreateGameProperty.ObjectPropertyMaxWorkers:
		case CreateGameProperty.ObjectPropertyTier:
			var maxWorkersText = GetTextElement(Menu.Instance.textInputPrefab, false);
			maxWorkersText.isClickable = true;
			maxWorkersText.buttonText.text = TextDisplay.GetLabelForCreateGameProperty(type);
			maxWorkersText.onEditedText += OnIntInputFieldModified;
			var maxWorkers = MenuPanel.gm.ruleSet.DerivedEntityInt(selectedObject, type);
			// Both properties are per-entity integers written through OnIntInputFieldModified's
			// entity branch.
			maxWorkersText.inputField.text = TextDisplay.LocalizedNumber(maxWorkers, true);
			break;
		case CreateGameProperty.ObjectPropertyWorkerBonus:
			var multiplier = MenuPanel.gm.ruleSet.DerivedMultiplier(type);
			// The bonus is shown as a percentage number next to a "%" label.
			var added = MenuPanel.gm.ruleSet.DerivedWorkerBonus(selectedObject);
			var bonusText = GetTextElement(Menu.Instance.textInputPrefab, false);
			bonusText.buttonText.text = "%";
			bonusText.inputField.text = TextDisplay.LocalizedNumber(added, true);
			bonusText.inputField.contentType = TMP_InputField.ContentType.IntegerNumber;
			bonusText.isClickable = false;
			bonusText.onEditedText += OnIntInputFieldModified;
			break;
		case CreateGameProperty.TerraformingMode:
		case CreateGameProperty.MinecartsUseGravity:
		case CreateGameProperty.AllowStorageMoving:
		case CreateGameProperty.MinecartInventoryRestricted:
		case CreateGameProperty.AllowOreProspecting:
			AddItem("On");
			AddItem("Off");
			SelectItemWithObject(Preferences.StringValueForBool(MenuPanel.gm.ruleSet.DerivedGlobalBool(type)));
			break;
		case CreateGameProperty.ObjectPropertyPreserveDepleted:
			AddItem("On");
			AddItem("Off");
			SelectItemWithObject(Preferences.StringValueForBool(MenuPanel.gm.ruleSet.DerivedEntityBool(selectedObject, type)));
			break;
		case CreateGameProperty.OverallProductionMultiplier:
		case CreateGameProperty.ResearchSpeedMultiplier:
		case CreateGameProperty.ResearchCostMultiplier:
		case CreateGameProperty.HappinessDecayMultiplier:
		case CreateGameProperty.ConsumptionSpeedMultiplier:
			// Multipliers are stored as fractions but shown as whole percentages; a multiplier of
			// 1.25 displays as 125.
			var gameMultiplier = MenuPanel.gm.ruleSet.DerivedMultiplier(type);
			var multiplierText = GetTextElement(Menu.Instance.textInputPrefab, false);
			multiplierText.buttonText.text = "%";
			multiplierText.inputField.text = TextDisplay.LocalizedNumber(Mathf.RoundToInt(gameMultiplier * 100));
			multiplierText.inputField.contentType = TMP_InputField.ContentType.IntegerNumber;
			multiplierText.isClickable = false;
			multiplierText.onEditedText += ParseMultiplierFromInputField;
			var inputRect = multiplierText.inputField.GetComponent<RectTransform>();
			// Anchors both elements to the right edge: the "%" label spans 4 to 26 units from the
			// edge (width 22) and the input field sits to its left from 26 to 148 units (width
			// 122), so the number is right-aligned beside its unit.
			inputRect.anchorMin = new Vector2(1f, 0f);
			inputRect.anchorMax = new Vector2(1f, 1f);
			inputRect.pivot = new Vector2(1f, 0.5f);
			inputRect.SetPosX(-26f);
			inputRect.SetWidth(122f);
			multiplierText.inputField.textComponent.alignment = TextAlignmentOptions.MidlineRight;
			var buttonRect = multiplierText.buttonText.GetComponent<RectTransform>();
			buttonRect.anchorMin = new Vector2(1f, 0f);
			buttonRect.anchorMax = new Vector2(1f, 1f);
			buttonRect.pivot = new Vector2(1f, 0.5f);
			buttonRect.SetPosX(-4f);
			buttonRect.SetWidth(22f);
			multiplierText.buttonText.alignment = TextAnchor.MiddleCenter;
			break;
		}
	}
	
	/// <summary>
	/// Adds or removes one recipe from the selected building's available recipes when its checkbox
	/// changes, then mirrors the state back onto the checkbox.
	/// </summary>
	private void OnRecipeAssignmentToggleChanged(InteractiveMenuElement sender)
	{
		if (sender is CheckboxListItem toggle)
		{
			var isOn = toggle.toggle.isOn;
			if (toggle.loadedObject is RecipeType recipeType)
			{
				var entityOverride = GetCurrentOverride();
				if (selectedObject.TryAsBuilding(out BuildingType buildingType))
				{
					entityOverride.SetAvailableRecipeState(buildingType, recipeType, isOn);
					toggle.SetSelectionState(isOn);
				}
			}
		}
		
		// The rule set is reapplied even when the sender is not a recipe checkbox.
		OnModifiedRuleSetItem();
	}

	/// <summary>
	/// Declares which property rows appear under each category. The keys match the categories
	/// pushed in OnSelectedCategory and OnSelectedItem, and ShouldDisplayProperty can still hide
	/// individual rows for particular buildings.
	/// </summary>
	public override void LoadPropertyDictionary()
	{
		base.LoadPropertyDictionary();
		propertyDictionary[CreateGameProperty.RuleSet] = new List<CreateGameProperty>()
		{
			CreateGameProperty.GlobalRules,
			CreateGameProperty.RuleSetBuildings,
			CreateGameProperty.RuleSetItemConveyors,
			CreateGameProperty.RuleSetRailCars,
			CreateGameProperty.RuleSetItems,
			CreateGameProperty.RuleSetRecipes,
			CreateGameProperty.RuleSetTrades,
			CreateGameProperty.RuleSetResearch,
			CreateGameProperty.RuleSetPathStructures,
			CreateGameProperty.RuleSetStructureBlocks,
			CreateGameProperty.RuleSetLogisticBlocks,
			CreateGameProperty.RuleSetComputationalBlocks,
			CreateGameProperty.RuleSetRailControl,
			CreateGameProperty.RuleSetPowerPipes,
			CreateGameProperty.RuleSetCursorTools,
			CreateGameProperty.RuleSetFarmingActions,
			CreateGameProperty.RuleSetNaturalResources,
		};
		propertyDictionary[CreateGameProperty.GlobalRules] = new List<CreateGameProperty>()
		{
			CreateGameProperty.CreativeMode,
			CreateGameProperty.InfiniteMarkets,
			CreateGameProperty.OverallProductionMultiplier,
			CreateGameProperty.ResearchCostMultiplier,
			CreateGameProperty.HappinessDecayMultiplier,
			CreateGameProperty.ConsumptionSpeedMultiplier,
			CreateGameProperty.MinecartsUseGravity,
			CreateGameProperty.MinecartInventoryRestricted,
			CreateGameProperty.AllowStorageMoving,
			CreateGameProperty.AllowOreProspecting,
			CreateGameProperty.MaxBaseLevel,
			CreateGameProperty.MaxHouseLevel,
			CreateGameProperty.MaxTechLevel,
			CreateGameProperty.MaxPopulationLevel,
		};
		propertyDictionary[CreateGameProperty.StructureProperties] = new List<CreateGameProperty>()
		{
			CreateGameProperty.ObjectPropertyName,
			CreateGameProperty.ObjectPropertyEnabled,
			CreateGameProperty.ObjectPropertyCost,
		};
		propertyDictionary[CreateGameProperty.BuildingProperties] = new List<CreateGameProperty>()
		{
			CreateGameProperty.ObjectPropertyName,
			CreateGameProperty.ObjectPropertyEnabled,
			CreateGameProperty.ObjectPropertyCost,
			CreateGameProperty.ObjectPropertyMaxWorkers,
			CreateGameProperty.ObjectPropertyPopulationProvided,
			CreateGameProperty.ObjectPropertyPotentialRecipes,
			CreateGameProperty.ObjectPropertyMaxCountPerTechLevel,
			CreateGameProperty.ObjectPropertyMaxCountPerHappinessLevel,
			CreateGameProperty.ObjectPropertyMaxCountPerResearchLevel,
		};
		propertyDictionary[CreateGameProperty.CursorToolProperties] = new List<CreateGameProperty>()
		{
			CreateGameProperty.ObjectPropertyEnabled,
			CreateGameProperty.ObjectPropertyCost,
		};
		propertyDictionary[CreateGameProperty.NaturalResourceProperties] = new List<CreateGameProperty>()
		{
			CreateGameProperty.ObjectPropertyName,
			CreateGameProperty.ObjectPropertyPreserveDepleted,
		};
		propertyDictionary[CreateGameProperty.FarmingActionProperties] = new List<CreateGameProperty>()
		{
			CreateGameProperty.ObjectPropertyEnabled,
			CreateGameProperty.ObjectPropertyCost,
		};
		propertyDictionary[CreateGameProperty.ItemConveyorProperties] = new List<CreateGameProperty>()
		{
			CreateGameProperty.ObjectPropertyName,
			CreateGameProperty.ObjectPropertyEnabled,
			CreateGameProperty.ObjectPropertyCost,
		};
		propertyDictionary[CreateGameProperty.ProductionRecipeProperties] = new List<CreateGameProperty>()
		{
			CreateGameProperty.ObjectPropertyName,
			CreateGameProperty.ObjectPropertyEnabled,
			CreateGameProperty.ObjectPropertyInput,
			CreateGameProperty.ObjectPropertyOutput,
			CreateGameProperty.ObjectPropertyProductionTime,
			CreateGameProperty.ObjectPropertyNaturalResourceInput,
		};
		propertyDictionary[CreateGameProperty.TradeRecipeProperties] = new List<CreateGameProperty>()
		{
			CreateGameProperty.ObjectPropertyName,
			CreateGameProperty.ObjectPropertyEnabled,
			CreateGameProperty.ObjectPropertyInput,
			CreateGameProperty.ObjectPropertyOutput,
			CreateGameProperty.ObjectPropertyTier,
		};
		propertyDictionary[CreateGameProperty.ItemProperties] = new List<CreateGameProperty>()
		{
			CreateGameProperty.ObjectPropertyName,
			CreateGameProperty.ObjectPropertyEnabled,
			CreateGameProperty.ObjectPropertyIcon,
			CreateGameProperty.ObjectPropertySatisfactionCategory,
			CreateGameProperty.ObjectPropertySellValue,
			CreateGameProperty.ObjectPropertySellCategory,
			CreateGameProperty.ObjectPropertyConsumptionTime,
			CreateGameProperty.ObjectPropertyHappinessDuration,
			CreateGameProperty.ObjectPropertyXpValue,
		};
	}

	/// <summary>
	/// Hides building properties that do not apply to a given building. Entities that are not
	/// buildings show every listed property.
	/// </summary>
	protected override bool ShouldDisplayProperty(CreateGameProperty p)
	{
		if (selectedObject.TryAsBuilding(out BuildingType buildingType))
		{
			switch (p)
			{
			case CreateGameProperty.ObjectPropertyPopulationProvided:
				// Population provided and research-level counts only appear for Lodge and Base.
				return buildingType == BuildingType.Lodge || buildingType == BuildingType.Base;
			case CreateGameProperty.ObjectPropertyMaxCountPerResearchLevel:
				return buildingType == BuildingType.Lodge || buildingType == BuildingType.Base;
			case CreateGameProperty.ObjectPropertyMaxWorkers:
			case CreateGameProperty.ObjectPropertyWorkerBonus:
				return false;
			case CreateGameProperty.ObjectPropertyPotentialRecipes:
				// Base, Lodge and School never show recipe assignment, and other buildings show it
				// only when they have a default definition that is not a market.
				if (buildingType == BuildingType.Base || 
				    buildingType == BuildingType.Lodge ||
				    buildingType == BuildingType.School)
				{
					return false;
				}
				
				return Data.Instance.defaultBuildingDefs.TryGetValue(buildingType, out BuildingDef buildingDef) && 
				       !buildingDef.isMarket;
			}
		}
		
		return true;
	}

	/// <summary>
	/// Creates a new custom item: reserves the next item id, registers an override named "Custom",
	/// reapplies the rule set, then adds the item's row.
	/// </summary>
	private void OnAddItemPressed(InteractiveMenuElement pressedElement)
	{
		EntityId entityId = MenuPanel.gm.ruleSet.GetNextId(EntityType.Item);
		EntityOverride entityOverride = new EntityOverride(entityId);
		entityOverride.name = TextDisplay.Text("Custom");
		MenuPanel.gm.ruleSet.overrides[entityId] = entityOverride;
		OnModifiedRuleSetItem();
		AddBuildableObjectConfigRow(entityId);
		// When the new row was appended as the last child, the "+" button is the second-to-last
		// child; moving it to the end keeps it below all entity rows.
		listItemGrid.transform.GetChild(listItemGrid.transform.childCount - 2).SetAsLastSibling();
	}

	/// <summary>
	/// Creates a new custom recipe with a 2 second production time, or a trade recipe with 0.1
	/// seconds when the trades list is open, registers it and adds its row above the "+" button.
	/// </summary>
	private void OnAddRecipePressed(InteractiveMenuElement pressedElement)
	{
		var nextId = MenuPanel.gm.ruleSet.GetNextId(EntityType.Recipe);
		EntityOverride @override = new EntityOverride(nextId);
		@override.name = TextDisplay.Text("Custom");
		@override.productionTime = new PropertyItem<float>(2.0f);
		if (selectedProperty == CreateGameProperty.RuleSetTrades)
		{
			// Stores the category rule as the enum's int value, the same way the satisfaction and
			// sell category rules are stored.
			@override.SetEntityRule(CreateGameProperty.ObjectPropertyCategory, (int)RecipeCategory.Trade);
			@override.productionTime.InitializeValue(0.1f);
		}
		MenuPanel.gm.ruleSet.overrides[nextId] = @override;
		OnModifiedRuleSetItem();
		AddBuildableObjectConfigRow(nextId);
		listItemGrid.transform.GetChild(listItemGrid.transform.childCount - 2).SetAsLastSibling();
	}

	/// <summary>
	/// Writes the XP value from the field. An empty field resets the rule, and a value equal to the
	/// derived one is ignored, so leaving an unchanged field does not mark the rule set as custom.
	/// </summary>
	private void ParseXpValueLevelFromInputField(InteractiveMenuElement sender)
	{
		if (sender is TextElement textElement)
		{
			if (textElement.inputField.text.Length == 0)
			{
				MenuPanel.gm.ruleSet.Reset(selectedProperty);
				OnModifiedRuleSetItem();
				return;
			}
			
			// Unparsable text writes nothing and leaves the field as typed.
			if (LocalizationManager.TryParseIntLocalized(textElement.inputField.text, out int value) &&
				value != MenuPanel.gm.ruleSet.DerivedXpValue(selectedObject))
			{
				MenuPanel.gm.ruleSet.SetEntityRule(selectedObject, selectedProperty, value);
				OnModifiedRuleSetItem();
			}
		}
	}

	/// <summary>
	/// Same flow as the XP handler but parses a float; an empty field resets the property and an
	/// unchanged or unparsable value writes nothing.
	/// </summary>
	private void ParseHappinessDurationFromInputField(InteractiveMenuElement sender)
	{
		if (sender is TextElement textElement)
		{
			if (textElement.inputField.text.Length == 0)
			{
				MenuPanel.gm.ruleSet.Reset(selectedProperty);
				OnModifiedRuleSetItem();
				return;
			}
			
			if (float.TryParse(textElement.inputField.text, out float value) &&
				value != MenuPanel.gm.ruleSet.DerivedHappinessDuration(selectedObject))
			{
				MenuPanel.gm.ruleSet.SetEntityRule(selectedObject, selectedProperty, value);
				OnModifiedRuleSetItem();
			}
		}
	}

	/// <summary>
	/// Same flow as the happiness duration handler, applied to the consumption time rule.
	/// </summary>
	private void ParseConsumptionTimeFromInputField(InteractiveMenuElement sender)
	{
		if (sender is TextElement textElement)
		{
			if (textElement.inputField.text.Length == 0)
			{
				MenuPanel.gm.ruleSet.Reset(selectedProperty);
				OnModifiedRuleSetItem();
				return;
			}
			
			if (float.TryParse(textElement.inputField.text, out float value) &&
				value != MenuPanel.gm.ruleSet.DerivedConsumptionTime(selectedObject))
			{
				MenuPanel.gm.ruleSet.SetEntityRule(selectedObject, selectedProperty, value);
				OnModifiedRuleSetItem();
			}
		}
	}

	/// <summary>
	/// Loads an icon from the file path typed into the field. A path to a file that does not exist
	/// is ignored; otherwise the bytes are kept on the override, turned into a sprite and shown at
	/// once.
	/// </summary>
	private void ParseIconFromFileName(InteractiveMenuElement sender)
	{
		if (sender is TextElement textElement)
		{
			var fileName = textElement.inputField.text;
			if (fileName == null || !File.Exists(fileName)) return;

			var bytes = File.ReadAllBytes(fileName);
		
			var entityOverride = GetCurrentOverride();
			entityOverride.iconTextureBytes = bytes;
			entityOverride.LoadIconSpriteFromTextureBytes();
			textElement.iconImage.sprite = entityOverride.sprite;
			OnModifiedRuleSetItem();
		}
	}

	/// <summary>
	/// Turns the percentage in the field into a stored multiplier. An empty field removes the
	/// global rule so the default applies again; an unchanged value writes nothing.
	/// </summary>
	private void ParseMultiplierFromInputField(InteractiveMenuElement sender)
	{
		if (sender is TextElement textElement)
		{
			if (textElement.inputField.text.Length == 0)
			{
				MenuPanel.gm.ruleSet.globalRules.Remove(selectedProperty);
				OnModifiedRuleSetItem();
				return;
			}
			
			if (LocalizationManager.TryParseIntLocalized(textElement.inputField.text, out int intValue))
			{
				// Integer path: "150" becomes 1.5.
				var floatValue = intValue / 100f ;
				if (floatValue != MenuPanel.gm.ruleSet.DerivedMultiplier(selectedProperty))
				{
					MenuPanel.gm.ruleSet.SetGlobalFloat(selectedProperty, floatValue);
					OnModifiedRuleSetItem();
				}
			}
			else if (float.TryParse(textElement.inputField.text, out float value))
			{
				// Used when the text is not a valid integer but parses as a float: "12.7" rounds
				// to 13 and becomes 0.13.
				var floatValue = Mathf.RoundToInt(value) / 100f ;
				if (floatValue != MenuPanel.gm.ruleSet.DerivedMultiplier(selectedProperty))
				{
					MenuPanel.gm.ruleSet.SetGlobalFloat(selectedProperty, floatValue);
					OnModifiedRuleSetItem();
				}
			}

			else
			{
				// Text that parses as neither is replaced with the current multiplier as a
				// percentage, for example 0.5 shows as 50.
				var multiplier = MenuPanel.gm.ruleSet.DerivedMultiplier(selectedProperty);
				textElement.inputField.text = TextDisplay.LocalizedNumber(Mathf.RoundToInt(multiplier * 100));
			}
		}
	}

	/// <summary>
	/// Sets a recipe's production time from the field. Text that is not a float restores the
	/// recipe's current crafting time; a valid value always writes, even if unchanged.
	/// </summary>
	private void ParseProductionTimeFromInputField(InteractiveMenuElement sender)
	{
		if (sender is TextElement textElement && 
		    selectedObject.TryAsRecipe(out RecipeType recipeType))
		{
			var recipe = Crafting.GetRecipe(recipeType);
			if (recipe == null)
			{
				Debug.LogError("Could not find recipe template");
				return;
			}
			
			if (!float.TryParse(textElement.inputField.text, out float value))
			{
				textElement.inputField.text = recipe.craftingTime.ToString();
				return;
			}

			var @override = GetCurrentOverride();
			// The property holder is created on first edit so InitializeValue has something to
			// write into.
			if (@override.productionTime == null)
			{
				@override.productionTime = new PropertyItem<float>();
			}
			@override.productionTime.InitializeValue(value);
			OnModifiedRuleSetItem();
		}
	}

	/// <summary>
	/// Removes one cost entry from the visible list, then rewrites the whole stored list from the
	/// remaining entries and redraws the page.
	/// </summary>
	private void OnClickedRemoveCostEntry(InteractiveMenuElement sender)
	{
		if (sender is LabelButton button && button.loadedObject is CostEntry costEntry)
		{
			Menu.Instance.HidePopupMenu();
			visibleCostEntries.Remove(costEntry);
			ApplyCostsToSelectedObject();
			OnModifiedRuleSetItem();
			DisplayAllCurrent();
		}
	}
	
	/// <summary>
	/// Stores the field text as the override name without any check, so an empty field stores an
	/// empty name.
	/// </summary>
	private void OnNameModified(InteractiveMenuElement sender)
	{
		if (sender is TextElement textElement)
		{
			var entityOverride = GetCurrentOverride();
			entityOverride.name = textElement.inputField.text;
			OnModifiedRuleSetItem();
		}			
	}

	/// <summary>
	/// Writes integer fields. Empty or unparsable text counts as 0, the global level caps are
	/// clamped to their ranges, any other property is written as an entity rule, and the field then
	/// shows the value actually stored.
	/// </summary>
	private void OnIntInputFieldModified(InteractiveMenuElement sender)
	{
		if (sender is TextElement textElement)
		{
			if (textElement.inputField.text.Length == 0 || 
			    !LocalizationManager.TryParseIntLocalized(textElement.inputField.text, out int value))
			{
				value = 0;
			}
			
			if (selectedProperty == CreateGameProperty.MaxBaseLevel)
			{
				// Clamped to 1..10: an input of 0 stores 1 and an input of 25 stores 10.
				if (value < 1)
				{
					value = 1;
				} else if (value > 10)
				{
					value = 10;
				}
				MenuPanel.gm.ruleSet.SetGlobalInt(selectedProperty, value);
			}
			else if (selectedProperty == CreateGameProperty.MaxHouseLevel)
			{
				if (value < 1)
				{
					value = 1;
				} else if (value > 10)
				{
					value = 10;
				}
				MenuPanel.gm.ruleSet.SetGlobalInt(selectedProperty, value);
			}
			else if (selectedProperty == CreateGameProperty.MaxTechLevel)
			{
				if (value < 1)
				{
					value = 1;
				} else if (value > 10)
				{
					value = 10;
				}
				MenuPanel.gm.ruleSet.SetGlobalInt(selectedProperty, value);
			}
			else if (selectedProperty == CreateGameProperty.MaxPopulationLevel)
			{
				// The population cap's upper bound comes from Data.MaxPopulationLevel rather than
				// 10.
				if (value < 1)
				{
					value = 1;
				}
				else if (value > Data.MaxPopulationLevel)
				{
					value = Data.MaxPopulationLevel;
				}
				MenuPanel.gm.ruleSet.SetGlobalInt(selectedProperty, value);
			}
			else
			{
				// For entity integers such as max workers, tier and worker bonus, unparsable text
				// stores 0 without clamping.
				var @override = GetCurrentOverride();
				@override.SetEntityRule(selectedProperty, value);
			}
			
			textElement.inputField.text = TextDisplay.LocalizedNumber(value);
		}

		OnModifiedRuleSetItem();
	}

	/// <summary>
	/// Parses a comma-separated list such as "1,2,3" into an int array for the current max-count
	/// property. An empty field stores an empty array; if any part fails to parse, nothing is
	/// stored and the field keeps its text.
	/// </summary>
	private void OnMaxCountModified(InteractiveMenuElement sender)
	{
		if (sender is TextElement textElement)
		{
			var entityOverride = GetCurrentOverride();
			if (textElement.inputField.text.Length == 0)
			{
				entityOverride.SetEntityRule(selectedProperty, Array.Empty<int>());
			}
			else
			{
				var strings = textElement.inputField.text.Split(',');
				var values = new int[strings.Length];
				var allValid = true;
				for (int i = 0; i < strings.Length; i++)
				{
					if (LocalizationManager.TryParseIntLocalized(strings[i], out int value))
					{
						values[i] = value;
					}
					else
					{
						allValid = false;
						break;
					}
				}
				
				if (allValid)
				{
					entityOverride.SetEntityRule(selectedProperty, values);
				}
			}
			
			OnModifiedRuleSetItem();
		}
	}

	/// <summary>
	/// Returns the selected entity's override, creating and registering an empty one on first use,
	/// so edit handlers can write to it without checking for existence.
	/// </summary>
	private EntityOverride GetCurrentOverride()
	{
		var exists = MenuPanel.gm.ruleSet.overrides.TryGetValue(selectedObject, out EntityOverride entityOverride);
		if (!exists)
		{
			entityOverride = new EntityOverride(selectedObject);
			MenuPanel.gm.ruleSet.overrides[selectedObject] = entityOverride;
		}

		return entityOverride;
	}
	
	/// <summary>
	/// Rebuilds the stored list for the current cost-type property from visibleCostEntries. No
	/// entries stores an explicit empty list via SetEmptyCost; otherwise the list is cleared and
	/// each entry is added again in display order.
	/// </summary>
	private void ApplyCostsToSelectedObject()
	{
		var entityOverride = GetCurrentOverride();
		if (visibleCostEntries.Count == 0)
		{
			entityOverride.SetEmptyCost(selectedProperty);
		}
		else
		{
			entityOverride.ClearCost(selectedProperty);
			// The cost list is created here whichever list property is being edited.
			if (entityOverride.cost == null)
			{
				entityOverride.cost = new ItemList();
			}
			
			foreach (CostEntry visibleCostEntry in visibleCostEntries)
			{
				if (selectedProperty == CreateGameProperty.ObjectPropertyCost)
				{
					// The list fields are passed by reference so AddCost can write to the field
					// itself.
					entityOverride.AddCost(visibleCostEntry, ref entityOverride.cost);
				}
				else if (selectedProperty == CreateGameProperty.ObjectPropertyInput)
				{
					entityOverride.AddCost(visibleCostEntry, ref entityOverride.inputs);
				}
				else if (selectedProperty == CreateGameProperty.ObjectPropertyOutput)
				{
					entityOverride.AddCost(visibleCostEntry, ref entityOverride.outputs);
				}
				else if (selectedProperty == CreateGameProperty.ObjectPropertySellValue)
				{
					entityOverride.AddCost(visibleCostEntry, ref entityOverride.sellValue);
				}
				else
				{
					// Any other property, such as natural resource input, is stored as an ItemList
					// entity rule; natural resource entries are first converted to their item
					// type.
					ItemType itemType;
					if (visibleCostEntry.entityId.type == EntityType.NaturalResource)
					{
						itemType = Item.ItemFromNaturalResource(visibleCostEntry.entityId.AsNaturalResource);
					}
					else
					{
						itemType = visibleCostEntry.itemType;
					}

					// Entries after the first append to the list made for the first entry.
					if (entityOverride.GetOrCreateEntityRules().TryGetValue(selectedProperty, out object list) && 
					    list is ItemList itemList)
					{
						itemList.AddItem(itemType, visibleCostEntry.count);
					}
					else
					{
						var newItemList = new ItemList();
						newItemList.AddItem(itemType, visibleCostEntry.count);
						entityOverride.SetEntityRule(selectedProperty, newItemList);
					}
				}
			}
		}
	}

	/// <summary>
	/// Called back when a cost entry changes; every change rewrites the whole list from the visible
	/// entries.
	/// </summary>
	protected override void ApplyCostChanges()
	{
		ApplyCostsToSelectedObject();
		OnModifiedRuleSetItem();
	}

	/// <summary>
	/// Handles a click on a list row according to the open property: "On"/"Off" rows set boolean
	/// rules, entity rows open that entity's property page, and category rows assign sell or
	/// satisfaction categories. Every ListButton click is then passed to the base handler.
	/// </summary>
	protected override void OnSelectedItem(InteractiveMenuElement selectedItem)
	{
		var didClickOnSpecificItem = false;
		if (selectedItem is ListButton button)
		{
			switch (selectedProperty)
			{
				case CreateGameProperty.CreativeMode:
					// Rows carry "On" or "Off" as their loaded object, so comparing with "On"
					// gives the boolean.
					MenuPanel.gm.ruleSet.creativeMode = button.loadedObject.Equals("On");
					// Flags the research panel layout as stale after creative mode changes.
					Menu.Instance.researchPanel.isLayoutStale = true;
					if (GameManager.Instance.creativeMode && GameManager.Instance.gameState == GameState.InGame)
					{
						Menu.Instance.tutorialPanel.DisableFromPreferences();
					}
					OnModifiedRuleSetItem();
					break;
				case CreateGameProperty.InfiniteMarkets:
					MenuPanel.gm.ruleSet.infiniteMarkets = button.loadedObject.Equals("On");
					OnModifiedRuleSetItem();
					break;
				case CreateGameProperty.TerraformingMode:
				case CreateGameProperty.MinecartsUseGravity:
				case CreateGameProperty.AllowStorageMoving:
				case CreateGameProperty.MinecartInventoryRestricted:
				case CreateGameProperty.AllowOreProspecting:
					var isOn = button.loadedObject.Equals("On");
					// These global booleans are stored as ints, 1 for on and 0 for off.
					MenuPanel.gm.ruleSet.SetGlobalInt(selectedProperty, isOn ? 1 : 0);
					OnModifiedRuleSetItem();
					break;
				case CreateGameProperty.RuleSetRecipes:
				case CreateGameProperty.RuleSetTrades:
				case CreateGameProperty.RuleSetResearch:
				case CreateGameProperty.RuleSetPathStructures:
				case CreateGameProperty.RuleSetStructureBlocks:
				case CreateGameProperty.RuleSetLogisticBlocks:
				case CreateGameProperty.RuleSetComputationalBlocks:
				case CreateGameProperty.RuleSetRailControl:
				case CreateGameProperty.RuleSetRailCars:
				case CreateGameProperty.RuleSetPowerPipes:
				case CreateGameProperty.RuleSetBuildings:
				case CreateGameProperty.RuleSetItems:
				case CreateGameProperty.RuleSetCursorTools:
				case CreateGameProperty.RuleSetFarmingActions:
				case CreateGameProperty.RuleSetItemConveyors:
				case CreateGameProperty.RuleSetNaturalResources:
					if (button.loadedObject is EntityId entityId)
					{
						// The entity must be stored before pushing its property category, since
						// the new page's rows read selectedObject while they are built.
						selectedObject = entityId;
						if (entityId.type == EntityType.Recipe)
						{
							// A recipe opens the trade page when reached from the trades list and
							// the production page otherwise, although both use the same entity
							// type.
							if (selectedProperty == CreateGameProperty.RuleSetTrades)
							{
								PushRootCategory(CreateGameProperty.TradeRecipeProperties);
							}
							else
							{
								PushRootCategory(CreateGameProperty.ProductionRecipeProperties);
							}
						}
						else if (entityId.type == EntityType.Building)
						{
							PushRootCategory(CreateGameProperty.BuildingProperties);
						}
						else if (entityId.type == EntityType.Item)
						{
							PushRootCategory(CreateGameProperty.ItemProperties);
						}
						else if (entityId.type == EntityType.CursorTool)
						{
							PushRootCategory(CreateGameProperty.CursorToolProperties);
						}
						else if (entityId.type == EntityType.FarmingAction)
						{
							PushRootCategory(CreateGameProperty.FarmingActionProperties);
						}
						else if (entityId.type == EntityType.NaturalResource)
						{
							PushRootCategory(CreateGameProperty.NaturalResourceProperties);
						}
						else if (entityId.type == EntityType.Structure)
						{
							PushRootCategory(CreateGameProperty.StructureProperties);
						}
						else if (entityId.type == EntityType.ItemConveyor)
						{
							PushRootCategory(CreateGameProperty.ItemConveyorProperties);
						}
					}
					
					break;
				case CreateGameProperty.ObjectPropertyPreserveDepleted:
				{
					var boolValue = button.loadedObject.Equals("On");
					MenuPanel.gm.ruleSet.SetEntityRule(selectedObject, selectedProperty, boolValue);
					OnModifiedRuleSetItem();
					break;
				}
				case CreateGameProperty.ObjectPropertyEnabled:
				{
					var boolValue = button.loadedObject.Equals("On");

					// Writes the enabled flag into the override, creating the property holder or
					// the whole override if missing.
					if (MenuPanel.gm.ruleSet.overrides.TryGetValue(selectedObject, out EntityOverride entityOverride))
					{
						if (entityOverride.enabled == null)
						{
							entityOverride.enabled = new PropertyItem<bool>();
						}
						entityOverride.enabled.InitializeValue(boolValue);
					}
					else
					{
						entityOverride = new EntityOverride(selectedObject);
						if (entityOverride.enabled == null)
						{
							entityOverride.enabled = new PropertyItem<bool>();
						}
						entityOverride.enabled.InitializeValue(boolValue);
						MenuPanel.gm.ruleSet.overrides[selectedObject] = entityOverride;
					}

					OnModifiedRuleSetItem();
					break;
				}
				case CreateGameProperty.ObjectPropertySellCategory:
					if (button.loadedObject is ItemType sellCategoryItem)
					{
						AssignSellCategory(EntityId.FromItem(sellCategoryItem));
					}

					break;
				case CreateGameProperty.ObjectPropertySatisfactionCategory:
					if (button.loadedObject is ItemType satisfactionItem)
					{
						AssignSatisfactionCategory(EntityId.FromItem(satisfactionItem));
					}

					break;
			}

			if (!didClickOnSpecificItem)
			{
				base.OnSelectedItem(selectedItem);
			}
		}
	}

	/// <summary>
	/// Opens the item picker for a cost entry's icon with the item set that suits the property, and
	/// the pick is written through cost.AssignItem. Inputs also allow conversion filters and
	/// utility items, item conveyor costs also allow population size, sell values allow only
	/// currencies, and natural resource input allows only natural resources.
	/// </summary>
	public override void OnActivatedCostEntryFromIcon(InteractiveMenuElement sender)
	{
		if (sender is TextElement textElement && textElement.loadedObject is CostEntry cost)
		{
			switch (selectedProperty)
			{
				case CreateGameProperty.ObjectPropertyCost:
				case CreateGameProperty.ObjectPropertyInput:
				case CreateGameProperty.ObjectPropertyOutput:
				case CreateGameProperty.ObjectPropertySellValue:
				{
					var itemFilterPanel = Menu.Instance.itemFilterPanel;
					
					if (selectedProperty == CreateGameProperty.ObjectPropertyInput)
					{
						itemFilterPanel.LoadPhysicalItemsAndCurrencies();
						itemFilterPanel.AddConversionFilters();
						itemFilterPanel.AddUtilityInputs();
					}
					else if (selectedObject.type == EntityType.ItemConveyor)
					{
						itemFilterPanel.LoadPhysicalItemsAndCurrencies();
						itemFilterPanel.AddEntityToDisplay(EntityId.FromItem(ItemType.UtilityPopulationSize));
					}
					else if (selectedProperty == CreateGameProperty.ObjectPropertySellValue)
					{
						itemFilterPanel.LoadCurrencies();
					}
					else
					{
						itemFilterPanel.LoadPhysicalItemsAndCurrencies();
					}
					
					itemFilterPanel.ShowFromDelegate(cost.entityId, cost.AssignItem);
					break;
				}
				case CreateGameProperty.ObjectPropertyNaturalResourceInput:
					var naturalResourcePanel = Menu.Instance.itemFilterPanel;
					naturalResourcePanel.LoadNaturalResources();
					naturalResourcePanel.ShowFromDelegate(cost.entityId, cost.AssignItem);
					break;
			}
		}
	}
	
	/// <summary>
	/// Stores the chosen item as the satisfaction category, as its int value, then redraws so the
	/// disabled state of the dependent rows updates.
	/// </summary>
	private void AssignSatisfactionCategory(EntityId entityId)
	{
		if (entityId.TryAsItem(out ItemType itemType))
		{
			MenuPanel.gm.ruleSet.SetEntityRule(selectedObject, CreateGameProperty.ObjectPropertySatisfactionCategory, (int)itemType);
			OnModifiedRuleSetItem();
			DisplayAllCurrent();
		}
	}

	/// <summary>
	/// Stores the chosen item as the sell category, as its int value, then redraws the page.
	/// </summary>
	public void AssignSellCategory(EntityId entityId)
	{
		if (entityId.TryAsItem(out ItemType itemType))
		{
			MenuPanel.gm.ruleSet.SetEntityRule(selectedObject, CreateGameProperty.ObjectPropertySellCategory, (int)itemType);
			OnModifiedRuleSetItem();
			DisplayAllCurrent();
		}
	}

	/// <summary>
	/// Opens the full picker for a custom satisfaction category, starting from the current derived
	/// category, and sends the pick to AssignSatisfactionCategory.
	/// </summary>
	private void OnCustomSatisfactionCategoryPressed(InteractiveMenuElement sender)
	{
		var itemFilterPanel = Menu.Instance.itemFilterPanel;
		
		itemFilterPanel.LoadPhysicalItems();
		itemFilterPanel.AddSatisfactionCategories();
		
		var entityId = EntityId.FromItem(MenuPanel.gm.ruleSet.DerivedSatisfactionCategory(selectedObject));
		itemFilterPanel.ShowFromDelegate(entityId, AssignSatisfactionCategory);
	}
	
	/// <summary>
	/// Runs after every edit. Marks the rule set as custom, reloads default crafting data, applies
	/// the rule set over it, rebuilds derived data and refreshes the category rows. Defaults are
	/// loaded before the rule set is applied and derived data is rebuilt after, so derived values
	/// reflect the new rules; during a game the rule effects are also refreshed.
	/// </summary>
	private void OnModifiedRuleSetItem()
	{
		MenuPanel.gm.ruleSet.SetAsCustom();
		Crafting.LoadDefaults();
		GameManager.ApplyRuleSet(MenuPanel.gm.ruleSet);
		Crafting.LoadDerivedData();
		RefreshCategoryDisplay(selectedProperty);
		if (MenuPanel.gm.gameState == GameState.InGame)
		{
			MenuPanel.gm.RefreshRuleEffects(false, selectedProperty);
		}
	}

	/// <summary>
	/// Adds one row per entity in the display category; a category missing from the dictionary adds
	/// nothing.
	/// </summary>
	private void AddBuildableObjectsWithCategory(BuildCategoryType buildCategoryType)
	{
		if (Crafting.displayCategories.TryGetValue(buildCategoryType, out List<EntityId> buildableObjs))
		{
			foreach (var obj in buildableObjs)
			{
				AddBuildableObjectConfigRow(obj);
			}
		}
	}

	/// <summary>
	/// Gives focus to the row of the entity being edited, so returning from its property page lands
	/// on the same entity.
	/// </summary>
	protected override void QueueListSelection()
	{
		foreach (var item in listItems)
		{
			if (item is ListButton button && button.loadedObject is EntityId entityId)
			{
				if (entityId.Equals(selectedObject))
				{
					selectableWithFocus = button.gameObject;
					transformWithFocus = listItemGrid.transform;
					Menu.QueueDefaultButtonSelect();
				}
			}
		}
	}

	/// <summary>
	/// Adds a clickable row for an item type, or returns null when the search filter rejects its
	/// label; callers must check for null before touching the row.
	/// </summary>
	private ListButton AddItemSelectionRow(ItemType loadedItem)
	{
		var label = TextDisplay.LabelForItem(loadedItem);
		if (!PassesSearch(label)) return null;
		var button = GetListButton(Menu.Instance.listButtonIconPrefab);
		button.buttonText.text = label;
		button.isClickable = true;
		button.iconImage.sprite = IconManager.SpriteForItem(loadedItem);
		// The icon is hidden when an item has no sprite.
		button.iconImage.enabled = button.iconImage.sprite != null;
		button.loadedObject = loadedItem;
		return button;
	}
	
	/// <summary>
	/// Adds a row for an entity, tinted by whether it has a modified override; like
	/// AddItemSelectionRow, it returns null when filtered out by search.
	/// </summary>
	private ListButton AddBuildableObjectConfigRow(EntityId obj)
	{
		var label = TextDisplay.LabelForEntity(obj);
		if (!PassesSearch(label)) return null;
		var button = GetListButton(Menu.Instance.listButtonIconPrefab);
		button.buttonText.text = label;
		button.isClickable = true;
		button.iconImage.sprite = IconManager.SpriteForEntity(obj);
		button.loadedObject = obj;
		ApplyModificationTint(button.buttonText, MenuPanel.gm.ruleSet.IsEntityModified(obj));
		button.secondaryClickDelegate += OnObjectPropertySecondaryClick;

		return button;
	}

	/// <summary>
	/// Every label passes while no search is active; during a search only labels the filter matches
	/// pass.
	/// </summary>
	private bool PassesSearch(string text)
	{
		var pass = !searchFilterInput.IsSearching();
		if (!pass && searchFilterInput.Matches(text, out int _))
		{
			pass = true;
		}
		return pass;
	}

	/// <summary>
	/// Shows the search field only on entity lists and the recipe-assignment page; hiding it on
	/// other pages also clears the filter.
	/// </summary>
	protected override void UpdateBackButton()
	{
		base.UpdateBackButton();

		var showsSearch = false;
		switch (selectedProperty)
		{
			case CreateGameProperty.RuleSetItems:
			case CreateGameProperty.RuleSetRecipes:
			case CreateGameProperty.RuleSetPathStructures:
			case CreateGameProperty.RuleSetStructureBlocks:
			case CreateGameProperty.RuleSetLogisticBlocks:
			case CreateGameProperty.RuleSetComputationalBlocks:
			case CreateGameProperty.RuleSetRailControl:
			case CreateGameProperty.RuleSetRailCars:
			case CreateGameProperty.RuleSetPowerPipes:
			case CreateGameProperty.RuleSetBuildings:
			case CreateGameProperty.RuleSetCursorTools:
			case CreateGameProperty.RuleSetFarmingActions:
			case CreateGameProperty.RuleSetItemConveyors:
			case CreateGameProperty.RuleSetNaturalResources:
			case CreateGameProperty.RuleSetResearch:
			case CreateGameProperty.RuleSetTrades:
			case CreateGameProperty.ObjectPropertyPotentialRecipes:
				showsSearch = true;
				break;
		}
		
		SetSearchVisible(showsSearch);
	}

	/// <summary>
	/// Resets one property of the selected entity back to its default.
	/// </summary>
	protected override void ResetSelected(CreateGameProperty property)
	{
		MenuPanel.gm.ruleSet.Reset(selectedObject, property);
	}

	/// <summary>
	/// Base-triggered changes go through the same reapply-and-refresh path as this class's own
	/// edits.
	/// </summary>
	protected override void OnModified()
	{
		OnModifiedRuleSetItem();
	}
}
