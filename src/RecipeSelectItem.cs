/*
 * A selectable list row for one building recipe, showing its label, cost and a checkbox toggle
 * used when the building allows several recipes. LoadBuildingItem must run before the selection
 * methods, since it stores the recipe and the building that UpdateSelectionState reads. Clicks on
 * the toggle are passed back through this row to toggleChangeDelegate. The row's selection and
 * disabled states are mirrored onto the toggle.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class RecipeSelectItem : ListItem
{    
    [System.NonSerialized]
    public Recipe recipe;

    public TextMeshProUGUI recipeLabel;
    public ToggleClickDetector toggle;

    private Building building;

    public InteractiveMenuElement.InteractiveMenuDelegate toggleChangeDelegate;  


    public void LoadBuildingItem(Building b, Recipe baseRecipe)
    {
        if (baseRecipe == null)
        {
            Debug.LogWarning("Could not find base recipe");
            return;
        }

        recipe = baseRecipe;
        // For infinite research the label names the next level, one above the current knowledge
        // level (known level 2 shows level 3), and the stored recipe is replaced by one whose
        // input is that level's research cost.
        if (baseRecipe.isInfiniteResearch)
        {
            ItemType knowledgeType = baseRecipe.cachedOutput[0].itemType;
            int nextLevel = Research.LevelOfKnowledge(knowledgeType) + 1;
            recipeLabel.text = TextDisplay.LabelForLeveledKnowledge(knowledgeType, nextLevel);

            //Recipe with added research cost for what will be the next level
            Recipe r = Recipe.GetCopy(baseRecipe);
            r.LoadDynamicInput(Research.CostForLeveledResearch(baseRecipe.type, nextLevel));
            recipe = r;
        }
        else
        {
            recipeLabel.text = TextDisplay.LabelForRecipe(recipe);
        }
        
        UpdateButtonElements(b, recipe);
    }


    public void UpdateButtonElements(Building b, Recipe r) // should just accept a recipe instead of potentially storing two pieces of data
    {
        // The building is kept for UpdateSelectionState, which reads recipe assignments from it.
        building = b;
        if (b.IsSpecialtyRecipe(r))
        {
            recipeLabel.color = ColorManager.SpecialtyTextHighlight;
        }
        else
        {
            recipeLabel.color = Color.white;
        }
        costGrid.LoadBuildingRecipe(r, b);
        // The checkbox only appears for buildings whose definition allows multiple recipes.
        toggle.gameObject.SetActive(b.def.allowMultipleRecipes);        
    }    


    public void ConfigureToggle()
    {
        // When the toggle detector is clicked, we want to pass the selection state event to this item
        toggle.ConfigurePassThrough(this, OnRecipeToggleChanged);
        toggle.onMoveDelegate =  Navigate;
    }


    public void UpdateSelectionState()
    {
        if (recipe!=null)
        {
            // Selection is read back from the building's assignments by recipe type rather than
            // kept on the row.
            bool isSelected = building.IsRecipeTypeAssigned(recipe.type);                                
            SetSelectionState(isSelected);
        }                    
    }


    public override void SetSelectionState(bool nextState)
    {
        base.SetSelectionState(nextState);
        toggle.SetToggleState(nextState);
    }


    public override void SetDisabledState(bool nextState)
    {
        base.SetDisabledState(nextState);
        // A disabled row hides its checkbox instead of leaving it visible.
        toggle.SetVisible(isDisabled == false);
    }
    

    public void OnRecipeToggleChanged(InteractiveMenuElement sender) // This event is redirected from the toggle detector
    {
        toggleChangeDelegate?.Invoke(this);
    }


    public void OnHoveredExternalResource(bool state)
    {
        // Not used
    }

    /// <summary>
    /// Directional moves from the row, and from its toggle, which is routed here in
    /// ConfigureToggle, are resolved by the shared checkbox-row navigation helper.
    /// </summary>
    public void Navigate(MoveDirection moveDirection)
    {
        NavigationUtility.NavigateWithinCheckboxItem(this,  moveDirection, toggle);
    }
}
