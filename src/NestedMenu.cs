using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A menu of nested settings. The categories shown are the children of the current root in
/// propertyDictionary; choosing one shows its list. A category that has children of its own opens
/// as the new root, and going back returns to the root before it.
/// </summary>
public class NestedMenu : MenuCategoryListPanel
{
    public Button backButton;
    public Text backButtonLabel;
    public Text headerLabel;

    [System.NonSerialized]
    public Dictionary<CreateGameProperty, List<CreateGameProperty>> propertyDictionary;

    /// <summary>
    /// The root the menu opens at when displayRootState is set.
    /// </summary>
    protected CreateGameProperty baseProperty;
    protected bool displayRootState;
    /// <summary>
    /// Whose children are the categories on show.
    /// </summary>
    protected CreateGameProperty rootProperty;
    /// <summary>
    /// The category whose list is on show; None while only the categories are.
    /// </summary>
    protected CreateGameProperty selectedProperty;

    readonly Stack<CreateGameProperty> parentRoots = new Stack<CreateGameProperty>();
    /// <summary>
    /// Maps Rule Set category properties to the build category whose objects they list.
    /// </summary>
    public static BuildCategoryType DisplayCategoryForGameProperty(CreateGameProperty property)
    {
        switch (property)
        {
            case CreateGameProperty.RuleSetRecipes:
                return BuildCategoryType.Recipe;
            case CreateGameProperty.RuleSetTrades:
                return BuildCategoryType.Trades;
            case CreateGameProperty.RuleSetResearch:
                return BuildCategoryType.Research;
            case CreateGameProperty.RuleSetPathStructures:
                return BuildCategoryType.Path;
            case CreateGameProperty.RuleSetStructureBlocks:
                return BuildCategoryType.BlockStructural;
            case CreateGameProperty.RuleSetLogisticBlocks:
                return BuildCategoryType.BlockLogistic;
            case CreateGameProperty.RuleSetComputationalBlocks:
                return BuildCategoryType.BlockComputational;
            case CreateGameProperty.RuleSetRailControl:
                return BuildCategoryType.RailControl;
            case CreateGameProperty.RuleSetRailCars:
            case CreateGameProperty.AutomatonCategory:
                return BuildCategoryType.RailCars;
            case CreateGameProperty.RuleSetPowerPipes:
                return BuildCategoryType.Power;
            case CreateGameProperty.RuleSetBuildings:
            case CreateGameProperty.BuildingCategory:
            case CreateGameProperty.BuildingSubCategory:
                return BuildCategoryType.Building;
            case CreateGameProperty.TownCategory:
            case CreateGameProperty.TownSubCategory:
                return BuildCategoryType.BuildingTown;
            case CreateGameProperty.RuleSetItems:
            case CreateGameProperty.ItemCategory:
            case CreateGameProperty.ItemSubCategory:
                return BuildCategoryType.Item;
            case CreateGameProperty.RuleSetCursorTools:
                return BuildCategoryType.Tools;
            case CreateGameProperty.RuleSetFarmingActions:
                return BuildCategoryType.Farming;
            case CreateGameProperty.RuleSetItemConveyors:
            case CreateGameProperty.UnitCategory:
            case CreateGameProperty.UnitSubCategory:
                return BuildCategoryType.Worker;
            case CreateGameProperty.RuleSetNaturalResources:
            case CreateGameProperty.NaturalResourceCategory:
            case CreateGameProperty.NaturalResourceSubCategory:
                return BuildCategoryType.Resources;
        }
        return BuildCategoryType.None;
    }

    protected override void Awake()
    {
        base.Awake();
        if (null == propertyDictionary)
        {
            LoadPropertyDictionary();
        }
        if (null != backButton)
        {
            backButton.onClick.AddListener(OnBackButtonPressed);
        }
    }

    public virtual void LoadPropertyDictionary()
    {
        propertyDictionary = new Dictionary<CreateGameProperty, List<CreateGameProperty>>();
    }

    /// <summary>
    /// Opened with displayRootState set, the menu starts over at baseProperty.
    /// </summary>
    public override void Show()
    {
        if (null == propertyDictionary)
        {
            LoadPropertyDictionary();
        }
        bool isReset = displayRootState;
        if (displayRootState)
        {
            displayRootState = false;
            parentRoots.Clear();
            rootProperty = baseProperty;
            selectedProperty = CreateGameProperty.None;
            ClearListItems();
            ReloadAllCategories();
        }
        else if (null == categoryItems)
        {
            ReloadAllCategories();
        }
        base.Show();
        UpdateDisplayForSelectedRoot();
        if (isReset)
        {
            QueueCategorySelection();
        }
    }

    #region Categories

    protected virtual bool ShouldDisplayProperty(CreateGameProperty p)
    {
        return true;
    }

    /// <summary>
    /// Sets a category item's label and value; menus fill in the value for their properties.
    /// </summary>
    protected virtual void ConfigureCategoryItem(CreateGameCategoryItem categoryItem)
    {
        categoryItem.buttonText.text = TextDisplay.GetLabelForCreateGameProperty((CreateGameProperty)categoryItem.loadedObject);
    }

    /// <summary>
    /// Makes the category items for the current root again.
    /// </summary>
    protected void ReloadAllCategories()
    {
        ClearCategoryItems();
        if (null == categoryItems)
        {
            categoryItems = new List<InteractiveMenuElement>();
        }
        List<CreateGameProperty> children;
        if (null == propertyDictionary || !propertyDictionary.TryGetValue(rootProperty, out children))
        {
            return;
        }
        foreach (CreateGameProperty p in children)
        {
            if (!ShouldDisplayProperty(p))
            {
                continue;
            }
            CreateGameCategoryItem item = GetCategoryItem<CreateGameCategoryItem>();
            item.loadedObject = p;
            item.isClickable = true;
            ConfigureCategoryItem(item);
            if (p == selectedProperty)
            {
                item.SetSelectionState(true);
                selectedCategoryItem = item;
            }
        }
    }

    /// <summary>
    /// Relabels every category item, as after a change that shows in their values.
    /// </summary>
    protected void RefreshAllCategories()
    {
        if (null == categoryItems)
        {
            return;
        }
        foreach (InteractiveMenuElement element in categoryItems)
        {
            CreateGameCategoryItem item = element as CreateGameCategoryItem;
            if (null != item)
            {
                ConfigureCategoryItem(item);
            }
        }
    }

    protected void RefreshCategoryDisplay(CreateGameProperty property)
    {
        CreateGameCategoryItem item = CategoryItemForProperty(property);
        if (null != item)
        {
            ConfigureCategoryItem(item);
        }
    }

    CreateGameCategoryItem CategoryItemForProperty(CreateGameProperty property)
    {
        if (null == categoryItems)
        {
            return null;
        }
        foreach (InteractiveMenuElement element in categoryItems)
        {
            CreateGameCategoryItem item = element as CreateGameCategoryItem;
            if (null != item && item.loadedObject is CreateGameProperty && (CreateGameProperty)item.loadedObject == property)
            {
                return item;
            }
        }
        return null;
    }

    public override void OnSelectedCategory(InteractiveMenuElement selectedItem)
    {
        ListButton button = selectedItem as ListButton;
        if (null == button || !(button.loadedObject is CreateGameProperty))
        {
            return;
        }
        selectedProperty = (CreateGameProperty)button.loadedObject;
        DisplayCurrentList();
        UpdateDisplayForSelectedRoot();
        base.OnSelectedCategory(selectedItem);
    }

    /// <summary>
    /// Opens a property as the new root: its children become the categories.
    /// </summary>
    protected void PushRootCategory(CreateGameProperty property)
    {
        parentRoots.Push(rootProperty);
        rootProperty = property;
        selectedProperty = CreateGameProperty.None;
        ClearListItems();
        ReloadAllCategories();
        UpdateDisplayForSelectedRoot();
        QueueCategorySelection();
    }

    /// <summary>
    /// A property chosen from a list: one with children opens as a root, any other is shown as the
    /// selected category of the current root.
    /// </summary>
    protected void PushCategory(CreateGameProperty property)
    {
        List<CreateGameProperty> children;
        if (null != propertyDictionary && propertyDictionary.TryGetValue(property, out children) && children.Count > 0)
        {
            PushRootCategory(property);
            return;
        }
        selectedProperty = property;
        CreateGameCategoryItem item = CategoryItemForProperty(property);
        if (null != item)
        {
            selectedCategoryItem = item;
            item.SetSelectionState(true);
        }
        DisplayCurrentList();
        UpdateDisplayForSelectedRoot();
    }

    /// <summary>
    /// Back to the root before the current one; at the first root the menu is left.
    /// </summary>
    void PopRootCategory()
    {
        if (parentRoots.Count == 0)
        {
            BackFromRoot();
            return;
        }
        CreateGameProperty previousRoot = rootProperty;
        rootProperty = parentRoots.Pop();
        selectedProperty = CreateGameProperty.None;
        ClearListItems();
        ReloadAllCategories();
        // The category the menu came back from is selected again, and its list shown.
        CreateGameCategoryItem item = CategoryItemForProperty(previousRoot);
        if (null != item)
        {
            selectedProperty = previousRoot;
            selectedCategoryItem = item;
            item.SetSelectionState(true);
            DisplayCurrentList();
        }
        UpdateDisplayForSelectedRoot();
        QueueCategorySelection();
    }

    /// <summary>
    /// Leaving the first root closes the menu.
    /// </summary>
    public virtual void BackFromRoot()
    {
        Hide();
    }

    void OnBackButtonPressed()
    {
        PopRootCategory();
    }

    protected override void NavigateBackFromCategory()
    {
        PopRootCategory();
    }

    /// <summary>
    /// Puts the cursor on the selected category, or the first, once the menu is drawn.
    /// </summary>
    protected void QueueCategorySelection()
    {
        InteractiveMenuElement target = CategoryItemForProperty(selectedProperty);
        if (null == target && null != categoryItems)
        {
            foreach (InteractiveMenuElement element in categoryItems)
            {
                if (null != element && element.gameObject.activeSelf && !element.isDisabled)
                {
                    target = element;
                    break;
                }
            }
        }
        if (null == target)
        {
            return;
        }
        selectableWithFocus = target.gameObject;
        transformWithFocus = categoryItemGrid.transform;
        Menu.QueueDefaultButtonSelect();
    }

    #endregion

    #region The list

    /// <summary>
    /// Fills the list for a category; each menu adds its own rows.
    /// </summary>
    protected virtual void ShowListItemsForCategory(CreateGameProperty type)
    {
    }

    /// <summary>
    /// Rebuilds the list of the selected category.
    /// </summary>
    protected void DisplayCurrentList()
    {
        HideListItems();
        ClearListItems();
        if (selectedProperty != CreateGameProperty.None)
        {
            ShowListItemsForCategory(selectedProperty);
        }
    }

    /// <summary>
    /// Relabels the categories and rebuilds the list, after a change that touches both.
    /// </summary>
    protected void DisplayAllCurrent()
    {
        RefreshAllCategories();
        DisplayCurrentList();
    }

    protected virtual void QueueListSelection()
    {
        InteractiveMenuElement target = FirstSelectedItem();
        if (null == target)
        {
            return;
        }
        selectableWithFocus = target.gameObject;
        transformWithFocus = listItemGrid.transform;
        Menu.QueueDefaultButtonSelect();
    }

    protected void SelectItemExclusive(InteractiveMenuElement selected)
    {
        if (null == listItems)
        {
            return;
        }
        foreach (InteractiveMenuElement element in listItems)
        {
            if (null != element)
            {
                element.SetSelectionState(element == selected);
            }
        }
    }

    /// <summary>
    /// A plain row for a value: a string is a localization key, anything else is named by
    /// TextDisplay.
    /// </summary>
    protected ListButton AddItem(object obj)
    {
        ListButton button = GetListButton();
        button.loadedObject = obj;
        button.isClickable = true;
        string key = obj as string;
        button.buttonText.text = null != key ? TextDisplay.Text(key) : TextDisplay.GetLabel(obj);
        return button;
    }

    /// <summary>
    /// A row with a text field. With connectSelection the row reports choosing and hovering to
    /// this menu like any list row.
    /// </summary>
    protected TextElement GetTextElement(GameObject prefab, bool connectSelection = true)
    {
        TextElement element = GetMenuElement<TextElement>(prefab, listItemGrid.transform);
        if (connectSelection)
        {
            RegisterListItem(element);
        }
        else
        {
            if (null == listItems)
            {
                listItems = new List<InteractiveMenuElement>();
            }
            listItems.Add(element);
        }
        return element;
    }

    protected TextElement GetTextIconElement(bool connectSelection)
    {
        return GetTextElement(Menu.Instance.textInputIconPrefab, connectSelection);
    }

    /// <summary>
    /// A text field bound to the property, named after the selected category.
    /// </summary>
    protected TextElement AddTextInput(PropertyItem<string> property)
    {
        TextElement element = GetTextElement(Menu.Instance.textInputPrefab, false);
        element.buttonText.text = TextDisplay.GetLabelForCreateGameProperty(selectedProperty);
        element.inputField.contentType = TMPro.TMP_InputField.ContentType.Standard;
        element.BindProperty(property);
        return element;
    }

    protected TextElement AddIntegerInput(PropertyItem<string> property)
    {
        TextElement element = AddTextInput(property);
        element.inputField.contentType = TMPro.TMP_InputField.ContentType.IntegerNumber;
        element.isClickable = false;
        return element;
    }

    /// <summary>
    /// A chosen row is marked selected; the menu then acts on it.
    /// </summary>
    protected override void OnSelectedItem(InteractiveMenuElement selectedItem)
    {
        base.OnSelectedItem(selectedItem);
        if (null != selectedItem && !listSelectionManager.allowMultiSelection && !selectedItem.isSelected)
        {
            selectedItem.SetSelectionState(true);
        }
    }

    #endregion

    #region Display and navigation

    /// <summary>
    /// The header names the root; the back button is brought up to date.
    /// </summary>
    protected virtual void UpdateDisplayForSelectedRoot()
    {
        if (null != headerLabel)
        {
            headerLabel.text = TextDisplay.GetLabelForCreateGameProperty(rootProperty);
        }
        UpdateBackButton();
    }

    /// <summary>
    /// Below the first root the back button names the root it returns to.
    /// </summary>
    protected virtual void UpdateBackButton()
    {
        if (null == backButtonLabel)
        {
            return;
        }
        if (parentRoots.Count > 0)
        {
            backButtonLabel.text = TextDisplay.GetLabelForCreateGameProperty(parentRoots.Peek());
        }
        else
        {
            backButtonLabel.text = TextDisplay.Text("Back");
        }
    }

    /// <summary>
    /// Where the cursor goes when it leaves the category row; null keeps it there.
    /// </summary>
    protected virtual GameObject NavigationCategoryOverflow(MoveDirection moveDirection)
    {
        if (null != backButton && (moveDirection == MoveDirection.Left || moveDirection == MoveDirection.Up))
        {
            return backButton.gameObject;
        }
        return null;
    }

    protected override void NavigateIntoList()
    {
        if (null != listItemGrid && listItemGrid.transform.childCount > 0)
        {
            NavigateToDefaultInList(listItemGrid.transform);
        }
    }

    protected override void NavigateBackFromList()
    {
        CreateGameCategoryItem item = CategoryItemForProperty(selectedProperty);
        if (null != item && item.gameObject.activeInHierarchy)
        {
            c.SetSelectedMenuElement(item.gameObject);
            return;
        }
        base.NavigateBackFromList();
    }

    public override void Navigate(MoveDirection moveDirection)
    {
        if (IsInCategories())
        {
            if (NavigationUtility.NavigateFromCurrent(moveDirection, false))
            {
                return;
            }
            GameObject overflow = NavigationCategoryOverflow(moveDirection);
            if (null != overflow)
            {
                c.SetSelectedMenuElement(overflow);
            }
            else if (moveDirection == MoveDirection.Right)
            {
                NavigateIntoList();
            }
            return;
        }
        if (null != backButton && c.selectedMenuElement == backButton.gameObject)
        {
            if (moveDirection == MoveDirection.Down || moveDirection == MoveDirection.Right)
            {
                NavigateToDefaultInList(categoryItemGrid.transform);
            }
            return;
        }
        base.Navigate(moveDirection);
    }

    #endregion
}
