using UnityEngine.UI;

/// <summary>
/// A preference in the preferences menu's category row: its name, and the chosen option beside it.
/// </summary>
public class PreferenceCategoryItem : ListButton
{
    public Text preferenceValueLabel;

    [System.NonSerialized]
    public string preferenceKey;
}
