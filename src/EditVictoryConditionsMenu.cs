/*
 * Edits the game's victory conditions from a nested setup menu. Show lazily creates three text
 * properties for happiness, tech level and base level and fills them from the current conditions.
 * ShowListItemsForCategory builds either an integer field or an editable list for the chosen
 * subcategory, staging list rows in visibleCostEntries. ApplyCostChanges writes that staged list
 * back into the conditions, replacing what was there. Every change, from a text field or a list,
 * ends in OnModifiedVictoryConditionItem, which refreshes the labels and any open victory or
 * milestone panels.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EditVictoryConditionsMenu : NestedGameConfigMenu
{
   /// <summary>
   /// Text backing the three scalar conditions. Each is created once in Show, and its change
   /// callback parses, clamps and stores the value.
   /// </summary>
   private PropertyItem<string> minHappinessString;
   private PropertyItem<string> minTechLevelString;
   private PropertyItem<string> minBaseLevelString;

   /// <summary>
   /// Creates missing fields and then fills them from the current conditions. When the tech or base
   /// requirement is null, that field keeps the text it already had. Happiness is the only field
   /// emptied when its requirement is missing.
   /// </summary>
   public override void Show()
   {
      if (minTechLevelString == null) {
         minTechLevelString = new PropertyItem<string>(OnMinTechLevelChanged);
      }

      if (minBaseLevelString == null) {
         minBaseLevelString = new PropertyItem<string>(OnMinBaseLevelChanged);
      }

      if (minHappinessString == null) {
         minHappinessString = new PropertyItem<string>(OnMinHappinessChanged);
      }

      if (MenuPanel.gm.victoryConditions.techLevelRequirement != null) {
         minTechLevelString.InitializeValue(TextDisplay.LocalizedNumber(MenuPanel.gm.victoryConditions.techLevelRequirement.requiredLevel, false));
      }

      if (MenuPanel.gm.victoryConditions.minBaseLevels != null) {
         minBaseLevelString.InitializeValue(TextDisplay.LocalizedNumber(MenuPanel.gm.victoryConditions.minBaseLevels.requiredLevel, false));
      }

      if (MenuPanel.gm.victoryConditions.happinessRequirement != null) {
         minHappinessString.InitializeValue(TextDisplay.LocalizedNumber(MenuPanel.gm.victoryConditions.happinessRequirement.requiredValue, false));
      } else {
         minHappinessString.InitializeValue(string.Empty);
      }

      base.Show();
   }

   /// <summary>
   /// The map has a single root key. Its list holds the eight child properties in the order they
   /// are listed.
   /// </summary>
   public override void LoadPropertyDictionary()
   {
      this.propertyDictionary = new Dictionary<CreateGameProperty, List<CreateGameProperty>>();
      this.propertyDictionary[CreateGameProperty.VictoryConditions] = new List<CreateGameProperty>() {
         CreateGameProperty.VictoryConditionHappiness,
         CreateGameProperty.VictoryConditionBuildingCount,
         CreateGameProperty.VictoryConditionWorkerCount,
         CreateGameProperty.VictoryConditionItemCountOwned,
         CreateGameProperty.VictoryConditionItemCountProduced,
         CreateGameProperty.VictoryConditionItemCountSold,
         CreateGameProperty.VictoryConditionBaseLevel,
         CreateGameProperty.VictoryConditionTechLevel,
      };
   }

   /// <summary>
   /// loadedObject is unboxed as a CreateGameProperty, so each category item must carry one.
   /// List-valued conditions show "&gt;&gt;&gt;" to mark a sub-list. Scalar conditions show their
   /// number, or the localized "None" when no requirement is set. For example, a tech requirement
   /// of 3 shows as the localized "3".
   /// </summary>
   protected override void ConfigureCategoryItem(CreateGameCategoryItem categoryItem)
   {
      CreateGameProperty property = (CreateGameProperty)categoryItem.loadedObject;
      categoryItem.buttonText.text = TextDisplay.GetLabelForCreateGameProperty(property);

      switch (property) {
         case CreateGameProperty.VictoryConditionBuildingCount:
         case CreateGameProperty.VictoryConditionItemCountOwned:
         case CreateGameProperty.VictoryConditionItemCountProduced:
         case CreateGameProperty.VictoryConditionItemCountSold:
         case CreateGameProperty.VictoryConditionWorkerCount:
            categoryItem.valueLabel.text = ">>>";
            break;

         case CreateGameProperty.VictoryConditionHappiness:
            if (MenuPanel.gm.victoryConditions.happinessRequirement == null) {
               categoryItem.valueLabel.text = TextDisplay.Text("None");
            } else {
               categoryItem.valueLabel.text = TextDisplay.LocalizedNumber(MenuPanel.gm.victoryConditions.happinessRequirement.requiredValue, false);
            }
            break;

         case CreateGameProperty.VictoryConditionBaseLevel:
            if (MenuPanel.gm.victoryConditions.minBaseLevels == null) {
               categoryItem.valueLabel.text = TextDisplay.Text("None");
            } else {
               categoryItem.valueLabel.text = TextDisplay.LocalizedNumber(MenuPanel.gm.victoryConditions.minBaseLevels.requiredLevel, false);
            }
            break;

         case CreateGameProperty.VictoryConditionTechLevel:
            if (MenuPanel.gm.victoryConditions.techLevelRequirement == null) {
               categoryItem.valueLabel.text = TextDisplay.Text("None");
            } else {
               categoryItem.valueLabel.text = TextDisplay.LocalizedNumber(MenuPanel.gm.victoryConditions.techLevelRequirement.requiredLevel, false);
            }
   
            break;
      }
   }

   /// <summary>
   /// The three scalar properties get a single integer field. Each list property rebuilds
   /// visibleCostEntries from its stored list and adds one row per entry. The add button is
   /// appended even when the stored list is null, so an empty condition can still be filled.
   /// </summary>
   protected override void ShowListItemsForCategory(CreateGameProperty type)
   {
      if (listItems == null) {
         listItems = new List<InteractiveMenuElement>();
      }

      switch (type) {
         case CreateGameProperty.VictoryConditionHappiness:
            AddIntegerInput(minHappinessString);
            break;

         case CreateGameProperty.VictoryConditionTechLevel:
            AddIntegerInput(minTechLevelString);
            break;

         case CreateGameProperty.VictoryConditionBaseLevel:
            AddIntegerInput(minBaseLevelString);
            break;

         case CreateGameProperty.VictoryConditionBuildingCount:
            // Clearing first drops rows staged for the previously shown category, because
            // ApplyCostsToSelectedProperty later writes this whole list into the selected
            // property.
            visibleCostEntries.Clear();

            if (MenuPanel.gm.victoryConditions.requiredBuildings != null) {
               foreach (RequiredMinBuildingCount item in MenuPanel.gm.victoryConditions.requiredBuildings) {
                  visibleCostEntries.Add(new CostEntry(EntityId.FromBuilding(item.buildingType), item.numBuildingsRequired));
               }

               foreach (CostEntry costEntry in visibleCostEntries) {
                  AddCostItem(costEntry);
               }
            }

            AppendAddCostItemButton();
            break;

         case CreateGameProperty.VictoryConditionWorkerCount:
            visibleCostEntries.Clear();

            if (MenuPanel.gm.victoryConditions.requiredWorkers != null) {
               foreach (RequiredMinWorkerCount item in MenuPanel.gm.victoryConditions.requiredWorkers) {
                  // Workers are keyed as conveyor ids, which matches the TryAsConveyor check used
                  // when the list is written back.
                  visibleCostEntries.Add(new CostEntry(EntityId.FromItemConveyor(item.workerType), item.numRequired));
               }

               foreach (CostEntry costEntry in visibleCostEntries) {
                  AddCostItem(costEntry);
               }
            }

            AppendAddCostItemButton();
            break;

         case CreateGameProperty.VictoryConditionItemCountOwned:
            visibleCostEntries.Clear();

            if (MenuPanel.gm.victoryConditions.requiredOwnedItems != null) {
               foreach (RequiredPlayerInventory item in MenuPanel.gm.victoryConditions.requiredOwnedItems) {
                  visibleCostEntries.Add(new CostEntry(EntityId.FromItem(item.itemType), item.count));
               }

               foreach (CostEntry costEntry in visibleCostEntries) {
                  AddCostItem(costEntry);
               }
            }

            AppendAddCostItemButton();
            break;

         case CreateGameProperty.VictoryConditionItemCountProduced:
            visibleCostEntries.Clear();

            if (MenuPanel.gm.victoryConditions.requiredProductionCounts != null) {
               foreach (RequiredProductionCount item in MenuPanel.gm.victoryConditions.requiredProductionCounts) {
                  visibleCostEntries.Add(new CostEntry(EntityId.FromItem(item.itemType), item.count));
               }

               foreach (CostEntry costEntry in visibleCostEntries) {
                  AddCostItem(costEntry);
               }
            }

            AppendAddCostItemButton();
            break;

         case CreateGameProperty.VictoryConditionItemCountSold:
            visibleCostEntries.Clear();

            if (MenuPanel.gm.victoryConditions.requiredItemSales != null) {
               foreach (RequiredItemSales item in MenuPanel.gm.victoryConditions.requiredItemSales) {
                  visibleCostEntries.Add(new CostEntry(EntityId.FromItem(item.itemType), item.count));
               }

               foreach (CostEntry costEntry in visibleCostEntries) {
                  AddCostItem(costEntry);
               }
            }

            AppendAddCostItemButton();
            break;

         default:
            // nothing complex needed
            break;
      }
   }

   /// <summary>
   /// Reacts only when the sender is a TextElement carrying a CostEntry. The selected property
   /// decides which catalog the shared filter panel loads. Tech level and happiness open nothing.
   /// The base-level case opens town specialties.
   /// </summary>
   public override void OnActivatedCostEntryFromIcon(InteractiveMenuElement sender)
   {
      TextElement icon = sender as TextElement;
      if (icon != null) {
         CostEntry costEntry = icon.loadedObject as CostEntry;
         if (costEntry != null) {
            switch (selectedProperty) {
               case CreateGameProperty.VictoryConditionTechLevel:
                  // none needed
                  break;

               case CreateGameProperty.VictoryConditionBuildingCount:
                  ShowBuildingsFilter(costEntry);
                  break;
               case CreateGameProperty.VictoryConditionWorkerCount:
                  ShowWorkersFromTextElement(costEntry);
                  break;
               case CreateGameProperty.VictoryConditionBaseLevel:
                  ShowTownSpecialties(costEntry);
                  break;
               case CreateGameProperty.VictoryConditionItemCountOwned:
               case CreateGameProperty.VictoryConditionItemCountProduced:
               case CreateGameProperty.VictoryConditionItemCountSold:
                  ShowItemsAndCurrencies(costEntry);
                  break;
            }
         }
      }
   }

   /// <summary>
   /// Each of these helpers loads one catalog into the shared item filter panel, then opens it with
   /// the entry's current id. The entry's AssignItem is passed as the callback, so the pick is
   /// written onto that same CostEntry.
   /// </summary>
   private void ShowWorkersFromTextElement(CostEntry costEntry)
   {
      var itemFilterPanel = Menu.Instance.itemFilterPanel;
      itemFilterPanel.LoadWorkers();
      itemFilterPanel.ShowFromDelegate(costEntry.entityId, costEntry.AssignItem, true);
   }

   private void ShowBuildingsFilter(CostEntry costEntry)
   {
      var itemFilterPanel = Menu.Instance.itemFilterPanel;
      itemFilterPanel.LoadBuildings();
      itemFilterPanel.ShowFromDelegate(costEntry.entityId, costEntry.AssignItem, true);
   }

   private void ShowItemsAndCurrencies(CostEntry costEntry)
   {
      var itemFilterPanel = Menu.Instance.itemFilterPanel;
      itemFilterPanel.LoadPhysicalItemsAndCurrencies();
      itemFilterPanel.ShowFromDelegate(costEntry.entityId, costEntry.AssignItem, true);
   }

   private void ShowTownSpecialties(CostEntry costEntry)
   {
      var itemFilterPanel = Menu.Instance.itemFilterPanel;
      itemFilterPanel.LoadTownSpecialties();
      itemFilterPanel.ShowFromDelegate(costEntry.entityId, costEntry.AssignItem, true);
   }

   /// <summary>
   /// Selecting a list item does nothing here. Values change only through the property callbacks
   /// and ApplyCostChanges.
   /// </summary>
   protected override void OnSelectedItem(InteractiveMenuElement selectedItem)
   {
   }

   /// <summary>
   /// The stored condition is cleared only while this menu sits under the VictoryConditions root.
   /// After that, the matching text field is emptied for the three scalar properties. List
   /// properties rely on ClearProperty alone.
   /// </summary>
   protected override void ResetSelected(CreateGameProperty property)
   {
      if (rootProperty == CreateGameProperty.VictoryConditions) {
         MenuPanel.gm.victoryConditions.ClearProperty(property);
      }

      switch (property) {
         case CreateGameProperty.VictoryConditionHappiness:
            minHappinessString.ChangeValue(string.Empty);
            break;

         case CreateGameProperty.VictoryConditionTechLevel:
            minTechLevelString.ChangeValue(string.Empty);
            break;

         case CreateGameProperty.VictoryConditionBaseLevel:
            minBaseLevelString.ChangeValue(string.Empty);
            break;
      }
   }

   /// <summary>
   /// Parses localized text and clamps it to 0..10. For example, "12" becomes 10 and "-2" becomes
   /// 0. Text that fails to parse removes the base-level requirement instead of setting one.
   /// </summary>
   private void OnMinBaseLevelChanged()
   {
      int intValue;
      if (LocalizationManager.TryParseIntLocalized(minBaseLevelString.value, out intValue)) {
         if (intValue < 0) {
            intValue = 0;
         }

         if (intValue > 10) {
            intValue = 10;
         }

         MenuPanel.gm.victoryConditions.SetBaseLevelRequirement(intValue);
      } else {
         MenuPanel.gm.victoryConditions.ClearBaseLevelRequirement();
      }

      OnModifiedVictoryConditionItem();
   }

   /// <summary>
   /// Same parse-and-clamp as base level, with limits 0..10. For example, "15" is stored as 10, and
   /// unparseable text clears the tech requirement.
   /// </summary>
   private void OnMinTechLevelChanged()
   {
      int intValue;
      if (LocalizationManager.TryParseIntLocalized(minTechLevelString.value, out intValue)) {
         if (intValue < 0) {
            intValue = 0;
         }

         if (intValue > 10) {
            intValue = 10;
         }

         MenuPanel.gm.victoryConditions.SetTechLevelRequirement(intValue);
      } else {
         MenuPanel.gm.victoryConditions.ClearTechLevelRequirement();
      }

      OnModifiedVictoryConditionItem();
   }

   /// <summary>
   /// Only the lower bound is enforced here, so "250" is stored as 250 and "-5" as 0. Text that
   /// fails to parse clears the happiness requirement.
   /// </summary>
   private void OnMinHappinessChanged()
   {
      int intValue;
      if (LocalizationManager.TryParseIntLocalized(minHappinessString.value, out intValue)) {
         if (intValue < 0) {
            intValue = 0;
         }

         MenuPanel.gm.victoryConditions.SetHappinessRequirement(intValue);
      } else {
         MenuPanel.gm.victoryConditions.ClearHappinessRequirement();
      }

      OnModifiedVictoryConditionItem();
   }

   /// <summary>
   /// Writes the staged list first, so the refresh in OnModifiedVictoryConditionItem sees the new
   /// values.
   /// </summary>
   protected override void ApplyCostChanges()
   {
      ApplyCostsToSelectedProperty();
      OnModifiedVictoryConditionItem();
   }

   /// <summary>
   /// Any edit marks the conditions as custom, refreshes the category labels, flags the victory
   /// panel layout for rebuilding when that panel exists, and rebuilds the milestone panel's goals in game.
   /// </summary>
   private void OnModifiedVictoryConditionItem()
   {
      MenuPanel.gm.victoryConditions.SetAsCustom();
      RefreshAllCategories();

      if (null != Menu.Instance.victoryConditionsPanel) {
         Menu.Instance.victoryConditionsPanel.isLayoutStale = true;
      }
      if (MenuPanel.gm.gameState == GameState.InGame) {
         Menu.Instance.milestonePanel.RebuildVictoryConditions();
      }
   }

   /// <summary>
   /// Replaces rather than merges: the property is cleared, then each staged row is written. A row
   /// is stored only if its id converts to the kind the property expects. For example, an item id
   /// staged under building count fails TryAsBuilding, matches no other branch and is dropped. An
   /// empty list leaves the property cleared.
   /// </summary>
   private void ApplyCostsToSelectedProperty()
   {
      VictoryConditions victoryConditions = MenuPanel.gm.victoryConditions;
      victoryConditions.ClearProperty(selectedProperty);
      if (visibleCostEntries.Count > 0) {
         foreach (var costEntry in visibleCostEntries) {
            if (selectedProperty == CreateGameProperty.VictoryConditionBuildingCount) {
               BuildingType buildingType;
               if (costEntry.entityId.TryAsBuilding(out buildingType)) {
                  victoryConditions.SetBuildingCount(buildingType, costEntry.count);
                  continue;
               }
            }

            if (selectedProperty == CreateGameProperty.VictoryConditionItemCountOwned) {
               ItemType itemType;
               if (costEntry.entityId.TryAsItem(out itemType)) {
                  victoryConditions.SetRequiredOwnedItem(itemType, costEntry.count);
                  continue;
               }
            }

            if (selectedProperty == CreateGameProperty.VictoryConditionWorkerCount) {
               ItemType itemType;
               if (costEntry.entityId.TryAsConveyor(out itemType)) {
                  victoryConditions.SetWorkerCount(itemType, costEntry.count);
                  continue;
               }
            }

            if (selectedProperty == CreateGameProperty.VictoryConditionItemCountProduced) {
               ItemType itemType;
               if (costEntry.entityId.TryAsItem(out itemType)) {
                  victoryConditions.SetRequiredItemProduction(itemType, costEntry.count);
                  continue;
               }
            }

            if (selectedProperty == CreateGameProperty.VictoryConditionItemCountSold) {
               ItemType itemType;
               if (costEntry.entityId.TryAsItem(out itemType)) {
                  victoryConditions.SetRequiredItemSales(itemType, costEntry.count);
               }
            }
         }
      }
   }
}
