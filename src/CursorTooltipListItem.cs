using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row of the cursor tooltip: an icon, a primary label, and either a value beside the icon or a
/// secondary label, with a check mark for whether the factor applies.
/// </summary>
public class CursorTooltipListItem : MonoBehaviour
{
    public Image iconImage;
    public Text primaryLabel;
    public Text secondaryLabel;
    public Text iconLabel;
    public Image subCheckmark;
    public Sprite checkmarkOnSprite;
    public Sprite checkmarkOffSprite;

    static readonly Color activeColor = Color.white;
    static readonly Color inactiveColor = new Color(0.6f, 0.6f, 0.6f);

    /// <summary>
    /// Back to a plain row: labels empty, no value, no check mark, full colour.
    /// </summary>
    public void ResetDisplay()
    {
        primaryLabel.text = string.Empty;
        if (null != secondaryLabel)
        {
            secondaryLabel.text = string.Empty;
            secondaryLabel.gameObject.SetActive(false);
        }
        if (null != iconLabel)
        {
            iconLabel.text = string.Empty;
            iconLabel.gameObject.SetActive(false);
        }
        if (null != subCheckmark)
        {
            subCheckmark.gameObject.SetActive(false);
        }
        SetColor(activeColor);
    }

    /// <summary>
    /// A row that shows a value beside its icon instead of a secondary label.
    /// </summary>
    public void FormatWithValueLabel()
    {
        if (null != iconLabel)
        {
            iconLabel.gameObject.SetActive(true);
        }
        if (null != secondaryLabel)
        {
            secondaryLabel.gameObject.SetActive(false);
        }
    }

    public void SetIconLabel(string text)
    {
        if (null != iconLabel)
        {
            iconLabel.gameObject.SetActive(true);
            iconLabel.text = text;
        }
    }

    public void SetSecondaryLabel(string text)
    {
        if (null != secondaryLabel)
        {
            secondaryLabel.gameObject.SetActive(true);
            secondaryLabel.text = text;
        }
    }

    /// <summary>
    /// A factor that does not apply is greyed out and marked unchecked.
    /// </summary>
    public void SetState(bool isActive)
    {
        SetColor(isActive ? activeColor : inactiveColor);
        ShowSubCheckmark(isActive);
    }

    public void ShowSubCheckmark(bool isChecked)
    {
        if (null == subCheckmark)
        {
            return;
        }
        subCheckmark.gameObject.SetActive(true);
        subCheckmark.sprite = isChecked ? checkmarkOnSprite : checkmarkOffSprite;
    }

    void SetColor(Color color)
    {
        primaryLabel.color = color;
        if (null != iconLabel)
        {
            iconLabel.color = color;
        }
        if (null != iconImage)
        {
            iconImage.color = color;
        }
    }
}
