/*
 * Holds four summary buttons for source, trigger, message and target, plus left and right images;
 * the panel hides the buttons it does not use.
 */
using TMPro;
using UnityEngine.UI;

public class LogicConnectionSummaryListItem : InteractiveMenuElement {
    public LogicConnectionSummaryButton sourceButton;
    public LogicConnectionSummaryButton triggerButton;
    public LogicConnectionSummaryButton messageButton;
    public LogicConnectionSummaryButton targetButton;

    public Image leftImage;
    public Image rightImage;
}
