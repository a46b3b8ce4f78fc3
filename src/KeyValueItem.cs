/*
 * Menu element showing an image with key and value labels. When updateDelegate is set, Update
 * passes the element to it every frame so the owner can refresh the text. LoadItem fills only the
 * key label and the image.
 */
using UnityEngine;
using UnityEngine.UI;

public class KeyValueItem : InteractiveMenuElement {
    public Image itemImage;
    public TMPro.TextMeshProUGUI keyLabel;
    public TMPro.TextMeshProUGUI valueLabel;

    void Update () {
        if (null != updateDelegate) {
            updateDelegate(this);
        }
    }

    public delegate void UpdateDelegate(KeyValueItem item);
    public UpdateDelegate updateDelegate;

    public void LoadItem(ItemType itemType) {
        keyLabel.text = TextDisplay.LabelForItem(itemType);
        itemImage.sprite = IconManager.SpriteForItem(itemType);
    }
}
