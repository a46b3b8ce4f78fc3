using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A panel that shows a scrolling list of elements. Elements made through GetListItem and its
/// kin sit in listItems and report selection and hover back to the panel.
/// </summary>
public class MenuListPanel : MenuPanel
{
    public LayoutGroup listItemGrid;
    public ScrollRect listScrollRect;
    public GameObject listItemPrefab;

    /// <summary>
    /// Null until the first element is made or the list is cleared, so subclasses can tell an
    /// unfilled list apart.
    /// </summary>
    [System.NonSerialized]
    public List<InteractiveMenuElement> listItems;

    SingleSelectionManager cachedListSelectionManager;

    public SingleSelectionManager listSelectionManager
    {
        get
        {
            if (null == cachedListSelectionManager)
            {
                cachedListSelectionManager = listItemGrid.GetComponent<SingleSelectionManager>();
                if (null == cachedListSelectionManager)
                {
                    cachedListSelectionManager = listItemGrid.gameObject.AddComponent<SingleSelectionManager>();
                }
            }
            return cachedListSelectionManager;
        }
    }

    /// <summary>
    /// Moves within the list by sibling order; from outside the list the cursor enters it.
    /// </summary>
    public override void Navigate(MoveDirection moveDirection)
    {
        if (null != listItemGrid && null != c.selectedMenuElement
            && c.selectedMenuElement.transform.parent == listItemGrid.transform)
        {
            if (NavigationUtility.NavigateFromCurrent(moveDirection, false))
            {
                SnapToMenuListItem(c.selectedMenuElement.transform);
            }
            return;
        }
        if (null != listItemGrid && (null == c.selectedMenuElement || !c.selectedMenuElement.transform.IsChildOf(transform)))
        {
            NavigateToDefaultInList(listItemGrid.transform);
            return;
        }
        base.Navigate(moveDirection);
    }

    public override Transform GetDefaultNavigationTransform()
    {
        if (null != listItemGrid && listItemGrid.gameObject.activeInHierarchy && listItemGrid.transform.childCount > 0)
        {
            return listItemGrid.transform;
        }
        return base.GetDefaultNavigationTransform();
    }

    protected virtual void OnSelectedItem(InteractiveMenuElement selectedItem)
    {
        if (null != selectedItem)
        {
            selectableWithFocus = selectedItem.gameObject;
            transformWithFocus = selectedItem.transform.parent;
        }
    }

    /// <summary>
    /// Lets an element outside the list, such as a button in a message, act as a chosen row.
    /// </summary>
    public void OnSelectedItemElement(InteractiveMenuElement element)
    {
        OnSelectedItem(element);
    }

    protected virtual void OnHoverItem(InteractiveMenuElement element)
    {
    }

    protected virtual void OnHoverOutItem(InteractiveMenuElement element)
    {
    }

    protected virtual void OnSecondarySelectElement(InteractiveMenuElement element)
    {
    }

    /// <summary>
    /// Connects an element to this panel's handlers and records it in listItems.
    /// </summary>
    protected T RegisterListItem<T>(T item) where T : InteractiveMenuElement
    {
        if (null == item)
        {
            return null;
        }
        if (null == listItems)
        {
            listItems = new List<InteractiveMenuElement>();
        }
        item.onSelectedDelegate += OnSelectedItem;
        item.onHoverDelegate += OnHoverItem;
        item.onHoverOutDelegate += OnHoverOutItem;
        item.secondaryClickDelegate += OnSecondarySelectElement;
        listItems.Add(item);
        return item;
    }

    protected T GetListItem<T>() where T : InteractiveMenuElement
    {
        return GetGenericItem<T>(listItemPrefab);
    }

    protected T GetListItem<T>(GameObject prefab) where T : InteractiveMenuElement
    {
        return GetGenericItem<T>(prefab);
    }

    protected ListButton GetListButton()
    {
        return GetListButton(listItemPrefab);
    }

    protected ListButton GetListButton(GameObject prefab)
    {
        return GetGenericItem<ListButton>(prefab);
    }

    protected T GetGenericItem<T>(GameObject prefab) where T : InteractiveMenuElement
    {
        return RegisterListItem(GetMenuElement<T>(prefab, listItemGrid.transform));
    }

    /// <summary>
    /// Makes an element without connecting it to the list; the caller adds it to listItems when it
    /// belongs there.
    /// </summary>
    protected T GetMenuElement<T>(GameObject prefab, Transform targetTransform) where T : Component
    {
        return MenuUtility.GetMenuItem<T>(prefab, targetTransform);
    }

    protected SpacerLabel AddSpacer(string localizedLabel)
    {
        SpacerLabel sl = GetGenericItem<SpacerLabel>(Menu.Instance.listSpacerPrefab);
        sl.textLabel.text = localizedLabel;
        return sl;
    }

    public InteractiveMenuElement ListButtonWithObject(object obj)
    {
        if (null == listItems)
        {
            return null;
        }
        foreach (InteractiveMenuElement element in listItems)
        {
            if (null != element && element.IsLoadedWithObject(obj))
            {
                return element;
            }
        }
        return null;
    }

    /// <summary>
    /// Selects the element loaded with the object and deselects the others.
    /// </summary>
    protected InteractiveMenuElement SelectItemWithObject(object obj)
    {
        InteractiveMenuElement found = null;
        if (null == listItems)
        {
            return null;
        }
        foreach (InteractiveMenuElement element in listItems)
        {
            if (null == element)
            {
                continue;
            }
            bool isMatch = null == found && element.IsLoadedWithObject(obj);
            element.SetSelectionState(isMatch);
            if (isMatch)
            {
                found = element;
            }
        }
        return found;
    }

    /// <summary>
    /// Called before the list is emptied and rebuilt; a panel that keeps rows for reuse puts them
    /// away here.
    /// </summary>
    protected virtual void HideListItems()
    {
    }

    /// <summary>
    /// The selected row, else the first row that takes the cursor.
    /// </summary>
    protected InteractiveMenuElement FirstSelectedItem()
    {
        if (null == listItems)
        {
            return null;
        }
        InteractiveMenuElement first = null;
        foreach (InteractiveMenuElement element in listItems)
        {
            if (null == element || !element.gameObject.activeSelf)
            {
                continue;
            }
            if (element.isSelected)
            {
                return element;
            }
            if (null == first && element.isClickable && !element.isDisabled)
            {
                first = element;
            }
        }
        return first;
    }

    /// <summary>
    /// Scrolls the list back to its top, as after it was rebuilt.
    /// </summary>
    protected void ResetBounds()
    {
        if (null != listScrollRect && null != listScrollRect.content)
        {
            Canvas.ForceUpdateCanvases();
            listScrollRect.verticalNormalizedPosition = 1f;
        }
    }

    protected void ClearListItems()
    {
        if (null != listItems)
        {
            listItems.Clear();
        }
        else
        {
            listItems = new List<InteractiveMenuElement>();
        }
        if (null != listItemGrid)
        {
            Menu.ClearGrid(listItemGrid);
        }
        if (null != selectableWithFocus && null != listItemGrid && selectableWithFocus.transform.IsChildOf(listItemGrid.transform))
        {
            selectableWithFocus = null;
            transformWithFocus = null;
        }
    }

    protected void SnapToMenuListItem(Transform t)
    {
        MenuUtility.SnapToItem(t, listScrollRect);
    }
}
