using UnityEngine;

/// <summary>
/// A small menu of label buttons opened at the cursor, such as a right click menu. Choosing a
/// button runs its handler; the handlers close the menu through Menu.HidePopupMenu.
/// </summary>
public class PopupMenu : MenuListPanel
{
    public RectTransform menuRect;

    GameObject previousSelection;

    /// <summary>
    /// Empties the menu and opens it at the mouse, or beside the selected element when the menu
    /// cursor is used.
    /// </summary>
    public void ShowAtCursor()
    {
        previousSelection = c.selectedMenuElement;
        ClearListItems();
        Show();

        RectTransform target = null != menuRect ? menuRect : transform as RectTransform;
        if (null == target)
        {
            return;
        }
        float scale = null != Menu.Instance.canvas && Menu.Instance.canvas.scaleFactor > 0f ? Menu.Instance.canvas.scaleFactor : 1f;
        if (c.userInput.menuNavigationMode == MenuNavigationMode.DirectionalNavigation && null != previousSelection)
        {
            RectTransform selectedRect = previousSelection.transform as RectTransform;
            if (null != selectedRect)
            {
                Rect r = Menu.Instance.GetScreenSpaceRect(selectedRect);
                target.position = new Vector3(r.xMax, r.yMax, target.position.z);
                return;
            }
        }
        Vector3 mouse = Input.mousePosition;
        target.anchoredPosition = new Vector2(mouse.x / scale, mouse.y / scale);
    }

    public LabelButton AddLabelButton(string label)
    {
        return AddLabelButton(label, null, null);
    }

    public LabelButton AddLabelButton(string label, object loadedObject, InteractiveMenuElement.InteractiveMenuDelegate onSelected)
    {
        LabelButton button = GetMenuElement<LabelButton>(Menu.Instance.listButtonPrefab, listItemGrid.transform);
        listItems.Add(button);
        button.label.text = label;
        button.loadedObject = loadedObject;
        button.isClickable = true;
        if (null != onSelected)
        {
            button.onSelectedDelegate += onSelected;
        }
        if (c.userInput.menuNavigationMode == MenuNavigationMode.DirectionalNavigation && listItems.Count == 1)
        {
            c.SetSelectedMenuElement(button.gameObject);
        }
        return button;
    }

    public void AddSpacer()
    {
        GetMenuElement<Transform>(Menu.Instance.listSpacerPrefab, listItemGrid.transform);
    }

    /// <summary>
    /// Focus goes back to where it was before the menu opened.
    /// </summary>
    public override void Hide()
    {
        base.Hide();
        if (null != previousSelection && previousSelection.activeInHierarchy
            && c.userInput.menuNavigationMode == MenuNavigationMode.DirectionalNavigation)
        {
            c.SetSelectedMenuElement(previousSelection);
        }
        previousSelection = null;
    }

    public override bool TryDismiss()
    {
        Hide();
        return true;
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
