using System.Globalization;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// A modal number field; the caller parses the confirmed text, so bad input is its to handle.
/// </summary>
public class NumberInputPanel : MenuPanel
{
    public delegate void OnTextConfirmed(string text);

    public Text headerLabel;
    public TMP_InputField inputField;
    public InteractiveMenuElement confirmButton;

    OnTextConfirmed onConfirmed;

    protected override void Awake()
    {
        blocksWorldCursor = true;
        base.Awake();
        confirmButton.onSelectedDelegate += OnConfirmPressed;
        inputField.onSubmit.AddListener(OnSubmit);
    }

    public void ShowProperty(float value, OnTextConfirmed confirmed, string headerLocalizationKey)
    {
        inputField.contentType = TMP_InputField.ContentType.DecimalNumber;
        Open(value.ToString(CultureInfo.CurrentCulture), confirmed, headerLocalizationKey);
    }

    public void ShowProperty(int value, OnTextConfirmed confirmed, string headerLocalizationKey)
    {
        inputField.contentType = TMP_InputField.ContentType.IntegerNumber;
        Open(value.ToString(CultureInfo.CurrentCulture), confirmed, headerLocalizationKey);
    }

    void Open(string text, OnTextConfirmed confirmed, string headerLocalizationKey)
    {
        onConfirmed = confirmed;
        Show();
        headerLabel.text = TextDisplay.Text(headerLocalizationKey);
        inputField.text = text;
        Menu.SetFocusOnInputField(inputField, true);
    }

    void OnSubmit(string text)
    {
        Confirm();
    }

    void OnConfirmPressed(InteractiveMenuElement sender)
    {
        Confirm();
    }

    void Confirm()
    {
        OnTextConfirmed confirmed = onConfirmed;
        onConfirmed = null;
        Hide();
        confirmed?.Invoke(inputField.text);
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
