/*
 * Loads an item type into a list button by showing its derived name and icon, hiding the image
 * when no sprite exists, and storing the entity id as the loaded object.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ListItem : ListButton {
    public CostGrid costGrid;
    
    public void LoadItem(ItemType t) {
        EntityId newId = EntityId.FromItem(t);

        if (null != buttonText) {
            buttonText.text = GameManager.Instance.ruleSet.DerivedNameForEntity(newId);
        }

        iconImage.sprite = IconManager.SpriteForItem(t);
        iconImage.enabled = null != iconImage.sprite;
        loadedObject = newId;
    }
}
