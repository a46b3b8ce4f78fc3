/*
 * Shows a building's production multiplier beside the work-unit icon and label.
 * FormatForBuildingWorkUnits sets the building once, and Update then rewrites the value every
 * frame. Until a building is set, Update does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row showing a building's total production rate, refreshed while it is shown.
/// </summary>
public class ProductionModifierRow : MonoBehaviour
{
    public Image iconImage;
    public Text label;
    public Text valueLabel;

    Building displayedBuilding;

    public void FormatForBuildingWorkUnits(Building b)
    {
        displayedBuilding = b;
        Menu.SetOrHideSprite(iconImage, IconManager.SpriteForItem(ItemType.UtilityWorkUnits));
        label.text = TextDisplay.LabelForItem(ItemType.UtilityWorkUnits);
    }

    public void UpdateDisplay()
    {
        if (null == displayedBuilding)
        {
            return;
        }
        valueLabel.text = TextDisplay.FormattedMultiplier(displayedBuilding.productionMultiplier);
    }

    void Update()
    {
        UpdateDisplay();
    }
}
