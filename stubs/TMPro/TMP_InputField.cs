// Stand-in for TextMesh Pro's TMPro.TMP_InputField (not the library): holds the text, shows it on its text component and raises its events.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro;

public class TMP_InputField : Selectable, ISubmitHandler
{
    public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
    public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

    /// <summary>Called for each typed character; the returned character is inserted, or none when it is '\0'.</summary>
    public delegate char OnValidateInput(string text, int charIndex, char addedChar);

    [Serializable] public class OnChangeEvent : UnityEvent<string> { }
    [Serializable] public class SubmitEvent : UnityEvent<string> { }
    [Serializable] public class SelectionEvent : UnityEvent<string> { }

    [SerializeField] string m_Text = "";
    [SerializeField] TMP_Text m_TextComponent;
    [SerializeField] Graphic m_Placeholder;
    [SerializeField] ContentType m_ContentType;
    [SerializeField] LineType m_LineType;
    [SerializeField] int m_CharacterLimit;
    [SerializeField] bool m_ReadOnly;
    int caret;

    public OnChangeEvent onValueChanged { get; set; } = new();
    public SubmitEvent onEndEdit { get; set; } = new();
    public SubmitEvent onSubmit { get; set; } = new();
    public SelectionEvent onSelect { get; set; } = new();
    public SelectionEvent onDeselect { get; set; } = new();
    /// <summary>
    /// This stub takes no typed input, so nothing here ever calls this delegate. Text set through
    /// text or SetTextWithoutNotify never passes through it.
    /// </summary>
    public OnValidateInput onValidateInput { get; set; }

    public TMP_Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
    public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; UpdateLabel(); } }
    public ContentType contentType { get => m_ContentType; set => m_ContentType = value; }
    public LineType lineType { get => m_LineType; set => m_LineType = value; }
    public bool multiLine => m_LineType != LineType.SingleLine;
    public bool readOnly { get => m_ReadOnly; set => m_ReadOnly = value; }
    [field: NonSerialized] public bool isFocused { get; private set; }
    public int caretPosition { get => caret; set => caret = Mathf.Clamp(value, 0, m_Text.Length); }

    public int characterLimit
    {
        get => m_CharacterLimit;
        set { m_CharacterLimit = Math.Max(0, value); SetText(m_Text, true); }
    }

    /// <summary>Cut to characterLimit; a change calls onValueChanged.</summary>
    public string text { get => m_Text; set => SetText(value, true); }

    public void SetTextWithoutNotify(string input) => SetText(input, false);

    void SetText(string value, bool notify)
    {
        value = (value ?? "").Replace("\0", string.Empty);
        if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
        if (value == m_Text) return;
        m_Text = value;
        caret = Math.Min(caret, m_Text.Length);
        UpdateLabel();
        if (notify) onValueChanged.Invoke(m_Text);
    }

    /// <summary>The text component shows the text (masked for passwords); the placeholder shows only while it is empty.</summary>
    void UpdateLabel()
    {
        if (m_TextComponent != null)
            m_TextComponent.text = m_ContentType == ContentType.Password ? new string('*', m_Text.Length) : m_Text;
        if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
    }

    /// <summary>
    /// The shift argument is ignored here, and this stub keeps no selection, only a caret. In TMP,
    /// passing true extends the selection to the start or end rather than collapsing it at the
    /// caret.
    /// </summary>
    public void MoveTextEnd(bool shift) => caret = m_Text.Length;
    public void MoveTextStart(bool shift) => caret = 0;

    /// <summary>Selects the field and starts editing with the caret at the end.</summary>
    public void ActivateInputField()
    {
        if (!IsActive() || !IsInteractable()) return;
        if (EventSystem.current.currentSelectedGameObject != gameObject) EventSystem.current.SetSelectedGameObject(gameObject);
        if (isFocused) return;
        isFocused = true;
        // TMP's field selects all of its text on focus by default (onFocusSelectAll). This stub
        // has no selection, so focusing only puts the caret at the end.
        MoveTextEnd(false);
    }

    /// <summary>Stops editing and reports the text through onEndEdit.</summary>
    public void DeactivateInputField()
    {
        if (!isFocused) return;
        isFocused = false;
        onEndEdit.Invoke(m_Text);
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        onSelect.Invoke(m_Text);
        ActivateInputField();
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        DeactivateInputField();
        base.OnDeselect(eventData);
        onDeselect.Invoke(m_Text);
    }

    public virtual void OnSubmit(BaseEventData eventData)
    {
        if (!IsActive() || !IsInteractable()) return;
        if (isFocused)
        {
            onSubmit.Invoke(m_Text);
            DeactivateInputField();
        }
        else ActivateInputField();
    }

    protected override void OnDisable()
    {
        DeactivateInputField();
        base.OnDisable();
    }
}
