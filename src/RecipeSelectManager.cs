/*
 * Builds and drives the recipe picker for one building inside a given layout group. ShowBuilding
 * sorts the building's potential recipes into available, locked and completed lists by research
 * availability, then adds a section of RecipeSelectItem rows under a header for each non-empty
 * list, plus an optional auto-manage checkbox. Row clicks and toggle changes write the chosen
 * recipes back to the building, turn auto-management off, refresh each row's selection from the
 * building and ask the building to reassess production. The building and rows are replaced on each
 * ShowBuilding call, and the event handlers depend on one having run.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class RecipeSelectManager
{   
    /// <summary>
    /// Set by ShowBuilding; every handler reads and writes recipe assignments on this building.
    /// </summary>
    private Building displayedBuilding;

    /// <summary>
    /// Rebuilt on each ShowBuilding, in the order the categories are loaded.
    /// </summary>
    private List<Recipe> availableRecipes;
    private List<Recipe> lockedRecipes;
    private List<Recipe> completedRecipes;

    private CheckboxListItem autoManageCheckboxItem;
    
    private LayoutGroup targetLayoutGroup;

    /// <summary>
    /// Holds each recipe row created since the last ShowBuilding so UpdateButtonSelection can
    /// refresh them; the auto-manage checkbox is not added here.
    /// </summary>
    private List<RecipeSelectItem> recipeListItems = new List<RecipeSelectItem>();

    
    public RecipeSelectManager()
    {
        availableRecipes = new List<Recipe>();
        lockedRecipes = new List<Recipe>();
        completedRecipes = new List<Recipe>();        
    }


    public void ShowBuilding(Building b, LayoutGroup displayTransform)
    {
        targetLayoutGroup = displayTransform;
        displayedBuilding = b;

        // Clear previous content

        if (recipeListItems!=null)
        {
            Menu.ClearGrid(targetLayoutGroup);
        }

        recipeListItems?.Clear();
        autoManageCheckboxItem = null;

        if (availableRecipes == null)
        {
            availableRecipes = new List<Recipe>();
        }
        else
        {
            availableRecipes.Clear();
        }

        if (lockedRecipes == null)
        {
            lockedRecipes = new List<Recipe>();
        }
        else
        {
            lockedRecipes.Clear();
        }

        if (completedRecipes == null)
        {
            completedRecipes = new List<Recipe>();
        }
        else
        {
            completedRecipes.Clear();
        }        

        // Recipes with checkboxes for multi selection

        if (b.allowAutoManageRecipes)
        {
            // The auto-manage checkbox is created before any recipe row and starts from the
            // building's current auto-manage flag.
            autoManageCheckboxItem = GetCheckboxItem();
            autoManageCheckboxItem.SetSelectionState(b.isAutoManagingRecipes);
            autoManageCheckboxItem.buttonText.text = TextDisplay.Text("AutoManageRecipes");
        }

        // Category order fixes row order within each section: research, then utility, default
        // items and trade; recipes in any other category are not listed.
        LoadAvailableRecipesFromCategory(RecipeCategory.Research);
        LoadAvailableRecipesFromCategory(RecipeCategory.Utility);
        LoadAvailableRecipesFromCategory(RecipeCategory.DefaultItem);
        LoadAvailableRecipesFromCategory(RecipeCategory.Trade);

        if (availableRecipes.Count > 0)
        {
           SpacerLabel s = AddSpacer(TextDisplay.Text("MenuAvailableRecipes"));
            if (null!=targetLayoutGroup)
            {
                s.transform.SetParent(targetLayoutGroup.transform, false);
            }
        
            foreach (Recipe r in availableRecipes)
            {
                AddRecipeSelectItem(r);
            }
        }        
        
        // Display locked recipes

        if (lockedRecipes.Count>0)
        {
            AddSpacer(TextDisplay.Text("MenuLockedRecipes"));
            foreach (Recipe r in lockedRecipes)
            {
                RecipeSelectItem item = AddRecipeSelectItem(r);
                // Locked rows are still listed but disabled, and each gets a lock icon bound to
                // its recipe.
                item.SetDisabledState(true);

                GameObject go = GameObject.Instantiate(Menu.Instance.lockedIconPrefab, item.transform);
                LockedIcon icon = go.GetComponent<LockedIcon>();
                
                //We use a dynamic base recipe, so show the proper lock
                icon.loadedObject = r;
            }
        }

        // Completed checkbox

        if (completedRecipes.Count>0)
        {
            AddSpacer(TextDisplay.Text("MenuCompletedResearch"));

            foreach (Recipe r in completedRecipes)
            {
                RecipeSelectItem item = AddRecipeSelectItem(r);
                // Completed rows are disabled as well, but without a lock icon.
                item.SetDisabledState(true);                
            }
        }
        

        // Allow for additional recipes for some buildings

        if (b.type == BuildingType.TradingPost)
        {
            AddCreateRecipeButton();
        }
        

        // Selection states are applied only after every row exists, reading the building's current
        // assignments.
        UpdateButtonSelection();
    }


    private SpacerLabel AddSpacer(string localizedLabel)
    {
        return MenuUtility.AddSpacer(localizedLabel, targetLayoutGroup.transform);
    }


    private RecipeSelectItem AddRecipeSelectItem(Recipe r)
    {
        RecipeSelectItem item = GetRecipeSelectItem();
        // The toggle pass-through is set up before the building data is loaded, and the row's
        // toggleChangeDelegate then forwards toggle changes to this manager.
        item.ConfigureToggle();
        item.LoadBuildingItem(displayedBuilding, r);

        item.toggleChangeDelegate = OnRecipeToggleChanged;
        item.onMoveDelegate = item.Navigate;

        // Parent the item into the layout
        if (null!=targetLayoutGroup)
        {
            item.transform.SetParent(targetLayoutGroup.transform, false);
        }

        // Disable if building is force managed. This is cleared in showbuilding
        if (displayedBuilding.forceAutoManageRecipes)
        {
            item.SetDisabledState(true);
        }

        return item;
    }

    private RecipeSelectItem GetRecipeSelectItem()
    {
        if (recipeListItems==null)
        {
            recipeListItems = new List<RecipeSelectItem>();
        }
        // Each row is created under the layout and tracked for selection refreshes; clicking the
        // row itself goes to OnSelectedItem.
        RecipeSelectItem item = MenuUtility.GetGenericItem<RecipeSelectItem>(Menu.Instance.recipeSelectPanel.listItemPrefab, targetLayoutGroup.transform);
        recipeListItems.Add(item);

        item.onSelectedDelegate = OnSelectedItem;

        return item;
    }

    private CheckboxListItem GetCheckboxItem()
    {
        CheckboxListItem newItem = MenuUtility.GetGenericItem<CheckboxListItem>(Menu.Instance.checkboxItemPrefab, targetLayoutGroup.transform);
        newItem.onSelectedDelegate = OnAutoManageToggleChanged;
        return newItem;
    }    
    

    //-------------------------

    private void UpdateButtonSelection()
    {
        if (recipeListItems != null && displayedBuilding != null)
        {
            foreach (RecipeSelectItem button in recipeListItems)
            {
                if (!ReferenceEquals(button, null))
                {
                    // Each row re-reads its selected state from the building by recipe type.
                    button.UpdateSelectionState();        // we should ALWAYS be using base recipes here, never upgraded research                  
                }
                else if (button == autoManageCheckboxItem)
                {
                    autoManageCheckboxItem.SetSelectionState(displayedBuilding.isAutoManagingRecipes);
                }
                
            }
        }
    }
    

    public void OnRecipeToggleChanged(InteractiveMenuElement sender)
    {
        RecipeSelectItem button = sender as RecipeSelectItem;
        if (!ReferenceEquals(button, null))
        {
            // The toggle's current on state is passed as the assignment flag for this one recipe
            // type.
            bool toggleState = button.toggle.isOn;

            displayedBuilding.SetActiveRecipe(button.recipe.type, toggleState);
            // Any manual toggle ends auto-management before the rows are refreshed.
            displayedBuilding.isAutoManagingRecipes = false;
            UpdateButtonSelection();

            displayedBuilding.AssessAllRecipeProductionStates();

            // If we're interacting with a temporary popup, redraw it. Otherwise we're actually prompted from the main build panel, no redraw
            if (!targetLayoutGroup.transform.IsChildOf(Menu.Instance.actionButtonPanel.transform))
            {
                Menu.Instance.actionButtonPanel.RedrawLayout();
            }

        }            
    }

    public void OnAutoManageToggleChanged(InteractiveMenuElement sender)
    {
        CheckboxListItem item = sender as CheckboxListItem;

        if (!ReferenceEquals(item, null))
        {
            // Only switching auto-management on changes recipes: the building selects its defaults
            // and the rows and panel refresh, while switching it off keeps the current
            // assignments.
            displayedBuilding.isAutoManagingRecipes = item.toggle.isOn;
            if (item.toggle.isOn == true)
            {
                displayedBuilding.SelectDefaultRecipes();
                UpdateButtonSelection();
                displayedBuilding.AssessAllRecipeProductionStates();                
                Menu.Instance.actionButtonPanel.RedrawLayout();
            }
        }
    }    


    //----------------

    private void LoadAvailableRecipesFromCategory(RecipeCategory category)
    {
        // Each category call walks every potential recipe type for the building, so ShowBuilding
        // scans that set four times, once per category.
        foreach (RecipeType r in Crafting.PotentialRecipeTypesForBuilding(displayedBuilding.type))
        {
            Recipe recipe = Crafting.GetRecipe(r);
            if (recipe.category == category)
            {
                // Any availability other than available, completed or locked by requirements
                // leaves the recipe out of every list.
                BuildObjectAvailability availability = Research.IsRecipeAvailableForBuilding(r, displayedBuilding);
                
                if (availability == BuildObjectAvailability.Available)
                {
                    availableRecipes.Add(recipe);
                }
                else if (availability == BuildObjectAvailability.Completed)
                {
                    completedRecipes.Add(recipe);
                }
                else if (availability == BuildObjectAvailability.LockedByRequirements)
                {
                    lockedRecipes.Add(recipe);
                }
            }
        }
    }
    

    void OnSelectedItem(InteractiveMenuElement selectedItem)
    {
        if (!(selectedItem is RecipeSelectItem) || displayedBuilding == null)
        {
            return;
        }

        // Clicking a row ends auto-management whichever path below is taken.
        displayedBuilding.isAutoManagingRecipes = false;
        RecipeSelectItem button = (RecipeSelectItem)selectedItem;
        // Shift-click flips only this recipe's assignment (an assigned recipe becomes unassigned)
        // and refreshes just this row; a plain click uses the single-argument SetActiveRecipe and
        // then refreshes every row.
        if (CustomCursor.Instance.userInput.isShiftButtonDown)
        {
            bool isSelected = displayedBuilding.IsRecipeTypeAssigned(button.recipe.type);
            displayedBuilding.SetActiveRecipe(button.recipe.type, !isSelected);
            button.UpdateSelectionState();
        }
        else
        {
            displayedBuilding.SetActiveRecipe(button.recipe.type);
            UpdateButtonSelection();
        }
        // Both paths end with a production reassessment and a redraw of the action button panel.
        displayedBuilding.AssessAllRecipeProductionStates();
        Menu.Instance.actionButtonPanel.RedrawLayout();
    }


    void AddCreateRecipeButton()
    {
    }

    
    void OnAddRecipePressed(InteractiveMenuElement sender)
    {
    }
    
}
