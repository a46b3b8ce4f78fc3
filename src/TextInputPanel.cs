/*
 * Opens a modal text field prefilled with a value and passes the edited text to a one-shot
 * callback when the player submits the field or presses the confirm button.
 */
using TMPro;
using UnityEngine.UI;

/// <summary>
/// A modal text field for editing one string; confirming hands the text to the caller.
/// </summary>
public class TextInputPanel : MenuPanel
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

    public void ShowProperty(string value, OnTextConfirmed confirmed, string headerLocalizationKey)
    {
        onConfirmed = confirmed;
        Show();
        headerLabel.text = TextDisplay.Text(headerLocalizationKey);
        inputField.text = null == value ? string.Empty : value;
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
        // The callback is taken and cleared before hiding and invoking, so it runs at most once
        // per ShowProperty even if submit and the button both fire, and a callback that reopens
        // the panel keeps its new callback.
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
