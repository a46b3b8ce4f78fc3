using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A list panel with a row of categories beside it: choosing a category fills the list, and
/// navigation moves between the category row and the list.
/// </summary>
public class MenuCategoryListPanel : MenuListPanel
{
    public LayoutGroup categoryItemGrid;
    public GameObject categoryItemPrefab;

    /// <summary>
    /// Null until the first category item is made.
    /// </summary>
    [System.NonSerialized]
    public List<InteractiveMenuElement> categoryItems;
    [System.NonSerialized]
    public InteractiveMenuElement selectedCategoryItem;

    protected InteractiveMenuElement GetCategoryItem()
    {
        return GetCategoryItem<InteractiveMenuElement>();
    }

    /// <summary>
    /// A category item of the kind the prefab carries, for menus whose items are a subclass.
    /// </summary>
    protected T GetCategoryItem<T>() where T : InteractiveMenuElement
    {
        if (null == categoryItems)
        {
            categoryItems = new List<InteractiveMenuElement>();
        }
        T item = MenuUtility.GetGenericItem<T>(categoryItemPrefab, categoryItemGrid.transform);
        item.onSelectedDelegate += OnSelectedCategory;
        categoryItems.Add(item);
        return item;
    }

    protected void ClearCategoryItems()
    {
        if (null != categoryItems)
        {
            categoryItems.Clear();
        }
        selectedCategoryItem = null;
        if (null != categoryItemGrid)
        {
            Menu.ClearGrid(categoryItemGrid);
        }
    }

    /// <summary>
    /// Deselects every category item.
    /// </summary>
    protected virtual void ResetCategoryItems()
    {
        selectedCategoryItem = null;
        if (null == categoryItems)
        {
            return;
        }
        foreach (InteractiveMenuElement item in categoryItems)
        {
            if (null != item)
            {
                item.SetSelectionState(false);
            }
        }
    }

    public virtual void OnSelectedCategory(InteractiveMenuElement selectedItem)
    {
        selectedCategoryItem = selectedItem;
        if (null != categoryItems)
        {
            foreach (InteractiveMenuElement item in categoryItems)
            {
                if (null != item && item != selectedItem && item.isSelected)
                {
                    item.SetSelectionState(false);
                }
            }
        }
        if (null != selectedItem && !selectedItem.isSelected)
        {
            selectedItem.SetSelectionState(true);
        }
        if (c.userInput.menuNavigationMode == MenuNavigationMode.DirectionalNavigation)
        {
            NavigateIntoList();
        }
    }

    /// <summary>
    /// Moves the cursor from the category row into the list.
    /// </summary>
    protected virtual void NavigateIntoList()
    {
        if (null != listItemGrid && listItemGrid.transform.childCount > 0)
        {
            NavigateToDefaultInList(listItemGrid.transform);
        }
    }

    /// <summary>
    /// Moves the cursor from the list back to the selected category.
    /// </summary>
    protected virtual void NavigateBackFromList()
    {
        if (null != selectedCategoryItem && selectedCategoryItem.gameObject.activeInHierarchy)
        {
            c.SetSelectedMenuElement(selectedCategoryItem.gameObject);
        }
        else if (null != categoryItemGrid)
        {
            NavigateToDefaultInList(categoryItemGrid.transform);
        }
    }

    /// <summary>
    /// Backing out of the category row leaves the panel.
    /// </summary>
    protected virtual void NavigateBackFromCategory()
    {
        TryDismiss();
    }

    public override void NavigateBack()
    {
        if (IsInList())
        {
            NavigateBackFromList();
        }
        else
        {
            NavigateBackFromCategory();
        }
    }

    protected bool IsInList()
    {
        return null != listItemGrid && null != c.selectedMenuElement
            && c.selectedMenuElement.transform.IsChildOf(listItemGrid.transform);
    }

    protected bool IsInCategories()
    {
        return null != categoryItemGrid && null != c.selectedMenuElement
            && c.selectedMenuElement.transform.IsChildOf(categoryItemGrid.transform);
    }

    /// <summary>
    /// Within the category row the cursor moves by position; Right from a category, or Left from
    /// the list, crosses between the two.
    /// </summary>
    public override void Navigate(MoveDirection moveDirection)
    {
        if (IsInCategories())
        {
            if (!NavigationUtility.NavigateFromCurrent(moveDirection, false) && moveDirection == MoveDirection.Right)
            {
                NavigateIntoList();
            }
            return;
        }
        if (IsInList())
        {
            if (!NavigationUtility.NavigateFromCurrent(moveDirection, false))
            {
                if (moveDirection == MoveDirection.Left)
                {
                    NavigateBackFromList();
                }
            }
            else
            {
                SnapToMenuListItem(c.selectedMenuElement.transform);
            }
            return;
        }
        if (null != categoryItemGrid)
        {
            NavigateToDefaultInList(categoryItemGrid.transform);
            return;
        }
        base.Navigate(moveDirection);
    }
}
