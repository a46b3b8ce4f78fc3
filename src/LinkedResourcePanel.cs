/*
 * Adds cost icons to costGrid that describe what a building is linked to: item amounts from an
 * ItemList, or building counts grouped by type. Neither method clears the grid or sets
 * buildingIcon and label, and BuildingType.None returns at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class LinkedResourcePanel : MenuPanel {
    public Image buildingIcon;
    public Text label;
    public CostGrid costGrid;



    public void ShowLinkedResources(BuildingType t, ItemList linkedResources) {
        if (t == BuildingType.None) {
            return;
        }

        if (linkedResources.Count() > 0 || Building.CanConnectToWater(t)) {
            foreach(var kvp in linkedResources.items) {
                CostIcon icon = costGrid.AddIcon();
                icon.itemIcon.sprite = IconManager.SpriteForItem(kvp.Key);
                icon.textLabel.text = TextDisplay.LocalizedNumber(kvp.Value);
            }
        }

        // A fishery with no fish entry still shows a fish icon with a count of 0.
        if (t == BuildingType.Fishery && linkedResources.Count(ItemType.Fish) == 0) {
            costGrid.AddItemCount(new ItemCount(ItemType.Fish, 0));
        }
    }

    public void ShowBuildingLinks(BuildingType t, DictionarySet<BuildingType, Building> linkedEntities) {
        if (t == BuildingType.None) {
            return;
        }

        // An empty set adds no icons; otherwise each building type gets one icon showing how many
        // linked buildings it has.
        if (!linkedEntities.HasAnyValues()) {
            return;
        }

        foreach (var kvp in linkedEntities.dictionary) {
            CostIcon icon = costGrid.AddIcon();
            icon.itemIcon.sprite = IconManager.SpriteForBuilding(kvp.Key);
            icon.textLabel.text = TextDisplay.LocalizedNumber(kvp.Value.Count);
        }
    }
}
