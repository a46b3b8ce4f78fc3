/*
 * Runs the build menu, made of a row of category items and a grid of BuildButtons filtered by the
 * chosen category or by the search text. ShowCategory rebuilds the grid: it deactivates every
 * cached button, adds matching available entities through TryAddListItem, then appends locked ones
 * after a Locked spacer. Buttons are kept per entity and reactivated rather than recreated. Search
 * edits, category picks, JumpToEntity and Show all lead into ShowCategory, and selecting a button
 * hands its entity to the cursor and hides the menu. Requests to focus the search field are stored
 * as flags and carried out in LateUpdate.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BuildMenu : MenuCategoryListPanel {
  // Current category filter
  public BuildCategoryType currentDisplayedCategory;
  public List<HotkeyAction<BuildCategoryType>> buildCategoryHotkeys;
  public GameObject spacerPrefab;
  /// <summary>
  /// Entities found locked during the current ShowCategory pass, held back so they can be listed
  /// after all available ones under the Locked spacer.
  /// </summary>
  List<EntityId> lockedObjects;
  /// <summary>
  /// Reset to zero at the start of each ShowCategory pass and incremented for each available button
  /// added.
  /// </summary>
  int numAvailableObjects;
  public SearchFilterInput searchFilterInput;
  public bool flagJumpToSearchField = false;
  public bool flagMoveToEndOfSearchField = false;
  public InteractiveMenuElement searchFieldWrapper;
  public InteractiveMenuElement useHotkeyModeButton;
  public InteractiveMenuElement useFullTextSearchButton;

  /// <summary>
  /// Set when the user picks a category, so later search edits filter within that category; Hide
  /// clears it, so the next session searches across all categories.
  /// </summary>
  private bool preserveCategoryOnSearch = false;
  /// <summary>
  /// One button per entity, reused across passes. ClearListCache only deactivates the buttons, so
  /// entries stay in the dictionary.
  /// </summary>
  private Dictionary<EntityId, BuildButton> buttonCache;
  private SpacerLabel spacerAvailable;
  private SpacerLabel spacerLocked;
  /// <summary>
  /// Sibling index where the next exact search match is inserted. It sits just past the Available
  /// label, so exact matches sort to the top of the available list.
  /// </summary>
  private int directMatchChildIndex;

  protected override void Awake() {
    searchFieldWrapper.onSelectedDelegate = OnSelectedInputFieldWrapper;
    var inputFieldHelper = searchFilterInput.GetComponent<InputFieldHelper>();
    if (null != inputFieldHelper) {
      inputFieldHelper.onGamepadTextEnteredDelegate = OnEndSearchTextEdit;
    }
    base.Awake();
  }

  /// <summary>
  /// Each focus request is carried out once here and its flag is cleared, so it does not repeat on
  /// later frames.
  /// </summary>
  protected void LateUpdate() {
    if (flagJumpToSearchField) {
      searchFilterInput.SetFocus(false);
      flagJumpToSearchField = false;
    }
    if (flagMoveToEndOfSearchField) {
      searchFilterInput.JumpToEnd();
      flagMoveToEndOfSearchField = false;
    }
  }
  void OnSearchAction(SearchFieldAction action) {
    switch (action) {
      case SearchFieldAction.Changed:
        // A text change rebuilds the grid, either within the picked category or, with None, across
        // every category, since None lists all categories while a search is active.
        ClearListCache();
        if (preserveCategoryOnSearch) {
          ShowCategory(currentDisplayedCategory);
        } else {
          ShowCategory(BuildCategoryType.None);
        }
        break;
      case SearchFieldAction.Submitted:
        // Submitting acts on the first selected item, and nothing happens if it is a locked
        // BuildButton. Before selecting, it sets the game action set to wait for the confirm
        // release.
        InteractiveMenuElement element = FirstSelectedItem();
        if (element is BuildButton buildButton && buildButton.isLocked == false) {
          MenuPanel.c.userInput.gameActionSet.isWaitingForConfirmRelease = true;
          OnSelectedItem(element);
        }
        break;
      case SearchFieldAction.Escaped:
        Hide();
        break;
    }
  }
  /// <summary>
  /// Returns the active BuildButton with the lowest sibling index, which is the first one shown in
  /// the grid, or null when none is active. Spacers are passed over because they are not
  /// BuildButtons.
  /// </summary>
  InteractiveMenuElement FirstBuildItem() {
    if (null == listItems) {
      return null;
    }
    int index = int.MaxValue;
    BuildButton result = null;
    foreach(InteractiveMenuElement element in listItems) {
      if (element is BuildButton button && element.gameObject.activeInHierarchy) {
        int siblingIndex = button.transform.GetSiblingIndex();
        if (siblingIndex < index) {
          index = siblingIndex;
          result = button;
        }
      }
    }
    return result;
  }
  /// <summary>
  /// Linear search of the hotkey list; returns KeyCode.None when the list is null or has no entry
  /// for the category.
  /// </summary>
  public KeyCode HotkeyForCategory(BuildCategoryType type) {
    if (null != buildCategoryHotkeys) {
      foreach (HotkeyAction<BuildCategoryType> hotkey in buildCategoryHotkeys) {
        if (hotkey.action == type) {
          return hotkey.key;
        }
      }
    }
    return KeyCode.None;
  }

  public override void Show() {
    MenuPanel.c.EntityToPipette();
    
    // The default letter hotkeys are used only when no list was assigned beforehand.
    if (buildCategoryHotkeys == null) {
      buildCategoryHotkeys = new List<HotkeyAction<BuildCategoryType>>() {
        new HotkeyAction<BuildCategoryType>(KeyCode.B, BuildCategoryType.BlockStructural),
        new HotkeyAction<BuildCategoryType>(KeyCode.D, BuildCategoryType.Building),
        new HotkeyAction<BuildCategoryType>(KeyCode.C, BuildCategoryType.Decor),
        new HotkeyAction<BuildCategoryType>(KeyCode.G, BuildCategoryType.BlockLogistic),
        new HotkeyAction<BuildCategoryType>(KeyCode.P, BuildCategoryType.BlockComputational),
        new HotkeyAction<BuildCategoryType>(KeyCode.T, BuildCategoryType.Tools),
        new HotkeyAction<BuildCategoryType>(KeyCode.F, BuildCategoryType.Farming),
        new HotkeyAction<BuildCategoryType>(KeyCode.A, BuildCategoryType.Path),
        new HotkeyAction<BuildCategoryType>(KeyCode.E, BuildCategoryType.Power),
        new HotkeyAction<BuildCategoryType>(KeyCode.R, BuildCategoryType.Resources),
        new HotkeyAction<BuildCategoryType>(KeyCode.W, BuildCategoryType.Worker),
      };
    }

    searchFilterInput.onSearchAction = OnSearchAction;

    // Category items are created on the first Show and reused on later ones.
    if (null == categoryItems) {
      LoadCategories();
    }

    // Check current game mode for some item visibility
    foreach (var item in categoryItems) {
      // The Resources category is visible only in creative mode.
      if (item is BuildMenuCategoryItem buildCategoryItem) {
        if (buildCategoryItem.loadedCategory == BuildCategoryType.Resources) {
          buildCategoryItem.gameObject.SetActive(GameManager.Instance.creativeMode);
        }
      }
    }
    
    if (CustomCursor.Instance.ShouldJumpToTextField()) {
      flagJumpToSearchField = true;
    }

    base.Show();

    // Refreshes only when list items exist from an earlier show. The category row is reset each
    // time so its enabled states follow the current game mode.
    if (listItems != null) {
      ResetCategoryItems();
      if (MenuPanel.c.userInput.menuNavigationMode == MenuNavigationMode.DirectionalNavigation
          && (null != selectableWithFocus)
          && selectableWithFocus.transform.IsChildOf(categoryItemGrid.transform)) {
        // We're already navigating category items and have one in focus, don't reset it.
      }
      else {
        ShowCategory(currentDisplayedCategory);
      }
    }
  }

  /// <summary>
  /// Shows the first build category whose display list contains the entity, then selects and
  /// scrolls to that entity's cached button and clears the highlight on every other cached button.
  /// Does nothing if no category lists the entity.
  /// </summary>
  public void JumpToEntity(EntityId e) {
    foreach (var category in Data.Instance.buildCategories) {
      if (Crafting.displayCategories.TryGetValue(category, out var buildEntities)) {
        foreach (var entity in buildEntities) {
          if (entity.Equals(e)) {
            ShowCategory(category);
            foreach (var keyValuePair in buttonCache) {
              if (keyValuePair.Value.loadedEntityId.Equals(e)) {
                MenuPanel.c.SetSelectedMenuElement(keyValuePair.Value.gameObject);
                SnapToMenuListItem(keyValuePair.Value.transform);
              }
              else {
                keyValuePair.Value.SetHighlightState(false);
              }
            }
            return;
          }
        }
      }
    }
  }
  public override void Hide() {
    preserveCategoryOnSearch = false;
    base.Hide();
  }
  /// <summary>
  /// Besides the base reset, re-applies each build category's disabled state and shows the
  /// Resources category only in creative mode, since the mode can differ between shows.
  /// </summary>
  protected override void ResetCategoryItems() {
    base.ResetCategoryItems();
    foreach (var item in categoryItems) {
      item.ResetHighlights();
      if (item is BuildMenuCategoryItem buildCategoryItem) {
        var category = buildCategoryItem.loadedCategory;
        var isEnabled = IsCategoryEnabled(category);
        buildCategoryItem.SetDisabledState(!isEnabled);

        // Special handling of Resource Category.
        if (category == BuildCategoryType.Resources) {
          buildCategoryItem.gameObject.SetActive(GameManager.Instance.creativeMode);
        }
      }
    }
  }

  /// <summary>
  /// Re-checks each loaded button's cost against the player's current resources without rebuilding
  /// the list.
  /// </summary>
  public void UpdateBuildAffordability() {
    if (listItems != null) {
      foreach (var item in listItems) {
        if (item is BuildButton button) {
          button.costGrid.UpdatePlayerAffordability();
        }
      }
    }
  }

  /// <summary>
  /// Ignored unless the entity is fully available. Otherwise the menu closes, the search is
  /// cleared, the entity becomes the primary action, and both action sets wait for a neutral axis
  /// before taking stick input again.
  /// </summary>
  public void TriggerFromHotkey(EntityId id) {
    if (UnlockManager.GetAvailability(id) != BuildObjectAvailability.Available) {
      return;
    }
    SoundManager.PlayInterfaceSoundEffect(SoundEffectType.ButtonPressUp);
    Hide();
    searchFilterInput.Clear();
    MenuPanel.c.AssignPrimaryActionFromObject(id);
    MenuPanel.c.userInput.gameActionSet.isWaitingForNeutralAxis = true;
    MenuPanel.c.userInput.controllerActionSet.isWaitingForNeutralAxis = true;
  }
  void LoadCategories() {
    foreach (BuildCategoryType category in Data.Instance.buildCategories) {
      AddCategory(category);
    }
    // The menu starts with no category filter, which leaves the grid empty until a search or
    // category pick.
    currentDisplayedCategory = BuildCategoryType.None;
  }

  /// <summary>
  /// Every category is enabled except Resources, which is enabled only in creative mode.
  /// </summary>
  bool IsCategoryEnabled(BuildCategoryType category) {
    var isEnabled = true;
    if (category == BuildCategoryType.Resources) {
      isEnabled = GameManager.Instance.creativeMode;
    }
    return isEnabled;
  }
  void AddCategory(BuildCategoryType category) {
    var isEnabled = IsCategoryEnabled(category);
    // The pooled category item is cast to BuildMenuCategoryItem and loaded with its plain label,
    // without hotkey formatting.
    var item = (BuildMenuCategoryItem)GetCategoryItem();
    item.LoadBuildCategory(category, false);
    item.SetDisabledState(!isEnabled);
  }
  public void SelectCategoryWithType(BuildCategoryType type) {
    foreach (var item in categoryItems) {
      if (item is BuildMenuCategoryItem buildCategoryItem && buildCategoryItem.loadedCategory == type) {
        SelectCategory(buildCategoryItem.loadedCategory);
        return;
      }
    }
  }
  /// <summary>
  /// Deactivates every cached button and both tracked spacers without destroying them, so the next
  /// pass can reactivate them.
  /// </summary>
  void ClearListCache() {
    if (null != buttonCache) {
      foreach (var entry in buttonCache) {
        ReturnToCache(entry.Value);
      }
    }
    if (null != spacerAvailable) {
      spacerAvailable.gameObject.SetActive(false);
    }
    if (null != spacerLocked) {
      spacerLocked.gameObject.SetActive(false);
    }
  }
  void ReturnToCache(InteractiveMenuElement element) {
    // Selection is cleared before deactivating so a reactivated button does not come back already
    // selected.
    element.SetSelectionState(false);
    element.gameObject.SetActive(false);
  }
  /// <summary>
  /// Exact matches move to directMatchChildIndex, ahead of other results; everything else goes to
  /// the end, so the order of reactivation decides grid order.
  /// </summary>
  void DisplayFromCache(InteractiveMenuElement element, bool setAsPrioritySibling) {
    if (setAsPrioritySibling) {
      element.transform.SetSiblingIndex(directMatchChildIndex);
    } else {
      element.transform.SetAsLastSibling();
    }
    element.gameObject.SetActive(true);
  }
  public void SelectCategory(BuildCategoryType type) {
    searchFilterInput.Clear();
    ShowCategory(type);
    HighlightCategoryWithBuildCategoryType(type);
  }
  public void HighlightCategoryWithBuildCategoryType(BuildCategoryType t) {
    foreach(InteractiveMenuElement element in categoryItems) {
      if (element is BuildMenuCategoryItem buildMenuCategoryItem && buildMenuCategoryItem.loadedCategory == t) {
        buildMenuCategoryItem.SetSelectionState(true);
        break;
      }
    }
  }
  /// <summary>
  /// Only deactivates, which keeps the button cache and spacers available for the next pass.
  /// </summary>
  protected override void HideListItems() {
    ClearListCache();
  }
  /// <summary>
  /// With a category, lists that category's entities. With None, it lists every category's entities
  /// only while a search is active and leaves the grid empty otherwise. The highlight and the cache
  /// are reset before anything is added.
  /// </summary>
  void ShowCategory(BuildCategoryType type) {
    currentDisplayedCategory = type;
    HighlightCategoryWithBuildCategoryType(currentDisplayedCategory);
    ClearListCache();
    // Zero means the Available label has not yet been counted; TryAddListItem raises it to 1 with
    // the first available button.
    directMatchChildIndex = 0;
    // Start with no items
    if (null == lockedObjects) {
      lockedObjects = new List<EntityId>();
    } else {
      lockedObjects.Clear();
    }
    numAvailableObjects = 0;

    if (BuildCategoryType.None != currentDisplayedCategory) {
      List<EntityId> categoryList;
      if (Crafting.displayCategories.TryGetValue(currentDisplayedCategory, out categoryList)) {
        foreach (EntityId id in categoryList) {
          TryAddListItem(currentDisplayedCategory, id);
        }
      }
    }
    else {
      if (searchFilterInput.IsSearching()) {
        foreach (var category in Data.Instance.buildCategories) {
          if (Crafting.displayCategories.TryGetValue(category, out var list)) {
            foreach (EntityId id in list) {
              TryAddListItem(currentDisplayedCategory, id);
            }
          }
        }
      }
    }
    if (lockedObjects.Count > 0) {
      if (null == spacerLocked) {
        spacerLocked = (SpacerLabel)GetListButton(spacerPrefab);
        spacerLocked.textLabel.text = TextDisplay.Text("Locked");
      } else {
        DisplayFromCache(spacerLocked, false);
      }
      foreach (EntityId id in lockedObjects) {
        AddListItem(id, false);
      }
    }

    ResetBounds();

    if (listItems != null && searchFilterInput.IsSearching()) {
      // If we're search filtering, let's highlight the element that is first in line in the grid
      InteractiveMenuElement firstItem = FirstBuildItem();
      foreach (InteractiveMenuElement item in listItems) {
        item.SetHighlightState(item == firstItem);
      }
    }

    Menu.Instance.buildActionPanel.isHighlightStale = true;
  }

  /// <summary>
  /// Hidden and Disabled entities are never listed. While searching, an entity needs a non-empty
  /// label that matches; editDist 0 is an exact match and a negative value means no match. Locked
  /// matches are deferred to lockedObjects and available ones are added now.
  /// </summary>
  void TryAddListItem(BuildCategoryType category, EntityId buildObject) {
    var availability = UnlockManager.GetAvailability(buildObject);
    if (availability == BuildObjectAvailability.Hidden || availability == BuildObjectAvailability.Disabled) {
      return;
    }
    int editDist = 0;
    if (searchFilterInput.IsSearching()) {
      string label = TextDisplay.GetLabel(buildObject);
      if (label.Length == 0) {
        return;
      }
      if (!searchFilterInput.Matches(label, out editDist)) {
        editDist = -1;
      }
      if (editDist < 0) {
        // Not a match; skip
        return;
      }
    }
    if (availability == BuildObjectAvailability.LockedByRequirements) {
      lockedObjects.Add(buildObject);
      return;
    }

    // The Available label is created only while the list is still empty, so it becomes the first
    // child.
    if (listItems == null || listItems.Count == 0) {
      // Add the available label
      SpacerLabel availableLabel = (SpacerLabel)GetListButton(spacerPrefab);
      availableLabel.textLabel.text = TextDisplay.Text("Available");
    }
    // Example: with the label at index 0, the first exact match goes to index 1 and raises the
    // index to 2, so a second exact match lands at 2, after the first. Non-exact matches are
    // appended at the end.
    if (directMatchChildIndex == 0) {
      // Label counts against direct match priority count
      directMatchChildIndex = 1;
    }
    // Add the visible item
    bool sortToTop = (editDist == 0);
    AddListItem(buildObject, sortToTop);
    numAvailableObjects++;
    if (sortToTop) {
      ++directMatchChildIndex;
    }
  }
  /// <summary>
  /// A cached button is reactivated and repositioned; a new one is fetched and moved up only for an
  /// exact match. Either way LoadEntity runs again, so label, lock state and cost reflect the
  /// current game state.
  /// </summary>
  void AddListItem(EntityId id, bool sortToTop) {
    if (null == buttonCache) {
      buttonCache = new Dictionary<EntityId, BuildButton>();
    }
    BuildButton item;
    if (buttonCache.TryGetValue(id, out item)) {
      DisplayFromCache(item, sortToTop);
    } else {
      item = GetListItem<BuildButton>();
      buttonCache[id] = item;

      if (sortToTop) {
        item.transform.SetSiblingIndex(directMatchChildIndex);
      }
    }
    item.LoadEntity(id);
  }
  /// <summary>
  /// Picking a category clears the search and keeps that category for later searches. With free
  /// pointer selection, picking the category already shown switches it off to None, which empties
  /// the grid unless a search is active.
  /// </summary>
  public override void OnSelectedCategory(InteractiveMenuElement selectedItem) {
    searchFilterInput.Clear();
    if (selectedItem is BuildMenuCategoryItem isFilterItem) {
      preserveCategoryOnSearch = true;
      var category = isFilterItem.loadedCategory;
      if ((category == currentDisplayedCategory) && (MenuPanel.c.userInput.menuNavigationMode == MenuNavigationMode.FreeSelection)) {
        // Toggle: Reset category to none.
        ShowCategory(BuildCategoryType.None);
        isFilterItem.SetSelectionState(false);
      } else {
        ShowCategory(category);
      }
    }
    base.OnSelectedCategory(selectedItem);

    // Moves the caret to the end of the search field on the next LateUpdate.
    flagMoveToEndOfSearchField = true;
  }
  /// <summary>
  /// Only BuildButtons go further: the tutorial alert is cleared, the cursor takes the entity as
  /// its primary action, and the menu closes.
  /// </summary>
  protected override void OnSelectedItem(InteractiveMenuElement selectedItem) {
    base.OnSelectedItem(selectedItem);
    if (!(selectedItem is BuildButton)) {
      return;
    }

    BuildButton item = (BuildButton)selectedItem;
    item.ClearAlert();
    CustomCursor.Instance.AssignPrimaryActionFromObject(item.loadedEntityId);

    MenuPanel.c.isNavigatingActionMenu = false;
    Hide();
  }
  public override MenuClassification IsModal() {
    return MenuClassification.ModalExclusiveDismissable;
  }
  public override bool IsPinnable() {
    return false;
  }
  /// <summary>
  /// From the search field, only Down moves, into the list, and other directions do nothing. From
  /// the first active button in the grid, Up returns to the search field; every other move uses
  /// base navigation.
  /// </summary>
  public override void Navigate(MoveDirection moveDirection) {
    if (MenuPanel.c.selectedMenuElement == searchFieldWrapper.gameObject ||
        MenuPanel.c.selectedMenuElement == searchFilterInput.searchInputField.gameObject) {
      if (null != listItemGrid && moveDirection == MoveDirection.Down) {
        NavigateToDefaultInList(listItemGrid.transform);
      }
      return;
    }

    // Check to see if we are on the first list element.
    if (moveDirection == MoveDirection.Up) {
      if (listItems != null && listItems.Count > 0) {
        BuildButton firstActive = null;
        // Children are visited in sibling order, so the first active BuildButton is the topmost
        // one shown; spacers have no BuildButton and are skipped.
        foreach (Transform child in listItemGrid.transform) {
          if (child.gameObject.activeInHierarchy && child.TryGetComponent<BuildButton>(out var button)) {
            firstActive = button;
            break;
          }
        }
        if (null != firstActive) {
          if (MenuPanel.c.selectedMenuElement == firstActive.gameObject) {
            MenuPanel.c.SetSelectedMenuElement(searchFieldWrapper.gameObject);
            return;
          }
        }
      }
    }

    base.Navigate(moveDirection);
  }
  void OnSelectedInputFieldWrapper(InteractiveMenuElement sender) {
    Menu.SetFocusOnInputField(searchFilterInput.searchInputField, false);
  }
  /// <summary>
  /// Runs when gamepad text entry ends. Only with external keyboard input does it rebuild the list
  /// and select the first BuildButton that accepts cursor navigation.
  /// </summary>
  void OnEndSearchTextEdit() {
    if (MenuPanel.c.userInput.IsUsingExternalKeyboardInput()) {
      // The input field may have gotten out of sync; force search actions with current values
      OnSearchAction(SearchFieldAction.Changed);
      if (null != listItems) {
        foreach (InteractiveMenuElement element in listItems) {
          if (element is BuildButton && NavigationUtility.AcceptsCursorNavigation(element)) {
            MenuPanel.c.SetSelectedMenuElement(element.gameObject);
            break;
          }
        }
      }
    }
  }
  /// <summary>
  /// Tab forward (1) goes to the search field and back (-1) goes to the category row. Every
  /// direction reports handled, and the base method is not called.
  /// </summary>
  public override bool TryNavigateTab(int dir) {
    if (dir == 1) {
      // Move to search field
      MenuPanel.c.SetSelectedMenuElement(searchFieldWrapper.gameObject);
    } else if (dir == -1) {
      // Move to next row - highlight first category item
      NavigationUtility.NavigateToDefaultInList(categoryItemGrid.transform);
    }
    return true;
  }
}
