using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A strip of tabs. Tabs are made once, then switched on and off; the displayed tab is the one
/// selected, and tab navigation steps through the active, enabled tabs in the order they were made.
/// </summary>
public class MenuTabItem : MonoBehaviour
{
    public LayoutGroup tabGrid;
    public GameObject tabButtonPrefab;

    [System.NonSerialized]
    public ActionTabType displayedTabType;

    readonly List<MenuTabButton> tabButtons = new List<MenuTabButton>();
    readonly Dictionary<ActionTabType, MenuTabButton> tabsByType = new Dictionary<ActionTabType, MenuTabButton>(new ActionTabEqualityComparer());

    /// <summary>
    /// Tabs start switched off. With a label the tab shows its name, otherwise its name is the
    /// hover text, read when hovered.
    /// </summary>
    public MenuTabButton CreateTab(ActionTabType tabType, InteractiveMenuElement.InteractiveMenuDelegate onSelected, bool showLabel)
    {
        MenuTabButton tab = MenuUtility.GetGenericItem<MenuTabButton>(tabButtonPrefab, tabGrid.transform);
        tab.actionTabType = tabType;
        tab.isClickable = true;
        tab.onSelectedDelegate += onSelected;
        if (showLabel && null != tab.buttonText)
        {
            tab.buttonText.text = TextDisplay.LabelForTabType(tabType);
        }
        else if (null != tab.buttonText)
        {
            tab.buttonText.text = string.Empty;
        }
        tab.gameObject.SetActive(false);
        tabButtons.Add(tab);
        tabsByType[tabType] = tab;
        return tab;
    }

    public bool TryGetTab(ActionTabType tabType, out MenuTabButton tab)
    {
        return tabsByType.TryGetValue(tabType, out tab);
    }

    public void SetTabActive(ActionTabType tabType, bool isActive)
    {
        MenuTabButton tab;
        if (TryGetTab(tabType, out tab))
        {
            tab.gameObject.SetActive(isActive);
        }
    }

    /// <summary>
    /// Marks the tab selected and the others not; the tab's delegate is not called.
    /// </summary>
    public void SetSelectedTab(ActionTabType tabType)
    {
        displayedTabType = tabType;
        foreach (MenuTabButton tab in tabButtons)
        {
            bool isSelected = tab.actionTabType == tabType;
            if (tab.isSelected != isSelected)
            {
                tab.SetSelectionState(isSelected);
            }
        }
    }

    /// <summary>
    /// Switches off every tab not in the list.
    /// </summary>
    public void HideMissingTabs(List<ActionTabType> tabsToDisplay)
    {
        foreach (MenuTabButton tab in tabButtons)
        {
            if (!tabsToDisplay.Contains(tab.actionTabType))
            {
                tab.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// When the displayed tab is switched off or disabled, the first usable tab is shown instead.
    /// </summary>
    public void ShowDefaultIfNecessary()
    {
        MenuTabButton current;
        if (TryGetTab(displayedTabType, out current) && IsUsable(current))
        {
            return;
        }
        foreach (MenuTabButton tab in tabButtons)
        {
            if (IsUsable(tab))
            {
                SetSelectedTab(tab.actionTabType);
                return;
            }
        }
        SetSelectedTab(ActionTabType.None);
    }

    /// <summary>
    /// Moves dir steps from the displayed tab, wrapping round. False when no other tab is usable.
    /// </summary>
    public bool TryNavigateTab(int dir)
    {
        int count = tabButtons.Count;
        if (count == 0 || dir == 0)
        {
            return false;
        }
        int start = -1;
        for (int i = 0; i < count; i++)
        {
            if (tabButtons[i].actionTabType == displayedTabType)
            {
                start = i;
                break;
            }
        }
        int step = dir > 0 ? 1 : -1;
        int index = start < 0 ? (step > 0 ? -1 : count) : start;
        for (int n = 0; n < count; n++)
        {
            index = (index + step + count) % count;
            if (index == start)
            {
                return false;
            }
            if (IsUsable(tabButtons[index]))
            {
                SetSelectedTab(tabButtons[index].actionTabType);
                return true;
            }
        }
        return false;
    }

    static bool IsUsable(MenuTabButton tab)
    {
        return tab.gameObject.activeSelf && !tab.isDisabled;
    }
}
