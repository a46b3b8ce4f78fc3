/*
 * Drives the game's menus from code to check that each preference choice takes effect at once and
 * is still in force after Restart. Choose clicks a welcome or options menu entry, and ChooseOption
 * picks a category and then one of its options in the shared preferences menu. Both run a frame
 * after clicking so the change lands before the asserts. Press plays the part of InControl once a
 * controls row has started listening, so rebinding needs no real device. Most tests repeat their
 * asserts after Restart, which proves the values were stored and read back.
 */
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;
using static GameStart;

// Audio, video, interface (language) and control preferences, chosen from the welcome
// menu, applied at once and kept in PlayerPrefs for the next start.
public class PreferencesTests
{
    /// <summary>
    /// Clicks the entry whose linkedFunction matches and runs one frame so the click has taken
    /// effect before the caller reads menu state. First throws if the open menu has no such entry,
    /// so a hidden entry fails the test here.
    /// </summary>
    static void Choose(MenuFunction function)
    {
        // The cast assumes every item in basicMenu.listItems is a BasicMenuListItem; any other
        // item type throws InvalidCastException inside the lambda.
        Menu.Instance.basicMenu.listItems.First(i => ((BasicMenuListItem)i).linkedFunction == function).OnClick();
        PlayerLoopRunner.RunFrames(1);
    }

    /// <summary>
    /// videoPreferencesMenu serves both the video and the interface menu. Cast throws if a row is
    /// not a PreferenceCategoryItem, and First throws if the open menu does not offer the key.
    /// </summary>
    static PreferenceCategoryItem Category(string key)
    {
        return Menu.Instance.videoPreferencesMenu.categoryItems.Cast<PreferenceCategoryItem>().First(i => i.preferenceKey == key);
    }

    // Picks a preference in the video or interface menu, then one of its options.
    static void ChooseOption(string key, string option)
    {
        // Clicking the category fills the same menu's listItems with that category's options,
        // which the next line searches.
        Category(key).OnClick();
        // Options are matched on loadedObject, the raw option value such as "30" or "fr", not on
        // the shown label, so the language in use does not affect the lookup.
        Menu.Instance.videoPreferencesMenu.listItems.OfType<ListButton>().First(i => (string)i.loadedObject == option).OnClick();
        PlayerLoopRunner.RunFrames(1);
    }

    // What InControl does when the player presses an input while an action listens for a binding:
    // the set's listen options may turn it down, else it replaces the action's binding.
    static void Press(PlayerAction action, BindingSource binding)
    {
        // The owner is cast so the set's own ListenOptions decides; an action owned by another
        // kind of set throws here.
        GameActionSet set = (GameActionSet)action.Owner;
        // Precondition: a controls row click must have started listening, or the press would
        // rebind an action the menu never offered.
        Assert.True(action.IsListeningForBinding);
        // When OnBindingFound returns false, nothing more happens here, and the action's bindings
        // and listening state are left as the callback set them; the Escape-on-Cancel test relies
        // on this.
        if (set.ListenOptions.OnBindingFound(action, binding))
        {
            // Listening stops before the old bindings are cleared and the new one added, and
            // OnBindingAdded runs last so it sees the finished binding; the tests read its effects
            // (overlay hidden, row label refreshed).
            action.StopListeningForBinding();
            action.ClearBindings();
            action.AddBinding(binding);
            set.ListenOptions.OnBindingAdded(action, binding);
        }
    }

    /// <summary>
    /// Keyboard-and-mouse action set; GamepadSet below is the controller set, and each is shown on
    /// its own tab of the controls menu.
    /// </summary>
    static GameActionSet KeyboardSet => CustomCursor.Instance.userInput.gameActionSet;

    [Fact]
    public void OptionsChosenFromTheWelcomeMenuAreAppliedAndKeptForTheNextStart()
    {
        GameStart.Run(10);
        Choose(MenuFunction.Options);

        Choose(MenuFunction.Audio);
        BasicSlider music = Menu.Instance.audioControlsPanel.musicVolume;
        Assert.Equal(100f, music.slider.value);
        // The slider runs 0–100 while the audio source runs 0–1, so 40 must give a volume of 0.4
        // (to 3 decimals) at once, before the panel is left.
        music.slider.value = 40f;
        Assert.Equal(0.4f, MusicPlayer.Instance.audioSource.volume, 3);
        Menu.Instance.audioControlsPanel.OnBackButtonPressed();

        Choose(MenuFunction.Video);
        ChooseOption(Preferences.FramerateKey, "30");
        Assert.Equal(30, Application.targetFrameRate);
        // The category row shows TextDisplay's label for the option, not the raw "30".
        Assert.Equal(TextDisplay.LabelForPreferenceOption(Preferences.FramerateKey, "30"), Category(Preferences.FramerateKey).preferenceValueLabel.text);
        Menu.Instance.videoPreferencesMenu.OnBackButtonPressed();

        Choose(MenuFunction.Interface);
        ChooseOption(Preferences.LanguageKey, "fr");
        Assert.Equal(UserLanguage.French, LocalizationManager.Instance.currentLanguage);
        // The language's own name, shown in parentheses in the option list, is left out here.
        Assert.Contains("Français", Category(Preferences.LanguageKey).preferenceValueLabel.text);
        Assert.DoesNotContain("(", Category(Preferences.LanguageKey).preferenceValueLabel.text);
        // Leaving and reopening the interface menu rebuilds its rows, so the button text is
        // checked in the new language: it must equal the localized key label and no longer read
        // the English "Language".
        Menu.Instance.videoPreferencesMenu.OnBackButtonPressed();
        Choose(MenuFunction.Interface);
        Assert.Equal(TextDisplay.LabelForPreferenceKey(Preferences.LanguageKey), Category(Preferences.LanguageKey).buttonText.text);
        Assert.NotEqual("Language", Category(Preferences.LanguageKey).buttonText.text);
        Menu.Instance.videoPreferencesMenu.OnBackButtonPressed();

        Choose(MenuFunction.Controls);
        // Clicking this row starts QuickSave listening and shows listenInterruptOverlay until a
        // binding is taken.
        ControlsListItem row = Menu.Instance.controlsMenu.listItems.OfType<ControlsListItem>().First(r => r.playerAction == KeyboardSet.QuickSave);
        row.OnClick();
        Assert.True(Menu.Instance.listenInterruptOverlay.activeSelf);
        Press(KeyboardSet.QuickSave, new KeyBindingSource(Key.F6));
        Assert.False(Menu.Instance.listenInterruptOverlay.activeSelf);
        // The row's value label is refreshed to the new binding without reopening the menu.
        Assert.Equal(InputDisplay.RichLabelForAction(KeyboardSet.QuickSave), row.valueLabel.text);

        // Everything asserted below must have survived Restart: volume, frame rate, language, the
        // F6 binding and the slider position.
        Restart();

        Assert.Equal(0.4f, Preferences.musicVolume, 3);
        Assert.Equal(30, Application.targetFrameRate);
        Assert.Equal(UserLanguage.French, LocalizationManager.Instance.currentLanguage);
        // The welcome menu speaks French.
        Assert.Equal("Nouvelle partie", Menu.Instance.basicMenu.listItems.Cast<BasicMenuListItem>().First(i => i.linkedFunction == MenuFunction.NewGame).label.text);
        // Single also proves the default binding was replaced, not joined by F6.
        Assert.Equal(new KeyBindingSource(Key.F6), KeyboardSet.QuickSave.Bindings.Single());
        Choose(MenuFunction.Options);
        Choose(MenuFunction.Audio);
        // The stored 0.4 is shown back on the 0–100 slider as 40.
        Assert.Equal(40f, Menu.Instance.audioControlsPanel.musicVolume.slider.value);
        // French shows numbers in its own way.
        Assert.Equal(TextDisplay.Percent(0.4f), Menu.Instance.audioControlsPanel.musicVolume.valueLabel.text);
        // Ruling out "40%" keeps the test from passing if French number formatting fell back to
        // English.
        Assert.NotEqual("40%", Menu.Instance.audioControlsPanel.musicVolume.valueLabel.text);
    }

    static ControlsListItem Row(PlayerAction action)
    {
        return Menu.Instance.controlsMenu.listItems.OfType<ControlsListItem>().First(r => r.playerAction == action);
    }

    static GameActionSet GamepadSet => CustomCursor.Instance.userInput.controllerActionSet;

    [Fact]
    public void EscapeIsNeverBoundToCancelAndTheLeftButtonOnlyToPrimary()
    {
        GameStart.Run(10);
        Choose(MenuFunction.Options);
        Choose(MenuFunction.Controls);
        // Copied before any rebinding, so later comparisons are against the start-up bindings.
        BindingSource[] cancelDefaults = KeyboardSet.Cancel.Bindings.ToArray();

        Row(KeyboardSet.Cancel).OnClick();
        // The listen options turn Escape down: listening ends, the overlay and listeningAction
        // clear, and Cancel keeps its defaults.
        Press(KeyboardSet.Cancel, new KeyBindingSource(Key.Escape));
        Assert.False(KeyboardSet.Cancel.IsListeningForBinding);
        Assert.False(Menu.Instance.listenInterruptOverlay.activeSelf);
        Assert.Null(CustomCursor.Instance.userInput.listeningAction);
        Assert.Equal(cancelDefaults, KeyboardSet.Cancel.Bindings);

        Row(KeyboardSet.Delete).OnClick();
        // The left button is refused for Delete but accepted for PrimaryAction, where it becomes
        // the only binding.
        Press(KeyboardSet.Delete, new MouseBindingSource(Mouse.LeftButton));
        Assert.DoesNotContain(new MouseBindingSource(Mouse.LeftButton), KeyboardSet.Delete.Bindings);
        Row(KeyboardSet.PrimaryAction).OnClick();
        Press(KeyboardSet.PrimaryAction, new MouseBindingSource(Mouse.LeftButton));
        Assert.Equal(new MouseBindingSource(Mouse.LeftButton), KeyboardSet.PrimaryAction.Bindings.Single());

        // A set saved with Escape on Cancel gets Cancel's defaults back at the next start.
        KeyboardSet.Cancel.AddBinding(new KeyBindingSource(Key.Escape));
        // AddBinding skips ListenOptions, which is the only way here to get Escape onto Cancel and
        // into the saved bindings.
        KeyboardSet.SaveBindings();
        Restart();
        Assert.Equal(cancelDefaults, KeyboardSet.Cancel.Bindings);
    }

    [Fact]
    public void ResetRestoresOnlyTheShownTabsBindings()
    {
        GameStart.Run(10);
        Choose(MenuFunction.Options);
        Choose(MenuFunction.Controls);
        ControlsMenu controls = Menu.Instance.controlsMenu;
        BindingSource[] quickSaveDefaults = KeyboardSet.QuickSave.Bindings.ToArray();
        Row(KeyboardSet.QuickSave).OnClick();
        Press(KeyboardSet.QuickSave, new KeyBindingSource(Key.F6));

        // TryNavigateTab moves by a relative offset: +1 to the gamepad tab, -1 back.
        // ActiveActionSet confirms which set the reset will act on.
        Assert.True(controls.TryNavigateTab(1));
        Assert.Same(GamepadSet, controls.ActiveActionSet());
        Row(GamepadSet.QuickSave).OnClick();
        Press(GamepadSet.QuickSave, new DeviceBindingSource(InputControlType.Action4));
        Assert.True(controls.TryNavigateTab(-1));
        Assert.Same(KeyboardSet, controls.ActiveActionSet());
        // Reset runs with the keyboard tab shown. Keyboard QuickSave returns to its defaults and
        // its row relabels, while after Restart the gamepad's Action4 is still bound, so only one
        // set was reset and both results were stored.
        controls.OnResetButtonPressed();

        Assert.Equal(quickSaveDefaults, KeyboardSet.QuickSave.Bindings);
        Assert.Equal(InputDisplay.RichLabelForAction(KeyboardSet.QuickSave), Row(KeyboardSet.QuickSave).valueLabel.text);
        Restart();
        Assert.Equal(quickSaveDefaults, KeyboardSet.QuickSave.Bindings);
        Assert.Equal(new DeviceBindingSource(InputControlType.Action4), GamepadSet.QuickSave.Bindings.Single());
    }

    [Fact]
    public void AMutedMasterVolumeSilencesTheMusicAndKeepsItOffAtTheNextStart()
    {
        GameStart.Run(10);
        Assert.Equal(MusicPlayerState.Playing, MusicPlayer.Instance.state);
        Choose(MenuFunction.Options);
        Choose(MenuFunction.Audio);
        AudioControlsPanel audio = Menu.Instance.audioControlsPanel;
        // The keyboard or gamepad moves the selected slider a twentieth of its range a step.
        MenuPanel.c.SetSelectedMenuElement(audio.masterVolume.slider.gameObject);
        // One step left takes master from 1 to 0.95, and the music source follows at once.
        audio.Navigate(UnityEngine.EventSystems.MoveDirection.Left);
        Assert.Equal(0.95f, MusicPlayer.Instance.audioSource.volume, 3);
        audio.masterVolume.slider.value = 0f;
        Assert.Equal(0f, MusicPlayer.Instance.audioSource.volume);

        Restart();
        // After Restart the music is not playing even though musicVolume is still 1, so the stored
        // master of 0 alone keeps it off.
        Assert.NotEqual(MusicPlayerState.Playing, MusicPlayer.Instance.state);
        Assert.Equal(0f, Preferences.masterVolume);
        Assert.Equal(1f, Preferences.musicVolume);
    }

    [Fact]
    public void InterfaceAndVideoChoicesReachThePartsTheyRule()
    {
        GameStart.Run(10);
        Choose(MenuFunction.Options);
        Choose(MenuFunction.Video);
        ChooseOption(Preferences.FramerateKey, Preferences.FramerateUnlimited);
        // The unlimited option maps to Unity's -1 (no target frame rate) together with vSync every
        // frame.
        Assert.Equal(-1, Application.targetFrameRate);
        Assert.Equal(1, QualitySettings.vSyncCount);
        Menu.Instance.videoPreferencesMenu.OnBackButtonPressed();

        Choose(MenuFunction.Interface);
        Assert.True(CustomCursor.Instance.userInput.allowScreenEdgeScrolling);
        ChooseOption("PrefInterfaceKeyScreenEdgeScrolling", Preferences.Off);
        Assert.False(CustomCursor.Instance.userInput.allowScreenEdgeScrolling);
        // The camera inversion switches are offered on the controls menu instead.
        Assert.DoesNotContain(Menu.Instance.videoPreferencesMenu.categoryItems.Cast<PreferenceCategoryItem>(), i => i.preferenceKey == "PrefInterfaceKeyInvertCameraX");
        ChooseOption(Preferences.AutosaveKey, Preferences.Off);
        // Autosave Off is stored as an interval of 0 seconds.
        Assert.Equal(0f, TimeManager.autosaveIntervalSeconds);
        ChooseOption(Preferences.ScalingKey, "150");
        // Scaling option "150" means 150 percent, applied as canvas scaleFactor 1.5.
        Assert.Equal(1.5f, Menu.Instance.canvas.scaleFactor);
        Menu.Instance.videoPreferencesMenu.OnBackButtonPressed();

        Choose(MenuFunction.Controls);
        // The checkbox row keeps its preference key in loadedObject; it starts unchecked and one
        // click turns it on.
        CheckboxListItem invertX = Menu.Instance.controlsMenu.listItems.OfType<CheckboxListItem>().First(i => (string)i.loadedObject == "PrefInterfaceKeyInvertCameraX");
        Assert.False(invertX.toggle.isOn);
        invertX.OnClick();

        Restart();
        Assert.Equal(0f, TimeManager.autosaveIntervalSeconds);
        Assert.Equal(1.5f, Menu.Instance.canvas.scaleFactor);
        Assert.True(Preferences.GetBoolValue("PrefInterfaceKeyInvertCameraX"));
        Assert.False(CustomCursor.Instance.userInput.allowScreenEdgeScrolling);
    }

    [Fact]
    public void AStoredLanguageTheGameDoesNotHaveReadsAsEnglish()
    {
        GameStart.Run(10);
        // French is set through Preferences first, then the raw PlayerPrefs entry is overwritten
        // with the unknown code "xx", so at Restart only the stored string decides the language.
        Preferences.SetValueForKey(Preferences.LanguageKey, "fr");
        PlayerPrefs.SetString(Preferences.LanguageKey, "xx");

        Restart();
        // The unknown code falls back to DefaultEnglish, and the interface menu shows that
        // choice's own localized label.
        Assert.Equal(UserLanguage.DefaultEnglish, LocalizationManager.Instance.currentLanguage);
        Assert.True(LocalizationManager.IsEnglish());
        Choose(MenuFunction.Options);
        Choose(MenuFunction.Interface);
        Assert.Equal(TextDisplay.Text("UserLanguageDefaultEnglish"), Category(Preferences.LanguageKey).preferenceValueLabel.text);
    }
}
