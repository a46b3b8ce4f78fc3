/*
 * Shows how satisfied a house is in each satisfaction category. A row of category buttons shows
 * current over maximum happiness per category. A list of consumption rows holds one row per item
 * listed under any category, and only rows matching the selected category are visible.
 * UpdateDisplay builds both sets on first use, or rebuilds them when isStale is set, then
 * refreshes the counts and calls DisplayCurrentGroup; Update refreshes the rows every frame and
 * applies pending rebuilds. currentHouse must be set before display, because the counts are read
 * from it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HouseHappinessPanel : MenuListPanel
{
    [System.NonSerialized]
    public bool isOverlayPanelPinned;
    [System.NonSerialized]
    public House currentHouse;
    [System.NonSerialized]
    public ItemType currentDisplayGroup;
    /// <summary>
    /// Shows the selected category's icon and progress; its secondary icon and slider are hidden in
    /// Awake.
    /// </summary>
    public ChargeProgressItem categoryProgress;
    public LayoutGroup categorySelectionLayoutGroup;
    public GameObject categorySelectionButtonPrefab;

    /// <summary>
    /// Category buttons keyed by category; they are rebuilt with the rest of the panel when stale.
    /// </summary>
    public Dictionary<ItemType, SatisfactionCategorySelectButton> categorySelectionButtons;
    Dictionary<ItemType, ConsumptionStatusItem> consumptionStatusItems;
    /// <summary>
    /// When set, UpdateDisplay clears and rebuilds both grids; Update picks the flag up on the next
    /// frame.
    /// </summary>
    public bool isStale;

    protected override void Awake()
    {
        base.Awake();

        categoryProgress.secondaryIcon.enabled = false;
        categoryProgress.secondarySliderParent.SetActive(false);
    }

    protected void Update()
    {
        foreach (var kv in consumptionStatusItems)
        {
            // Every consumption row refreshes each frame, visible or not.
            kv.Value.UpdateDisplay();
        }

        if(isStale)
        {
            UpdateDisplay();
        }

        if(null != currentHouse)
        {
            currentHouse.UpdateSatisfactionCategory(categoryProgress);
        }
    }

    public override void Hide()
    {
        isOverlayPanelPinned = false;
        Menu.Instance.selectionPanel.ClearSelection();
        base.Hide();
    }

    public void ShowForHouse(House h)
    {
        currentHouse = h;
        isOverlayPanelPinned = true;

        if(currentDisplayGroup == ItemType.None)
        {
            // With no category chosen yet, the panel opens on basic food; an earlier choice is
            // kept.
            currentDisplayGroup = ItemType.FilterCategoryBasicFood;
        }

        Show();
    }

    /// <summary>
    /// Unlike the one-argument overload, this leaves the pinned flag as it was.
    /// </summary>
    public void ShowForHouse(House h, ItemType displayCategory)
    {
        currentHouse = h;
        currentDisplayGroup = displayCategory;

        Show();
    }

    public override void Show()
    {
        UpdateDisplay();
        base.Show();
    }

    public void UpdateDisplay()
    {
        UpdateTempPinnedDisplay();

        // Destroys the existing buttons and rows and empties their maps, so the loops below
        // rebuild them from the current category data.
        if(isStale)
        {
            if(categorySelectionButtons != null)
            {
                Menu.ClearGrid(categorySelectionLayoutGroup);
                categorySelectionButtons.Clear();
            }

            if(consumptionStatusItems != null)
            {
                Menu.ClearGrid(listItemGrid);
                consumptionStatusItems.Clear();
            }
        }

        if (null == categorySelectionButtons || isStale)
        {
            if(null == categorySelectionButtons)
            {
                categorySelectionButtons = new Dictionary<ItemType, SatisfactionCategorySelectButton>();
            }

            foreach(var category in Crafting.satisfactionCategories)
            {
                AddCategorySelectionButton(category);
            }
        }

        if (null == consumptionStatusItems || isStale)
        {
            if (null == consumptionStatusItems)
            {
                consumptionStatusItems = new Dictionary<ItemType, ConsumptionStatusItem>(GameUtility.SharedEqualityComparer);
            }

            var categoryKeyValues = Crafting.satisfactionCategoryData;
            foreach(var kv in categoryKeyValues)
            {
                var category = kv.Value;

                var itemKeys = category.componentItems;
                foreach (var item in itemKeys)
                {
                    AddItem(item);
                }
            }
        }

        foreach(var kv in categorySelectionButtons)
        {
            var satisfactionType = kv.Key;
            var button = kv.Value;

            var currentAndMaxHappinessForType = currentHouse.CurrentAndMaxHappinessForSatisfactionCategory(satisfactionType);
            // Categories with no possible happiness show a dash instead of the
            // current-over-maximum fraction.
            if (currentAndMaxHappinessForType.maximum == 0)
            {
                button.countLabel.text = "-";
            }
            else
            {
                TextDisplay.SetFractionalIntWide(button.countLabel, currentAndMaxHappinessForType.current, currentAndMaxHappinessForType.maximum);
            }
        }

        // No longer stale
        isStale = false;

        // Applies the chosen category to the freshly counted buttons and rows.
        DisplayCurrentGroup();
    }

    void AddCategorySelectionButton(ItemType displayCategory)
    {
        var element = GetMenuElement<SatisfactionCategorySelectButton>(categorySelectionButtonPrefab, categorySelectionLayoutGroup.transform);
        element.itemIcon.sprite = IconManager.SpriteForSellCategory(displayCategory);
        element.satisfactionCategoryType = displayCategory;
        // Both handlers receive the button itself and read its category back from it.
        element.onSelectedDelegate += OnSelectedCategory;
        element.onHoverDelegate += OnHoveredCategory;

        // A repeated category replaces the earlier map entry.
        categorySelectionButtons[displayCategory] = element;
    }

    void OnHoveredCategory(InteractiveMenuElement element)
    {
        var satisfactionCategoryButton = element as SatisfactionCategorySelectButton;
        if(null != satisfactionCategoryButton)
        {
            Menu.Instance.ShowTooltip(TextDisplay.LabelForItem(satisfactionCategoryButton.satisfactionCategoryType));
        }
    }

    void OnSelectedCategory(InteractiveMenuElement element)
    {
        var satisfactionCategoryButton = element as SatisfactionCategorySelectButton;
        if(null != satisfactionCategoryButton)
        {
            currentDisplayGroup = satisfactionCategoryButton.satisfactionCategoryType;
            // Choosing a category only re-filters the rows; counts and rows are not rebuilt.
            DisplayCurrentGroup();
        }
    }

    void DisplayCurrentGroup()
    {
        foreach(var item in categorySelectionButtons)
        {
            //Dim if it's not the current
            item.Value.SetSelectionState(item.Value.satisfactionCategoryType == currentDisplayGroup);
        }

        categoryProgress.statusLabel.text = string.Empty;
        currentHouse.CurrentAndMaxHappinessForSatisfactionCategory(currentDisplayGroup);

        // ItemType.None shows the none icon and leaves the progress item's displayed item
        // unchanged.
        if(currentDisplayGroup == ItemType.None)
        {
            categoryProgress.SetSprite(IconManager.SpriteForNoneItem());
        }
        else
        {
            categoryProgress.SetSprite(IconManager.SpriteForSellCategory(currentDisplayGroup));
            categoryProgress.displayedItem = currentDisplayGroup;
            categoryProgress.Refresh();
        }

        if (null != currentHouse)
        {
            foreach (var kv in consumptionStatusItems)
            {
                // A row is shown only when its item passes the category filter; the other rows are
                // hidden rather than removed.
                if (Item.MatchesFilterCache(kv.Key, currentDisplayGroup))
                {
                    kv.Value.gameObject.SetActive(true);
                    // The value comes from the house's item consumer; a missing key logs an error
                    // and leaves the row's previous value.
                    if (currentHouse.itemConsumer.resourceValues.TryGetValue(kv.Key, out var happiness))
                    {
                        kv.Value.LoadProgressValue(happiness);
                    }
                    else
                    {
                        Debug.LogError("Item consumer resource values missing key: " + kv.Key);
                    }
                }
                else
                {
                    kv.Value.gameObject.SetActive(false);
                }
            }
        }
    }

    void AddHeader()
    {
        ((ConsumptionStatusItem)GetListButton()).LoadHeader();
    }

    void AddItem(ItemType satisfactionItem)
    {
        ConsumptionStatusItem consumptionItem = (ConsumptionStatusItem)GetListButton();
        consumptionItem.ConfigureCategory(satisfactionItem);
        // Rows are keyed by item so that DisplayCurrentGroup can look up each item's value.
        consumptionStatusItems[satisfactionItem] = consumptionItem;
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
