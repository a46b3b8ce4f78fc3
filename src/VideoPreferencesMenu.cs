/*
 * A two-level menu for video or interface preferences. Categories are preference keys, each
 * showing its current value. Selecting a category lists that key's options. Selecting an option
 * stores it and refreshes the value labels. ShowFunction rebuilds the category list only when the
 * function changes or isStale is set; otherwise it resets the existing items. Backing out of the
 * category level returns to the Options menu.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class VideoPreferencesMenu : MenuCategoryListPanel
{
    public MenuFunction displayedFunction;
    /// <summary>
    /// Key whose options are currently listed, or null when none is. It blocks re-selecting the
    /// same category and tells OnSelectedItem which key to write.
    /// </summary>
    string currentCategory;
    public Text headerLabel;
    /// <summary>
    /// Forces ShowFunction to rebuild the categories even for the same function, and is cleared
    /// there.
    /// </summary>
    public bool isStale = false;

    protected override void Awake()
    {
        blocksWorldCursor = true;
        base.Awake();
    }

    public void ShowFunction(MenuFunction function)
    {
        if (function != displayedFunction || isStale)
        {
            currentCategory = null;
            displayedFunction = function;
            headerLabel.text = TextDisplay.LabelForMenuFunction(function);

            ClearCategoryItems();
            LoadCategories();
        }
        else
        {
            // Same function and nothing stale: the categories are kept, while the option list,
            // category states and value labels are reset.
            currentCategory = null;
            ClearListItems();
            ResetCategoryItems();
            ResetCategoryValues();
        }
        isStale = false;
        Show();
    }

    public override void Hide()
    {
        currentCategory = null;
        ClearListItems();
        ResetCategoryItems();
        ResetCategoryValues();
        base.Hide();
    }

    void LoadCategories()
    {
        if (displayedFunction == MenuFunction.Video)
        {
            var keys = Preferences.VideoPreferenceKeys();

            foreach (var key in keys)
            {
                var item = (PreferenceCategoryItem)GetCategoryItem();
                item.preferenceKey = key;

                item.loadedObject = key;
                item.buttonText.text = TextDisplay.LabelForPreferenceKey(key);

            }
        }
        else if(displayedFunction == MenuFunction.Interface)
        {
            var keys = Preferences.InterfacePreferenceKeys();
            foreach (var key in keys)
            {

                // camera invert and context commands are hidden
                if( key == "PrefInterfaceKeyInvertCameraX" || key == "PrefInterfaceKeyInvertCameraY" || 
                    key == "PrefInterfaceKeyInvertGamepadCameraX" || key == "PrefInterfaceKeyInvertGamepadCameraY" || 
                    key == "PrefInterfaceKeyContextCommands")
                    continue;

                var item = (PreferenceCategoryItem)GetCategoryItem();
                item.preferenceKey = key;

                item.loadedObject = key;
                item.buttonText.text = TextDisplay.LabelForPreferenceKey(key);
            }
        }

        // Value labels are filled after every category exists, since ResetCategoryValues walks the
        // whole category list.
        ResetCategoryValues();
    }

    void ResetCategoryValues()
    {
        foreach (var ele in categoryItems)
        {
            
            PreferenceCategoryItem li = (PreferenceCategoryItem)ele;
            string key = li.preferenceKey;
            string value = Preferences.ValueForKey(key);
            string label = TextDisplay.LabelForPreferenceOption(key, value);

            // For the language key, the text from the character just before the first "(" onward
            // is removed. For example, "Label (Other)" becomes "Label". If "(" is at index 0 or
            // absent, the full label is kept.
            if (key == "PrefInterfaceKeyLanguage")
            {
                // hack off the bit at the end where we add the original language name to the label
                int idx = label.IndexOf("(");
                if( idx > 0 )
                {
                    li.preferenceValueLabel.text = label.Substring(0, idx - 1);
                }
                else
                {
                    li.preferenceValueLabel.text = label;
                }
            }
            else
            {
                li.preferenceValueLabel.text = label;
            }

            li.RebalanceLabels(li.preferenceValueLabel);
        }
    }

    public override void OnSelectedCategory(InteractiveMenuElement selectedItem)
    {
        PreferenceCategoryItem catItem = (PreferenceCategoryItem)selectedItem;

        // Re-selecting the open category returns early, so its option list is not rebuilt.
        if(catItem.preferenceKey == currentCategory)
            return;

        ClearListItems();

        currentCategory = catItem.preferenceKey;
        LoadOptionsForPreference(catItem.preferenceKey);

        // Marks the option whose string equals the stored preference value as selected.
        foreach(var ele in listItems)
        {
            ListButton btn = ele as ListButton;
            if (btn != null)
            {
                string idNum = btn.loadedObject as string;
                if (idNum != null)
                {
                    btn.SetSelectionState(idNum == Preferences.ValueForKey(currentCategory));
                }
            }
        }

        base.OnSelectedCategory(selectedItem);
    }

    void LoadOptionsForPreference(string key)
    {
        var options = Preferences.PreferenceOptionsForKey(key);

        foreach (var option in options)
        {
            var li = GetListButton();
            li.buttonText.text = TextDisplay.LabelForPreferenceOption(key, option);
            li.loadedObject = option;
        }
    }

    protected override void OnSelectedItem(InteractiveMenuElement selectedItem)
    {
        base.OnSelectedItem(selectedItem);
        
        ListButton li = selectedItem as ListButton;
        if (li != null)
        {
            // loadedObject holds the option string set by LoadOptionsForPreference. After saving,
            // the category labels are refreshed so the new value shows.
            Preferences.SetValueForKey(currentCategory, (string)li.loadedObject);
            ResetCategoryValues();
        }
    }

    protected override void NavigateBackFromList()
    {
        base.NavigateBackFromList();
        // Cleared after the base handling, so selecting the same category again reloads its
        // options instead of being ignored.
        currentCategory = null;
    }

    protected override void NavigateBackFromCategory()
    {
        OnBackButtonPressed();
    }

    public void OnBackButtonPressed()
    {
        Menu.Instance.basicMenu.ShowMenu(MenuFunction.Options);
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalExclusivePermanent;
    }
}
