using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// A list row with a name, an optional icon button and a text field. Finishing an edit reports
/// the row through onEditedText; a row bound to a string property also writes the text into it.
/// </summary>
public class TextElement : ListButton
{
    public TMP_InputField inputField;
    /// <summary>
    /// The row's icon as its own button; rows without an icon leave it empty.
    /// </summary>
    public InteractiveMenuElement iconElement;

    public InteractiveMenuDelegate onEditedText;
    public InteractiveMenuDelegate activateIconDelegate;

    PropertyItem<string> boundProperty;

    protected override void Awake()
    {
        base.Awake();
        if (null != inputField)
        {
            inputField.onEndEdit.AddListener(OnEndEdit);
        }
    }

    /// <summary>
    /// Shows the property's text now and on UpdateDisplay, and writes edits back into it.
    /// </summary>
    public void BindProperty(PropertyItem<string> property)
    {
        boundProperty = property;
        UpdateDisplay();
    }

    public void UpdateDisplay()
    {
        if (null != boundProperty && null != inputField)
        {
            inputField.SetTextWithoutNotify(null == boundProperty.value ? string.Empty : boundProperty.value);
        }
    }

    void OnEndEdit(string text)
    {
        if (null != boundProperty && text != boundProperty.value)
        {
            boundProperty.ChangeValue(text);
        }
        onEditedText?.Invoke(this);
    }

    public void SetIconFromEntity(EntityId entity)
    {
        iconImage.sprite = IconManager.SpriteForEntity(entity);
        iconImage.enabled = null != iconImage.sprite;
    }

    /// <summary>
    /// The icon stands for the row: choosing it runs the row's icon action.
    /// </summary>
    public void OnIconElementSelected(InteractiveMenuElement sender)
    {
        activateIconDelegate?.Invoke(this);
    }

    /// <summary>
    /// Moves from the icon: Right goes into the text field, Left back to the row, other
    /// directions move along the list as the row would.
    /// </summary>
    public void Navigate(MoveDirection moveDirection)
    {
        CustomCursor c = CustomCursor.Instance;
        if (moveDirection == MoveDirection.Right && null != inputField && inputField.gameObject.activeInHierarchy)
        {
            c.SetSelectedMenuElement(inputField.gameObject);
            return;
        }
        if (moveDirection == MoveDirection.Left)
        {
            c.SetSelectedMenuElement(gameObject);
            return;
        }
        NavigationUtility.NavigateUsingSiblingIndex(transform, moveDirection, false);
    }
}
