/*
 * A list row for one research recipe, showing its knowledge icon, label and player cost.
 * LoadResearch fills all of these from the recipe type, and Refresh simply repeats it.
 * UpdateStatusDisplay then sets affordability, cost visibility, lock and disabled state from the
 * recipe's current availability.
 */
using UnityEngine;
using TMPro;


public class ResearchListItem : ListItem
{
    public ItemIcon itemIcon;
    public RecipeType loadedResearch;
    public TextMeshProUGUI researchLabel;

    public void LoadResearch(RecipeType researchRecipe)
    {
        loadedResearch = researchRecipe;
        // The cost grid is bound to the recipe's entity before its dynamic cost is loaded.
        costGrid.loadedEntity = EntityId.FromRecipe(researchRecipe);
        researchLabel.text = TextDisplay.LabelForRecipeType(researchRecipe);        
        costGrid.LoadPlayerCost(Crafting.GetDynamicCost(EntityId.FromRecipe(researchRecipe)));
        LoadResearchIcon();
    }


    private void LoadResearchIcon()
    {
        ItemType knowledgeType = Research.KnowledgeItemFromResearchRecipe(loadedResearch);
        itemIcon.LoadItem(knowledgeType);
    }    

    public void UpdateStatusDisplay()
    {
        costGrid.UpdatePlayerAffordability();

        BuildObjectAvailability availability = UnlockManager.GetRecipeAvailability(loadedResearch);
        if (availability == BuildObjectAvailability.Completed)
        {            
            costGrid.gameObject.SetActive(false);
            SetDisabledState(true);
        }
        else
        {        
            bool isLocked = (availability == BuildObjectAvailability.LockedByRequirements);
            costGrid.gameObject.SetActive(true);
            // Locked rows show the lock on their cost and are disabled, but in creative mode the
            // lock is hidden and every row is enabled again below, completed ones included.
            costGrid.SetLockedState((isLocked == true ) && (GameManager.Instance.creativeMode == false));
            SetDisabledState(isLocked == true);
        }

        if (GameManager.Instance.creativeMode == true)
        {
            SetDisabledState(false);
        }
    }

    public void Refresh()
    {
        LoadResearch(loadedResearch);

    }

}
