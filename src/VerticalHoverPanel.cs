/*
 * A menu panel that reports itself as a modal overlay and, once hidden, has the build action panel
 * recalculate its tutorial highlights.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class VerticalHoverPanel : MenuPanel
{
    public bool panelHoverState = false;
    public VerticalLayoutGroup layoutGroup;

    public override void Hide()
    {
        base.Hide();
        Menu.Instance.buildActionPanel.CalcTutorialHighlightState();
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }

}
