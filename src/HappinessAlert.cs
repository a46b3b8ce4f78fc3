using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// World-space marker over a building that shows how much happiness it gives out of its most, as
/// a fill and a number.
/// </summary>
public class HappinessAlert : WorldspaceAlert
{
    public Image fillImage;
    public TMPro.TextMeshProUGUI label;

    public void DisplayFromBuilding(Building b)
    {
        float fill = 0f;
        if (b.maxHappinessProvided > 0)
        {
            fill = Mathf.Clamp01((float)b.currentHappinessProvided / b.maxHappinessProvided);
        }

        if (null != fillImage)
        {
            fillImage.fillAmount = fill;
        }
        if (null != label)
        {
            TextDisplay.SetLocalizedNumber(label, b.currentHappinessProvided);
        }
        UpdateDisplay();
    }
}
