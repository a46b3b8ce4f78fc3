using System.Linq;
using InControl;
using UnityEngine;
using Xunit;

// Job 10: audio, video, interface (language) and control preferences, chosen from the welcome
// menu, applied at once and kept in PlayerPrefs for the next start.
public class PreferencesTests
{
    static void Choose(MenuFunction function)
    {
        Menu.Instance.basicMenu.listItems.First(i => ((BasicMenuListItem)i).linkedFunction == function).OnClick();
        PlayerLoopRunner.RunFrames(1);
    }

    static PreferenceCategoryItem Category(string key)
    {
        return Menu.Instance.videoPreferencesMenu.categoryItems.Cast<PreferenceCategoryItem>().First(i => i.preferenceKey == key);
    }

    // Picks a preference in the video or interface menu, then one of its options.
    static void ChooseOption(string key, string option)
    {
        Category(key).OnClick();
        Menu.Instance.videoPreferencesMenu.listItems.OfType<ListButton>().First(i => (string)i.loadedObject == option).OnClick();
        PlayerLoopRunner.RunFrames(1);
    }

    // Moves a volume slider as the player drags it; the slider's change event calls OnSliderChanged.
    static void Drag(BasicSlider slider, float value)
    {
        slider.slider.value = value;
        slider.OnSliderChanged();
    }

    // What InControl does when the player presses an input while an action listens for a binding:
    // the set's listen options may turn it down, else it replaces the action's binding.
    static void Press(PlayerAction action, BindingSource binding)
    {
        GameActionSet set = (GameActionSet)action.Owner;
        Assert.True(action.IsListeningForBinding);
        if (set.ListenOptions.OnBindingFound(action, binding))
        {
            action.StopListeningForBinding();
            action.ClearBindings();
            action.AddBinding(binding);
            set.ListenOptions.OnBindingAdded(action, binding);
        }
    }

    // Quits and starts the game again on the same player data folder.
    static void Restart()
    {
        PlayerLoopRunner.Reset();
        Program.LoadScene();
        PlayerLoopRunner.RunFrames(10);
    }

    static GameActionSet KeyboardSet => CustomCursor.Instance.userInput.gameActionSet;

    [Fact]
    public void OptionsChosenFromTheWelcomeMenuAreAppliedAndKeptForTheNextStart()
    {
        GameStart.Run(10);
        Choose(MenuFunction.Options);

        Choose(MenuFunction.Audio);
        BasicSlider music = Menu.Instance.audioControlsPanel.musicVolume;
        Assert.Equal(100f, music.slider.value);
        Drag(music, 40f);
        Assert.Equal(0.4f, MusicPlayer.Instance.audioSource.volume, 3);
        Menu.Instance.audioControlsPanel.OnBackButtonPressed();

        Choose(MenuFunction.Video);
        ChooseOption(Preferences.FramerateKey, "30");
        Assert.Equal(30, Application.targetFrameRate);
        Assert.Equal(TextDisplay.LabelForPreferenceOption(Preferences.FramerateKey, "30"), Category(Preferences.FramerateKey).preferenceValueLabel.text);
        Menu.Instance.videoPreferencesMenu.OnBackButtonPressed();

        Choose(MenuFunction.Interface);
        ChooseOption(Preferences.LanguageKey, "fr");
        Assert.Equal(UserLanguage.French, LocalizationManager.Instance.currentLanguage);
        // The language's own name, shown in parentheses in the option list, is left out here.
        Assert.Contains("French", Category(Preferences.LanguageKey).preferenceValueLabel.text);
        Assert.DoesNotContain("(", Category(Preferences.LanguageKey).preferenceValueLabel.text);
        Menu.Instance.videoPreferencesMenu.OnBackButtonPressed();

        Choose(MenuFunction.Controls);
        ControlsListItem row = Menu.Instance.controlsMenu.listItems.OfType<ControlsListItem>().First(r => r.playerAction == KeyboardSet.QuickSave);
        row.OnClick();
        Assert.True(Menu.Instance.listenInterruptOverlay.activeSelf);
        Press(KeyboardSet.QuickSave, new KeyBindingSource(Key.F6));
        Assert.False(Menu.Instance.listenInterruptOverlay.activeSelf);
        Assert.Equal(InputDisplay.RichLabelForAction(KeyboardSet.QuickSave), row.valueLabel.text);

        Restart();

        Assert.Equal(0.4f, Preferences.musicVolume, 3);
        Assert.Equal(30, Application.targetFrameRate);
        Assert.Equal(UserLanguage.French, LocalizationManager.Instance.currentLanguage);
        Assert.Equal(new KeyBindingSource(Key.F6), KeyboardSet.QuickSave.Bindings.Single());
        Choose(MenuFunction.Options);
        Choose(MenuFunction.Audio);
        Assert.Equal(40f, Menu.Instance.audioControlsPanel.musicVolume.slider.value);
        // French shows numbers in its own way.
        Assert.Equal(TextDisplay.Percent(0.4f), Menu.Instance.audioControlsPanel.musicVolume.valueLabel.text);
        Assert.NotEqual("40%", Menu.Instance.audioControlsPanel.musicVolume.valueLabel.text);
    }
}
