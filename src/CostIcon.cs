/*
 * Shows one item with a count as a sprite and a text label, tints that label for affordability and
 * can attach a specialty marker image. LoadCost picks the label format from the item type.
 * SetAffordableState and SetSpecialtyState both write textLabel.color, so whichever runs last
 * decides the color. On hover it shows either a natural-resource text tooltip or the item tooltip,
 * chosen by costSourceOverride.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CostIcon : ItemIcon {
	public Text textLabel;
    public int count;
    /// <summary>
    /// Set by CostGrid. OnHover reads it to pick a tooltip, and the grid's affordability checks
    /// read it to pick what to test against.
    /// </summary>
    public CostSource costSourceOverride;
    public BehaviorTarget sourceBehaviorTarget;
    public Image modifierImage;
    [NonSerialized] public float specialtyPercent;

    public void LoadCost(ItemCount cost) {
        loadedItem = cost.itemType;
        count = cost.count;
        itemIcon.sprite = IconManager.SpriteForItem(cost.itemType);
        // These types show the raw integer. The check comes before the general IsUtility branch,
        // so these utilities show a number while other utilities show no text. For example,
        // UtilityHappiness with count 5 shows "5".
        if (Item.IsPhysicalUtility(cost.itemType) || cost.itemType == ItemType.UtilityPopulationSize || cost.itemType == ItemType.UtilityHappiness 
            || cost.itemType == ItemType.UtilityManaPower || cost.itemType == ItemType.UtilityBuildProgress || cost.itemType == ItemType.FilterSchoolKnowledge 
            || cost.itemType == ItemType.FilterFuel || cost.itemType == ItemType.UtilityNearbyWater || cost.itemType == ItemType.UtilityNearbyFishingTiles
            || cost.itemType == ItemType.UtilityLinkedHouseUpgrades || Item.MatchesFilterCache(cost.itemType, ItemType.FilterPowerType)) {
            textLabel.text = cost.count.ToString();
        }
        else if (cost.itemType == ItemType.UtilityProductionTime) {
            textLabel.text = TextDisplay.FormatTimeShort(cost.count);
        }
        else if (cost.itemType == ItemType.UtilityWorkUnits) {
            textLabel.text = TextDisplay.FormatDecimal(cost.count);
        }
        else if (Item.IsConveyor(cost.itemType) || Item.IsUpgrade(cost.itemType) || Item.IsItemAgent(cost.itemType) || Item.IsUtility(cost.itemType)) {
            textLabel.text = string.Empty;
        }
        else if (Item.IsFilter(cost.itemType) && cost.count <= 1) {
            textLabel.text = string.Empty;
        }
        else {
            TextDisplay.SetLabelText(textLabel, TextDisplay.LocalizedNumber(cost.count, true));
        }
    }
    public void SetSpecialtyState(bool nextState, float specialtyPercentChance, bool isDoubled) {
        if (nextState) {
            this.specialtyPercent = specialtyPercentChance;
            // The doubled flag picks the highlight color. A later affordability update will
            // overwrite this color.
            this.textLabel.color = isDoubled ? ColorManager.SpecialtyTextHighlight : Color.white;
            if (null == this.modifierImage) {
                // The marker image is created lazily under the item sprite and reused. Turning
                // specialty off destroys it, so the next on state creates a new one.
                this.modifierImage = Menu.Instance.GetModifierImage(this.itemIcon.transform);
            }
            this.modifierImage.sprite = IconManager.Instance.specialtyModifier;
        }
        else {
            this.specialtyPercent = 0f;
            this.textLabel.color = Color.white;
            if (null != this.modifierImage) {
                GameObject.Destroy(this.modifierImage.gameObject);
                this.modifierImage = null;
            }
        }
    }
    public void SetAffordableState(bool affordable) {
        // The bool overload maps only to Affordable or NotAffordable, so the yellow Partial color
        // comes only from callers passing the enum.
        this.SetAffordableState(affordable ? AffordabilityState.Affordable : AffordabilityState.NotAffordable);
    }
    public void SetAffordableState(AffordabilityState affordable) {
        if (affordable == AffordabilityState.Affordable) {
            textLabel.color = Color.white;
        }
        else if (affordable == AffordabilityState.Partial) {
            textLabel.color = Color.yellow;
        }
        else {
            textLabel.color = Color.red;
        }
    }
    public override void OnHover() {
        base.OnHover();
        // Natural-resource icons get a plain text tooltip, and every other icon gets the item
        // tooltip panel. OnHoverOut hides only the item panel.
        if (this.costSourceOverride == CostSource.FromNaturalResources) {
            Menu.Instance.ShowTooltip(TextDisplay.LabelForNaturalResource(this.loadedItem));
        }
        else {
            Menu.Instance.itemTooltipPanel.ShowItem(this.loadedItem, this, true);
        }

    }
    public override void OnHoverOut() {
        base.OnHoverOut();
        Menu.Instance.itemTooltipPanel.Hide();
    }

    public override string ToString() {
        // Without a label, only the item type is printed.
        if (null == this.textLabel) {
            return String.Format("[CostIcon] {0}", loadedItem);
        }
        else {
            return String.Format("[CostIcon] {0} {1}", loadedItem, this.textLabel.text);
        }
    }
}
