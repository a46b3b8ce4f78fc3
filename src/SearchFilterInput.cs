/*
 * Wraps a TMP input field as a search filter. Matches tests text against the field with a
 * localized index search, and text changes, Return and Escape are reported to onSearchAction
 * listeners. Clear empties the field without reporting a change.
 */
using UnityEngine;
using TMPro;

public class SearchFilterInput : MonoBehaviour {
    public delegate void OnSearchAction(SearchFieldAction action);
    public OnSearchAction onSearchAction;
    public TMP_InputField searchInputField;
    public UnityEngine.UI.Image searchButtonImage;
    bool isClearing;

    public bool IsSearching(){
        return !string.IsNullOrEmpty(searchInputField.text);
    }
    
    public void Clear(){
        // isClearing is true only during the assignment, so OnSearchTextChanged, if called then,
        // skips reporting Changed.
        isClearing = true;
        searchInputField.text = string.Empty;
        isClearing = false;
    }

    public void SetFocus(bool jumpToEnd = false) {
        Menu.SetFocusOnInputField(searchInputField, jumpToEnd);
    }

    public void JumpToEnd() {
        searchInputField.MoveTextEnd(true);
    }

    public bool Matches(string testedText, out int matchIndex) {
        matchIndex = 0;
        // Empty tested text or an empty search both count as a match at index 0, so an empty
        // filter lets everything through.
        if (string.IsNullOrEmpty(testedText)){
            return true;
        }
        if (string.IsNullOrEmpty(searchInputField.text)){
            return true;
        }
        matchIndex = LocalizationManager.LocalizedIndexOf(testedText, searchInputField.text);
        return matchIndex >= 0;
    }

    public void OnSearchConfirmed() {
        UserInput.DidExitTextInput = true;
        // Only a Return or Escape pressed in this frame decides the action; confirming any other
        // way reports nothing.
        if(Input.GetKeyDown(KeyCode.Return)){
            onSearchAction?.Invoke(SearchFieldAction.Submitted);
        }
        if(Input.GetKeyDown(KeyCode.Escape)){
            onSearchAction?.Invoke(SearchFieldAction.Escaped);
        }
    }

    public void OnSearchTextChanged() {
        if(onSearchAction != null && !isClearing){
            onSearchAction(SearchFieldAction.Changed);
        }
    }
}
