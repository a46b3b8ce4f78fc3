/*
 * Shows the locked-requirements tooltip for the loaded object while hovered, and hides the tooltip
 * on hover out.
 */
using UnityEngine.EventSystems;

public class LockedIcon : InteractiveMenuElement {
    public object loadedObject;

    public override void OnHover() {
        base.OnHover();
        Menu.Instance.itemTooltipPanel.ShowLockedRequirements(loadedObject);
    }

    public override void OnHoverOut() {
        base.OnHoverOut();
        Menu.Instance.itemTooltipPanel.Hide();
    }
}
