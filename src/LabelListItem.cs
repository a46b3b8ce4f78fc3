/*
 * Menu element that only exposes a TextMeshPro label.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LabelListItem : InteractiveMenuElement {
    public TextMeshProUGUI label;
}
