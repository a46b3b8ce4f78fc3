/*
 * Holds the label and icon for one cell of a summary row.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class LogicConnectionSummaryButton : InteractiveMenuElement {
    public TextMeshProUGUI label;
    public Image icon;
}
