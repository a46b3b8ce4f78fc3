/*
 * While the pointer is over this object, shows the localized text for tooltipKey as a menu
 * tooltip, and hides it when the pointer leaves.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    public string tooltipKey;

    public void OnPointerEnter(PointerEventData eventData) {
        Menu.Instance.ShowTooltip(TextDisplay.Text(tooltipKey));
    }

    public void OnPointerExit(PointerEventData eventData) {
        Menu.Instance.HideTooltip();
    }

}
