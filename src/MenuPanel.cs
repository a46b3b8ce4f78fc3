using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Base of every menu panel: showing and hiding, the modal classification Menu sorts panels by, and
/// the directional navigation the cursor hands to the panel that has focus.
/// </summary>
public class MenuPanel : MonoBehaviour
{
    public static CustomCursor c { get { return CustomCursor.Instance; } }
    public static GameManager gm { get { return GameManager.Instance; } }

    public delegate void OnMinimizedStateChanged();

    /// <summary>
    /// While this panel is visible the world cursor does not act.
    /// </summary>
    public bool blocksWorldCursor;
    /// <summary>
    /// A pinned panel is not dismissed with the other modal panels.
    /// </summary>
    [System.NonSerialized]
    public bool isPinned;
    /// <summary>
    /// Shown only while something is hovered, rather than opened by the player; such a panel shows
    /// no pin.
    /// </summary>
    [System.NonSerialized]
    public bool isInTempHoverState;
    [System.NonSerialized]
    public bool isMinimized;
    public OnMinimizedStateChanged onMinimizedStateChanged;

    public DetailHeader header;
    /// <summary>
    /// Marks a pinned panel; hidden while the panel is only shown on hover.
    /// </summary>
    public GameObject pinnedIndicator;
    /// <summary>
    /// Toggles the panel between its full and minimized display.
    /// </summary>
    public InteractiveMenuElement minimizeButton;
    /// <summary>
    /// Where directional navigation starts inside the panel.
    /// </summary>
    public Transform defaultNavigationTransform;

    /// <summary>
    /// The world object the panel is about, if any.
    /// </summary>
    [System.NonSerialized]
    public WorldEntity displayedEntity;

    /// <summary>
    /// The element that last had the cursor inside this panel, and the group it sat in, so focus
    /// can come back to it.
    /// </summary>
    [System.NonSerialized]
    public GameObject selectableWithFocus;
    [System.NonSerialized]
    public Transform transformWithFocus;

    protected virtual void Awake()
    {
        if (null != minimizeButton)
        {
            minimizeButton.onSelectedDelegate += OnMinimizePressed;
        }
    }

    void OnMinimizePressed(InteractiveMenuElement sender)
    {
        SetMinimizedState(!isMinimized);
    }

    public void SetMinimizedState(bool nextState)
    {
        if (nextState == isMinimized)
        {
            return;
        }
        isMinimized = nextState;
        onMinimizedStateChanged?.Invoke();
    }

    public void SetPinnedState(bool nextState)
    {
        isPinned = nextState;
        UpdateTempPinnedDisplay();
    }

    /// <summary>
    /// The pin shows for a pinned panel opened by the player, not for one shown on hover.
    /// </summary>
    protected void UpdateTempPinnedDisplay()
    {
        if (null != pinnedIndicator)
        {
            pinnedIndicator.SetActive(isPinned && !isInTempHoverState);
        }
    }

    /// <summary>
    /// The entity's world highlight panel is refreshed, as is the one of the entity shown before.
    /// </summary>
    protected void SetDisplayedEntity(WorldEntity entity)
    {
        if (entity == displayedEntity)
        {
            return;
        }
        WorldEntity previous = displayedEntity;
        displayedEntity = entity;
        Menu.SetHighlightPanelStale(previous);
        Menu.SetHighlightPanelStale(entity);
    }

    protected T AddItem<T>(GameObject prefab, Transform parent) where T : Component
    {
        return MenuUtility.GetMenuItem<T>(prefab, parent);
    }

    public virtual void Show()
    {
        gameObject.SetActive(true);
        if (null != Menu.Instance)
        {
            Menu.Instance.OnPanelShown(this);
        }
    }

    public virtual void Hide()
    {
        bool wasVisible = gameObject.activeSelf;
        gameObject.SetActive(false);
        if (null != c && c.menuPanelWithFocus == this)
        {
            c.menuPanelWithFocus = null;
        }
        if (wasVisible && null != Menu.Instance)
        {
            Menu.Instance.OnPanelHidden(this);
        }
    }

    public void Toggle()
    {
        if (IsVisible())
        {
            Hide();
        }
        else
        {
            Show();
        }
    }

    public bool IsVisible()
    {
        return gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Closing is hiding unless a panel has more to undo.
    /// </summary>
    public virtual void Close()
    {
        Hide();
    }

    public virtual MenuClassification IsModal()
    {
        return MenuClassification.None;
    }

    public virtual bool IsPinnable()
    {
        return false;
    }

    /// <summary>
    /// Hides the panel when it is open and not pinned; true when it was hidden.
    /// </summary>
    public bool TryHide()
    {
        if (!IsVisible() || isPinned)
        {
            return false;
        }
        Hide();
        return true;
    }

    /// <summary>
    /// Called when the user asks to leave the panel; false keeps it open. A panel that is part of
    /// the resting display stays up and only loses the cursor.
    /// </summary>
    public virtual bool TryDismiss()
    {
        if (isPinned)
        {
            return false;
        }
        if (IsModal() < MenuClassification.ModalOverlay)
        {
            if (null != c.selectedMenuElement && c.selectedMenuElement.transform.IsChildOf(transform))
            {
                c.SetSelectedMenuElement(null);
            }
            if (c.menuPanelWithFocus == this)
            {
                c.menuPanelWithFocus = null;
            }
            return false;
        }
        Close();
        return true;
    }

    public virtual void Navigate(MoveDirection moveDirection)
    {
        if (null == c.selectedMenuElement || !c.selectedMenuElement.transform.IsChildOf(transform))
        {
            SelectDefaultButtonFallback();
            return;
        }
        c.NavigateCursor(moveDirection);
    }

    public virtual void NavigateBack()
    {
        if (!TryDismiss())
        {
            return;
        }
        if (null != Menu.Instance)
        {
            Menu.Instance.SelectDefaultButton();
        }
    }

    public virtual bool TryNavigateTab(int dir)
    {
        return false;
    }

    public virtual void TrySetLastSelectable(GameObject nextElement)
    {
        if (null == nextElement || !nextElement.transform.IsChildOf(transform))
        {
            return;
        }
        selectableWithFocus = nextElement;
        transformWithFocus = nextElement.transform.parent;
    }

    public virtual Transform GetDefaultNavigationTransform()
    {
        if (null != transformWithFocus && transformWithFocus.gameObject.activeInHierarchy)
        {
            return transformWithFocus;
        }
        if (null != defaultNavigationTransform && defaultNavigationTransform.gameObject.activeInHierarchy && defaultNavigationTransform.childCount > 0)
        {
            return defaultNavigationTransform;
        }
        return transform;
    }

    /// <summary>
    /// The index-th usable element where navigation starts, for number keys; null past the end.
    /// </summary>
    public virtual InteractiveMenuElement ButtonAtIndex(int index)
    {
        int i = 0;
        foreach (Transform child in GetDefaultNavigationTransform())
        {
            InteractiveMenuElement element = child.GetComponent<InteractiveMenuElement>();
            if (!NavigationUtility.AcceptsCursorNavigation(element))
            {
                continue;
            }
            if (i == index)
            {
                return element;
            }
            i++;
        }
        return null;
    }

    /// <summary>
    /// A panel that picks its own default element does so here and returns true.
    /// </summary>
    protected virtual bool TrySelectDefaultButtonOverride()
    {
        return false;
    }

    public virtual bool SelectPanelOnNavigateInto()
    {
        return false;
    }

    /// <summary>
    /// Goes back to the element that last had focus, else to the first usable element under the
    /// default navigation transform.
    /// </summary>
    public virtual void SelectDefaultButtonFallback()
    {
        if (TrySelectDefaultButtonOverride())
        {
            return;
        }
        if (null != selectableWithFocus && selectableWithFocus.activeInHierarchy
            && NavigationUtility.AcceptsCursorNavigation(selectableWithFocus.GetComponent<UnityEngine.UI.Selectable>()))
        {
            c.SetSelectedMenuElement(selectableWithFocus);
            return;
        }
        Transform t = GetDefaultNavigationTransform();
        if (null != t)
        {
            NavigationUtility.NavigateToDefaultInList(t);
            if (null == c.selectedMenuElement)
            {
                NavigationUtility.NavigateToAnySelectableChild(t, MoveDirection.Down);
            }
        }
    }

    protected void NavigateToDefaultInList(Transform t)
    {
        NavigationUtility.NavigateToDefaultInList(t);
    }

    public virtual void RemoveAllSelections()
    {
        selectableWithFocus = null;
        transformWithFocus = null;
        foreach (InteractiveMenuElement element in GetComponentsInChildren<InteractiveMenuElement>())
        {
            if (element.isSelected)
            {
                element.SetSelectionState(false);
            }
        }
    }
}
