/// <summary>
/// A sign that shows a text the player writes on it.
/// </summary>
public class LabelStructure : Structure, ILabelStructure
{
    private PropertyItem<string> label;

    public void CreateProperty(OnChanged changeDelegate)
    {
        label = new PropertyItem<string>(changeDelegate);
        label.onChangedDelegate += UpdateDisplay;
    }

    public void InitializeLabel(string value)
    {
        label?.InitializeValue(value);
        UpdateDisplay();
    }

    public bool TryGetLabel(out PropertyItem<string> result)
    {
        result = label;
        return label != null;
    }

    public bool TryGetNonEmptyLabel(out string result)
    {
        result = label?.value;
        return !string.IsNullOrEmpty(result);
    }

    public bool HasNonEmptyLabel()
    {
        return label != null && !string.IsNullOrEmpty(label.value);
    }

    /// <summary>
    /// Writes the label onto the sign's text, when it has one.
    /// </summary>
    public override void UpdateDisplay()
    {
        base.UpdateDisplay();
        if (entityComponent == null)
        {
            return;
        }
        TMPro.TMP_Text text = gameObject.GetComponentInChildren<TMPro.TMP_Text>();
        if (text != null)
        {
            text.text = label?.value ?? string.Empty;
        }
    }
}
