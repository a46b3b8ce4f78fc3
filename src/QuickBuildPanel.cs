/*
 * Shows a two-level numbered menu in one grid: the categories that have objects, then the objects
 * of one category, each labelled from 1. displayedCategory switches between the two modes, with
 * None meaning the category list. ActivateNumber turns a number, from a key or a click, into an
 * index into the option list for the current mode. Picking an object closes the panel and offers
 * the object to the cursor; Back steps from objects to categories, then closes the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Building by number keys: the first number picks a build category, the second an object in it,
/// which goes onto the cursor. Back steps out of the category, then closes the panel.
/// </summary>
public class QuickBuildPanel : MenuPanel
{
    public LayoutGroup optionGrid;
    public Text headerLabel;

    /// <summary>
    /// None while the category list is shown; otherwise the category whose objects fill the grid.
    /// </summary>
    BuildCategoryType displayedCategory;
    /// <summary>
    /// Entry i is the option labelled i + 1, so these lists are refilled whenever the grid is
    /// redrawn.
    /// </summary>
    readonly List<BuildCategoryType> categoryOptions = new List<BuildCategoryType>();
    readonly List<EntityId> entityOptions = new List<EntityId>();

    public override void Show()
    {
        base.Show();
        ShowCategories();
    }

    void ShowCategories()
    {
        displayedCategory = BuildCategoryType.None;
        categoryOptions.Clear();
        foreach (BuildCategoryType category in Data.Instance.buildCategories)
        {
            List<EntityId> entities;
            // A category with no entry in Crafting.displayCategories, or an empty one, is left
            // out, so the numbers have no gaps: if the second of three categories is empty, the
            // third is labelled 2.
            if (Crafting.displayCategories.TryGetValue(category, out entities) && entities.Count > 0)
            {
                categoryOptions.Add(category);
            }
        }
        headerLabel.text = TextDisplay.LabelForPlayerActionMode(PlayerActionMode.QuickBuild);
        Menu.ClearGrid(optionGrid);
        for (int i = 0; i < categoryOptions.Count; i++)
        {
            AddOption(i + 1, TextDisplay.LabelForBuildCategoryType(categoryOptions[i]), IconManager.SpriteForBuildCategory(categoryOptions[i]));
        }
    }

    void ShowCategory(BuildCategoryType category)
    {
        displayedCategory = category;
        entityOptions.Clear();
        List<EntityId> entities;
        if (Crafting.displayCategories.TryGetValue(category, out entities))
        {
            entityOptions.AddRange(entities);
        }
        headerLabel.text = TextDisplay.LabelForBuildCategoryType(category);
        Menu.ClearGrid(optionGrid);
        for (int i = 0; i < entityOptions.Count; i++)
        {
            AddOption(i + 1, TextDisplay.LabelForEntity(entityOptions[i]), IconManager.SpriteForEntity(entityOptions[i]));
        }
    }

    void AddOption(int number, string label, Sprite icon)
    {
        ListButton button = MenuUtility.GetGenericItem<ListButton>(Menu.Instance.listButtonIconPrefab, optionGrid.transform);
        // The number is stored on the button so that a click goes through ActivateNumber, just
        // like a key press.
        button.loadedObject = number;
        button.isClickable = true;
        button.buttonText.text = number.ToString() + "  " + label;
        if (null != button.iconImage)
        {
            button.iconImage.SetOrHideSprite(icon);
        }
        button.onSelectedDelegate += OnSelectedOption;
    }

    void OnSelectedOption(InteractiveMenuElement sender)
    {
        ListButton button = sender as ListButton;
        if (null != button && button.loadedObject is int)
        {
            ActivateNumber((int)button.loadedObject);
        }
    }

    /// <summary>
    /// Numbers count from 1; one with no option does nothing.
    /// </summary>
    public void ActivateNumber(int number)
    {
        // A number pressed while the panel is hidden first opens it, and Show resets to the
        // category list, so in that case the number always picks a category.
        if (!IsVisible())
        {
            Show();
        }
        int index = number - 1;
        // Category mode: with categories [A, B, C], number 2 gives index 1 and opens B; 0 or 4
        // fall outside the list and do nothing.
        if (displayedCategory == BuildCategoryType.None)
        {
            if (index >= 0 && index < categoryOptions.Count)
            {
                ShowCategory(categoryOptions[index]);
            }
            return;
        }
        if (index >= 0 && index < entityOptions.Count)
        {
            EntityId chosen = entityOptions[index];
            // The panel closes even when TrySetCursor declines the object.
            Hide();
            // Locked entities are listed but not taken, as from the hotbar.
            CustomCursor.Instance.TrySetCursor(chosen);
        }
    }

    public void OnBackButtonPressed()
    {
        // From an object list, Back rebuilds the category list instead of closing.
        if (displayedCategory != BuildCategoryType.None)
        {
            ShowCategories();
        }
        else
        {
            Hide();
        }
    }

    public override void NavigateBack()
    {
        OnBackButtonPressed();
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
