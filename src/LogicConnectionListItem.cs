using TMPro;
using UnityEngine.UI;

/// <summary>
/// Used within the LogicConnectionGroupListItem
/// Used to display either target/messages (aka output) or source in the group item.  
/// The type is determined based on the two triggers that are used by the parent. 
/// </summary>
public class LogicConnectionListItem : InteractiveMenuElement {
    public Image iconImage;
    public TextMeshProUGUI label;
    public TextMeshProUGUI valueLabel;
    public LogicLink loadedLink;
    public InteractiveMenuElement embeddedButton;
    public bool isParentLink;

    /// <summary>
    /// Fills only the label and icon; the value label is left unchanged. The icon is hidden when
    /// there is no target.
    /// </summary>
    public void ConfigureAsTarget(LogicLink link) {
        label.text = TextDisplay.LabelForLogicMessage(link.messageType);
        this.loadedLink = link;
        if (link.HasTargetEntity()) {
            iconImage.enabled = true;
            iconImage.sprite = IconManager.SpriteForEntity(link.cachedTarget.entity.AsEntityId());
        } else {
            iconImage.enabled = false;
        }
    }

    public override void OnHoverOut() {
        base.OnHoverOut();
        
        // Leaving any row clears every highlighted link and marks the highlight for redraw.
        TileHighlightManager.Instance.isHighlightStale = true;
        TileHighlightManager.Instance.highlightedLogicLinks.Clear();
    }
}
