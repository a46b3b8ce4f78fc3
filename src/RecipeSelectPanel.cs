/*
 * A modal overlay list panel that shows a building's recipes through one RecipeSelectManager,
 * filling its list grid before showing itself; multi-selection is turned on in Awake.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RecipeSelectPanel : MenuListPanel
{
    readonly RecipeSelectManager recipeSelectManager = new RecipeSelectManager();

    protected override void Awake()
    {
        base.Awake();
        listSelectionManager.allowMultiSelection = true;
    }

    
    public void ShowBuilding(Building b)
    {
        recipeSelectManager.ShowBuilding(b, listItemGrid);
        Show();
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
