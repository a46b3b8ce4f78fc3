/*
 * Builds the list of bindable input actions for either keyboard and mouse or gamepad, chosen by a
 * two-tab strip, and lets the player remap, clear or reset those bindings. Show picks a first tab
 * from whether a controller is in use. Rebuild then clears the list and adds two preference
 * checkboxes and one row per action, in a fixed order that differs per tab. Picking a row starts a
 * remap listen with OnBindingChanged as its callback. That callback, the remove popup and the
 * reset button all end in Refresh, which updates the existing rows in place. ActiveActionSet turns
 * the displayed tab into one of the two action sets on MenuPanel.c.userInput, and every builder
 * and handler reads it rather than keeping its own copy.
 */
using InControl;
using UnityEngine;

public class ControlsMenu : MenuListPanel {
    /// <summary>
    /// Tab strip whose displayedTabType is the only state that decides which action set the list
    /// shows.
    /// </summary>
    public MenuTabItem menuTabItem;
    protected override void Awake() {
        this.blocksWorldCursor = true;
        // Both tabs are created and made active before base.Awake runs. Each tab's delegate
        // selects its own tab type and rebuilds the list.
        this.menuTabItem.CreateTab(ActionTabType.ControlsKeyboard, new InteractiveMenuElement.InteractiveMenuDelegate(this.OnSelectedTabKeyboard), true);
        this.menuTabItem.CreateTab(ActionTabType.ControlsGamepad, new InteractiveMenuElement.InteractiveMenuDelegate(this.OnSelectedTabGamepad), true);
        this.menuTabItem.SetTabActive(ActionTabType.ControlsKeyboard, true);
        this.menuTabItem.SetTabActive(ActionTabType.ControlsGamepad, true);
        base.Awake();
    }

    public GameActionSet ActiveActionSet() {
        // Maps the displayed tab to an action set. It returns null for None, which is the state
        // before Show has chosen a tab, or for any other tab type. Every caller checks for null
        // and then does nothing.
        if (menuTabItem.displayedTabType == ActionTabType.ControlsKeyboard) {
            return MenuPanel.c.userInput.gameActionSet;
        }
        if (this.menuTabItem.displayedTabType == ActionTabType.ControlsGamepad) {
            return MenuPanel.c.userInput.controllerActionSet;
        }
        return null;
    }

    public override void Show() {
        // A tab is chosen only when none is displayed yet, so a later Show keeps the last tab. For
        // example, a controller user first gets the gamepad tab. If they switch to keyboard, close
        // the menu and reopen it, the keyboard tab stays.
        if (this.menuTabItem.displayedTabType == ActionTabType.None) {
            if (CustomCursor.Instance.userInput.isUsingController) {
                this.menuTabItem.SetSelectedTab(ActionTabType.ControlsGamepad);
            } else {
                this.menuTabItem.SetSelectedTab(ActionTabType.ControlsKeyboard);
            }
        }
        // Rebuild runs before base.Show, so the rows exist when the panel becomes visible.
        this.Rebuild();
        base.Show();
    }

    public override void Hide() {
        // Focus references are dropped before hiding, since the rows they may point at are cleared
        // and recreated by the next Show's Rebuild.
        this.selectableWithFocus = null;
        this.transformWithFocus = null;
        base.Hide();
    }

    private void Rebuild() {
        // Rows from the previous build are removed from both the grid and listItems, so a tab
        // switch does not stack two lists.
        if (this.listItems != null) {
            Menu.ClearGrid(this.listItemGrid);
            this.listItems.Clear();
        }
        // Rebuild always turns the listen overlay off, including when the tab changes while a
        // remap is pending.
        Menu.Instance.listenInterruptOverlay.SetActive(false);
        GameActionSet gameActionSet = this.ActiveActionSet();
        if (gameActionSet == null) {
            return;
        }
        // The set is matched by reference against the two user input sets to pick which row list
        // to build. Rows appear in the order they are added here.
        if (gameActionSet == MenuPanel.c.userInput.gameActionSet) {
            // The keyboard camera-invert preferences come first, above all action rows. The
            // gamepad tab uses its own separate pair of keys.
            this.AddPrefCheckbox("PrefInterfaceKeyInvertCameraX");
            this.AddPrefCheckbox("PrefInterfaceKeyInvertCameraY");
            // Each row is appended even if its action does not apply to the input type. Such rows
            // are hidden later by ConfigureListButton rather than skipped here.
            this.AddControl(gameActionSet.PrimaryAction);
            this.AddControl(gameActionSet.SecondaryAction);
            this.AddControl(gameActionSet.TogglePause);
            this.AddControl(gameActionSet.ObjectRotate);
            this.AddControl(gameActionSet.ObjectRotateReverse);
            this.AddControl(gameActionSet.AltCursor);
            this.AddControl(gameActionSet.AltCursorReverse);
            this.AddControl(gameActionSet.Cancel);
            this.AddControl(gameActionSet.Delete);
            this.AddControl(gameActionSet.Upgrade);
            this.AddControl(gameActionSet.IncreaseToolSize);
            this.AddControl(gameActionSet.DecreaseToolSize);
            this.AddControl(gameActionSet.CopyProperties);
            this.AddControl(gameActionSet.PasteProperties);
            this.AddControl(gameActionSet.CameraLookMode);
            this.AddControl(gameActionSet.CameraPanMode);
            this.AddControl(gameActionSet.ToggleMoveCursor);
            this.AddControl(gameActionSet.TogglePickUpItemCursor);
            this.AddControl(gameActionSet.ToggleRemoveCursor);
            this.AddControl(gameActionSet.ToggleRemoveResourceTool);
            this.AddControl(gameActionSet.ColumnSelectMode);
            this.AddControl(gameActionSet.BlockSelectMode);
            this.AddControl(gameActionSet.PipetteTool);
            this.AddControl(gameActionSet.ActivateBlock);
            this.AddControl(gameActionSet.CameraMoveForward);
            this.AddControl(gameActionSet.CameraMoveBack);
            this.AddControl(gameActionSet.CameraMoveLeft);
            this.AddControl(gameActionSet.CameraMoveRight);
            this.AddControl(gameActionSet.CameraRotateClockwise);
            this.AddControl(gameActionSet.CameraRotateCounterClockwise);
            this.AddControl(gameActionSet.CameraRotateVerticalUp);
            this.AddControl(gameActionSet.CameraRotateVerticalDown);
            this.AddControl(gameActionSet.CameraZoomIn);
            this.AddControl(gameActionSet.CameraZoomOut);
            this.AddControl(gameActionSet.Help);
            this.AddControl(gameActionSet.BuildMenu);
            this.AddControl(gameActionSet.QuickBuild);
            this.AddControl(gameActionSet.ResearchMenu);
            this.AddControl(gameActionSet.EconomyMenu);
            this.AddControl(gameActionSet.GoodsSupplyMenu);
            this.AddControl(gameActionSet.ProductionMenu);
            this.AddControl(gameActionSet.WorkerMenu);
            this.AddControl(gameActionSet.InventoryMenu);
            this.AddControl(gameActionSet.StatusMenu);
            this.AddControl(gameActionSet.VictoryConditionsMenu);
            this.AddControl(gameActionSet.DataOverlay);
            this.AddControl(gameActionSet.ToggleGridOverlay);
            this.AddControl(gameActionSet.GridOverlay);
            this.AddControl(gameActionSet.WaterPipeOverlay);
            this.AddControl(gameActionSet.SteamPipeOverlay);
            this.AddControl(gameActionSet.MiningOverlay);
            this.AddControl(gameActionSet.ManaPipeOverlay);
            this.AddControl(gameActionSet.OmniPipeOverlay);
            this.AddControl(gameActionSet.CloseTopMenu);
            this.AddControl(gameActionSet.OpenGameMenu);
            this.AddControl(gameActionSet.QuickSave);
            this.AddControl(gameActionSet.Screenshot);
            this.AddControl(gameActionSet.AdminConsole);
            this.AddControl(gameActionSet.NextSong);
            this.AddControl(gameActionSet.PreviousSong);
            this.AddControl(gameActionSet.ToggleHotbar);
            this.AddControl(gameActionSet.ActivateHotbarItem1);
            this.AddControl(gameActionSet.ActivateHotbarItem2);
            this.AddControl(gameActionSet.ActivateHotbarItem3);
            this.AddControl(gameActionSet.ActivateHotbarItem4);
            this.AddControl(gameActionSet.ActivateHotbarItem5);
            this.AddControl(gameActionSet.ActivateHotbarItem6);
            this.AddControl(gameActionSet.ActivateHotbarItem7);
            this.AddControl(gameActionSet.ActivateHotbarItem8);
            this.AddControl(gameActionSet.ActivateHotbarItem9);
            this.AddControl(gameActionSet.ActivateHotbarItem10);
            this.AddControl(gameActionSet.ActivateHotbarGroup1);
            this.AddControl(gameActionSet.ActivateHotbarGroup2);
            this.AddControl(gameActionSet.ActivateHotbarGroup3);
            this.AddControl(gameActionSet.ActivateHotbarGroup4);
            this.AddControl(gameActionSet.MenuNavigateUp);
            this.AddControl(gameActionSet.MenuNavigateDown);
            this.AddControl(gameActionSet.MenuNavigateLeft);
            this.AddControl(gameActionSet.MenuNavigateRight);
            this.AddControl(gameActionSet.WorldCursorForward);
            this.AddControl(gameActionSet.WorldCursorBack);
            this.AddControl(gameActionSet.WorldCursorLeft);
            this.AddControl(gameActionSet.WorldCursorRight);
            this.AddControl(gameActionSet.WorldCursorUp);
            this.AddControl(gameActionSet.WorldCursorDown);
            return;
        }
        // Unlike the keyboard list, this one starts with menu and tab navigation actions
        // (MenuConfirm, AdvanceTutorial, MenuTabLeft, MenuTabRight). It leaves out PrimaryAction,
        // SecondaryAction, Cancel, the camera look and pan modes and every hotbar entry.
        if (gameActionSet == MenuPanel.c.userInput.controllerActionSet) {
            this.AddPrefCheckbox("PrefInterfaceKeyInvertGamepadCameraX");
            this.AddPrefCheckbox("PrefInterfaceKeyInvertGamepadCameraY");
            this.AddControl(gameActionSet.MenuConfirm);
            this.AddControl(gameActionSet.CloseTopMenu);
            this.AddControl(gameActionSet.PipetteTool);
            this.AddControl(gameActionSet.BuildMenu);
            this.AddControl(gameActionSet.AdvanceTutorial);
            this.AddControl(gameActionSet.OpenGameMenu);
            this.AddControl(gameActionSet.TogglePause);
            this.AddControl(gameActionSet.MenuTabLeft);
            this.AddControl(gameActionSet.MenuTabRight);
            this.AddControl(gameActionSet.ObjectRotate);
            this.AddControl(gameActionSet.ObjectRotateReverse);
            this.AddControl(gameActionSet.IncreaseToolSize);
            this.AddControl(gameActionSet.DecreaseToolSize);
            this.AddControl(gameActionSet.MenuNavigateUp);
            this.AddControl(gameActionSet.MenuNavigateDown);
            this.AddControl(gameActionSet.MenuNavigateLeft);
            this.AddControl(gameActionSet.MenuNavigateRight);
            this.AddControl(gameActionSet.WorldCursorForward);
            this.AddControl(gameActionSet.WorldCursorBack);
            this.AddControl(gameActionSet.WorldCursorLeft);
            this.AddControl(gameActionSet.WorldCursorRight);
            this.AddControl(gameActionSet.WorldCursorUp);
            this.AddControl(gameActionSet.WorldCursorDown);
            this.AddControl(gameActionSet.CameraMoveForward);
            this.AddControl(gameActionSet.CameraMoveBack);
            this.AddControl(gameActionSet.CameraMoveLeft);
            this.AddControl(gameActionSet.CameraMoveRight);
            this.AddControl(gameActionSet.CameraRotateClockwise);
            this.AddControl(gameActionSet.CameraRotateCounterClockwise);
            this.AddControl(gameActionSet.CameraRotateVerticalUp);
            this.AddControl(gameActionSet.CameraRotateVerticalDown);
            this.AddControl(gameActionSet.CameraZoomIn);
            this.AddControl(gameActionSet.CameraZoomOut);
            this.AddControl(gameActionSet.AltCursor);
            this.AddControl(gameActionSet.AltCursorReverse);
            this.AddControl(gameActionSet.Delete);
            this.AddControl(gameActionSet.Upgrade);
            this.AddControl(gameActionSet.CopyProperties);
            this.AddControl(gameActionSet.PasteProperties);
            this.AddControl(gameActionSet.ToggleMoveCursor);
            this.AddControl(gameActionSet.TogglePickUpItemCursor);
            this.AddControl(gameActionSet.ToggleRemoveCursor);
            this.AddControl(gameActionSet.ToggleRemoveResourceTool);
            this.AddControl(gameActionSet.ColumnSelectMode);
            this.AddControl(gameActionSet.BlockSelectMode);
            this.AddControl(gameActionSet.ActivateBlock);
            this.AddControl(gameActionSet.Help);
            this.AddControl(gameActionSet.QuickBuild);
            this.AddControl(gameActionSet.ResearchMenu);
            this.AddControl(gameActionSet.EconomyMenu);
            this.AddControl(gameActionSet.GoodsSupplyMenu);
            this.AddControl(gameActionSet.ProductionMenu);
            this.AddControl(gameActionSet.WorkerMenu);
            this.AddControl(gameActionSet.InventoryMenu);
            this.AddControl(gameActionSet.StatusMenu);
            this.AddControl(gameActionSet.VictoryConditionsMenu);
            this.AddControl(gameActionSet.DataOverlay);
            this.AddControl(gameActionSet.ToggleGridOverlay);
            this.AddControl(gameActionSet.GridOverlay);
            this.AddControl(gameActionSet.WaterPipeOverlay);
            this.AddControl(gameActionSet.SteamPipeOverlay);
            this.AddControl(gameActionSet.MiningOverlay);
            this.AddControl(gameActionSet.ManaPipeOverlay);
            this.AddControl(gameActionSet.OmniPipeOverlay);
            this.AddControl(gameActionSet.QuickSave);
            this.AddControl(gameActionSet.Screenshot);
            this.AddControl(gameActionSet.AdminConsole);
            this.AddControl(gameActionSet.NextSong);
            this.AddControl(gameActionSet.PreviousSong);
        }
	}

    /// <summary>
    /// Refresh re-runs ConfigureListButton on the rows already in the list without clearing the
    /// grid. Entries that are not ControlsListItem, such as the checkboxes, are skipped.
    /// </summary>
    private void Refresh() {
        if (this.listItems == null) {
            return;
        }
        foreach (InteractiveMenuElement button in this.listItems) {
            ControlsListItem controlItem = button as ControlsListItem;
            if (null != controlItem) {
                this.ConfigureListButton(controlItem);
            }
        }
    }
    private void AddPrefCheckbox(string prefKey) {
        // The preference key is stored in loadedObject so the shared change handler knows which
        // preference the clicked checkbox belongs to.
        CheckboxListItem item = GetGenericItem<CheckboxListItem>(Menu.Instance.checkboxItemPrefab);
        item.buttonText.text = TextDisplay.LabelForPreferenceKey(prefKey);
        item.toggle.isOn = Preferences.GetBoolValue(prefKey);
        item.loadedObject = prefKey;
        item.onSelectedDelegate = new InteractiveMenuElement.InteractiveMenuDelegate(OnCheckboxItemChanged);
    }
    private void OnCheckboxItemChanged(InteractiveMenuElement sender) {
        CheckboxListItem cbxItem = sender as CheckboxListItem;
        if (null != cbxItem) {
            string prefKey = cbxItem.loadedObject as string;
            if (prefKey != null) {
                // The stored preference is inverted rather than read from the toggle. Toggle and
                // preference stay matched only because AddPrefCheckbox seeded the toggle from the
                // same key. For example, stored true shows the box ticked, and one click stores
                // false.
                bool startValue = Preferences.GetBoolValue(prefKey);
                Preferences.SetBoolValue(prefKey, !startValue);
            }
        }
    }
    private void AddControl(PlayerAction action) {
        // The row keeps its action in playerAction. ConfigureListButton, Refresh and
        // OnSelectedItem all read it from there.
        ControlsListItem button = this.GetListItem<ControlsListItem>();
        button.playerAction = action;
        this.ConfigureListButton(button);
    }
    private void ConfigureListButton(ControlsListItem button) {
        PlayerAction playerAction = button.playerAction;
        // The action's name label is filled before the null check, so it is set even when no
        // action set is active.
        button.keyLabel.text = CustomCursor.Instance.userInput.LabelForGameAction(playerAction);
        GameActionSet gameActionSet = this.ActiveActionSet();
        if (gameActionSet == null) {
            return;
        }
        // An action that does not apply to the active input type keeps its row in listItems but is
        // hidden. A later Refresh shows it again if it becomes valid.
        if (!gameActionSet.IsValidActionForInputType(playerAction)) {
            button.gameObject.SetActive(false);
            return;
        }
        button.gameObject.SetActive(true);
        // The row's selected look follows the action's listening state, so the row being remapped
        // stays highlighted until the binding arrives.
        button.SetSelectionState(playerAction.IsListeningForBinding);
        // While listening, the value shows "..." at the normal size of 20 in place of the current
        // binding.
        if (playerAction.IsListeningForBinding) {
            button.valueLabel.enabled = true;
            button.keyBackground.enabled = true;
            button.valueLabel.fontSize = 20;
            button.valueLabel.text = "...";
            return;
        }
        // An action with no bindings shows neither value text nor key background.
        if (playerAction.Bindings.Count == 0) {
            button.valueLabel.enabled = false;
            button.keyBackground.enabled = false;
            return;
        }
        button.valueLabel.enabled = true;
        button.keyBackground.enabled = true;
        button.valueLabel.text = InputDisplay.RichLabelForAction(button.playerAction);
        string empty;
        // Only whether sprite text exists is used here; the out value is ignored. Sprite labels
        // get font size 26, and plain text gets 20.
        if (InputDisplay.TryGetSpriteText(button.playerAction, out empty)) {
            button.valueLabel.fontSize = 26f;
            return;
        }
        button.valueLabel.fontSize = 20f;
    }

    public override void NavigateBack() {
        // When the selection is inside the list, back moves it up to the scroll rect itself.
        // Otherwise back leaves to the Options menu.
        if (GameUtility.IsChildOf(MenuPanel.c.selectedMenuElement, this.listScrollRect.transform)) {
            MenuPanel.c.SetSelectedMenuElement(this.listScrollRect.gameObject);
            return;
        }
        this.OnBackButtonPressed();
    }

    public void OnBackButtonPressed() {
        Menu.Instance.basicMenu.ShowMenu(MenuFunction.Options);
    }

    protected override void OnSelectedItem(InteractiveMenuElement selectedItem) {
        base.OnSelectedItem(selectedItem);
        ControlsListItem listButton = selectedItem as ControlsListItem;
        if (listButton != null) {
            // Selecting a row asks user input to listen for a new binding for that action, with
            // OnBindingChanged as the callback. The row is reconfigured at once so it can switch
            // to the "..." state.
            CustomCursor.Instance.userInput.ListenForRemap(listButton.playerAction, new UserInput.OnBindingChanged(this.OnBindingChanged));
            this.ConfigureListButton(listButton);
        }
    }

    protected override void OnSecondarySelectElement(InteractiveMenuElement element) {
        ListButton buttonItem = element as ListButton;
        if (null != buttonItem) {
            // The action is read from the row's loadedObject. A popup is then opened with a single
            // Remove button that carries the same action as its own loadedObject.
            PlayerAction playerActionToRemove = buttonItem.loadedObject as PlayerAction;
            if (null != playerActionToRemove) {
                Menu.Instance.ShowPopupMenu().AddLabelButton(TextDisplay.Text("Remove"), playerActionToRemove, new InteractiveMenuElement.InteractiveMenuDelegate(this.OnRemoveControlPressed));
            }
        }
    }

    private void OnRemoveControlPressed(InteractiveMenuElement sender) {
        LabelButton labelButton = sender as LabelButton;
        if (null != labelButton) {
            PlayerAction playerActionToRemove = labelButton.loadedObject as PlayerAction;
            if (null != playerActionToRemove) {
                // Bindings are cleared on the action itself. The popup is hidden and the active
                // set saved even when the sender or its loadedObject does not match, and Refresh
                // then redraws the rows.
                playerActionToRemove.ClearBindings();
            }
        }
        Menu.Instance.HidePopupMenu();
        this.ActiveActionSet()?.SaveBindings();
        this.Refresh();
    }

    public void OnResetButtonPressed() {
        GameActionSet gameActionSet = this.ActiveActionSet();
        if (gameActionSet != null) {
            // Only the set of the displayed tab is reset and saved. Rows are refreshed in place,
            // since the row list itself does not change.
            gameActionSet.Reset();
            gameActionSet.SaveBindings();
        }
        this.Refresh();
    }

    public void OnBindingChanged() {
        Debug.Log("Binding changed");
        // When a binding arrives, the listen overlay is hidden and the listening action cleared
        // before Refresh, so the row leaves its "..." state.
        Menu.Instance.listenInterruptOverlay.SetActive(false);
        CustomCursor.Instance.userInput.listeningAction = null;
        this.Refresh();
    }

    public override MenuClassification IsModal() {
        return MenuClassification.ModalExclusivePermanent;
    }

    private void OnSelectedTabKeyboard(InteractiveMenuElement sender) {
        // A tab click marks the tab selected and rebuilds fully instead of refreshing, because the
        // two tabs list different actions.
        sender.SetSelectionState(true);
        this.menuTabItem.SetSelectedTab(ActionTabType.ControlsKeyboard);
        this.Rebuild();
    }

    private void OnSelectedTabGamepad(InteractiveMenuElement sender) {
        sender.SetSelectionState(true);
        this.menuTabItem.SetSelectedTab(ActionTabType.ControlsGamepad);
        this.Rebuild();
    }

    public override bool TryNavigateTab(int dir) {
        // The list is rebuilt only when the strip actually moved to another tab. The method
        // returns true either way, including at an end where nothing moved.
        if (this.menuTabItem.TryNavigateTab(dir)) {
            Rebuild();
        }
        return true;
    }
}
