/*
 * A campaign level button. UpdateDisplay styles it from the CampaignDef in loadedObject into one
 * of three states: unlocked (with a completion mark once completed), locked, or not yet available.
 * The last two use faded colors and a stopped background animator. Hover and selection changes
 * recompute the scale animation, which plays only for available, unlocked campaigns. A selected
 * locked or unavailable campaign shows a tooltip explaining why, and Down with no button below
 * moves focus to the panel footer.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CampaignSelectButton : ListButton {
  public Image lockedImage;
  public Image completeImage;
  public Image completeFrame;
  public Image backgroundFrame;
  public AnimatedScale scaleAnimator;
  /// <summary>
  /// Three grey tints: the darkest fades the icon of an unavailable campaign, the middle one tints
  /// locked icons and frames, and the lightest greys locked text.
  /// </summary>
  readonly Color veryFadedColor = new Color(0.25f, 0.25f, 0.25f, 1f);
  readonly Color lockedImageColor = new Color(0.5f, 0.5f, 0.5f, 1f);
  readonly Color lockedTextColor = new Color(0.75f, 0.75f, 0.75f, 1f);

  public void UpdateDisplay() {
    CampaignDef d = loadedObject as CampaignDef;
    // If loadedObject is not a CampaignDef, the display is left unchanged.
    if (d != null) {
      iconImage.sprite = d.iconSprite;
      buttonText.text = TextDisplay.FormattedString("FormattedCampaignLevel", TextDisplay.LocalizedNumber(d.campaignNum, true));
      if (d.isAvailable) {
        if (d.IsUnlocked()) {
          lockedImage.enabled = false;
          // A CompleteFlag above zero counts as completed, and the completion frame below follows
          // this image's enabled state.
          completeImage.enabled = d.CompleteFlag() > 0;
          iconImage.color = Color.white;
          buttonText.color = new Color32(253, 255, 227, 255);
          backgroundAnimator.enabled = true;
          backgroundFrame.color = Color.white;
        } else {
          // Set locked state.
          lockedImage.sprite = IconManager.Instance.locked;
          lockedImage.enabled = true;
          completeImage.enabled = false;
          iconImage.color = lockedImageColor;
          buttonText.color = lockedTextColor;
          DisableSelectionAnimator();
          backgroundFrame.color = lockedImageColor;
        }
        completeFrame.gameObject.SetActive(completeImage.enabled);
      } else {
        completeFrame.gameObject.SetActive(false);
        // Set unavailable state.
        lockedImage.sprite = IconManager.Instance.actionBuild;
        lockedImage.enabled = true;
        completeImage.enabled = false;
        iconImage.color = veryFadedColor;
        buttonText.color = lockedTextColor;
        DisableSelectionAnimator();
        backgroundFrame.color = lockedImageColor;
      }
    }
  }
  /// <summary>
  /// Besides disabling the animator, resets its progress to 0 and applies it at once, so the
  /// background shows its unhighlighted look.
  /// </summary>
  void DisableSelectionAnimator() {
    backgroundAnimator.enabled = false;
    backgroundAnimator.highlightProgress = 0f;
    backgroundAnimator.UpdateFromProgress();
  }
  public override void OnHover() {
    base.OnHover();
    CalcAnimationState();
    CalcTooltipState();
  }
  void CalcTooltipState() {
    CampaignDef d = loadedObject as CampaignDef;
    if (d != null) {
      // Tooltips appear only while selected. An unavailable campaign's message takes precedence
      // over the locked message, and an unlocked campaign shows none.
      if (isSelected) {
        if (!d.isAvailable) {
          Menu.Instance.ShowTooltip(TextDisplay.Text("MessageCampaignNotYetAvailable"));
        } else if (!d.IsUnlocked()) {
          Menu.Instance.ShowTooltip(TextDisplay.FormattedString("MessageCampaignLocked", TextDisplay.LocalizedNumber(d.requiredCampaignNum, true)));
        }
      }
    }
  }
  public override void OnHoverOut() {
    base.OnHoverOut();
    CalcAnimationState();
    Menu.Instance.HideTooltip();
  }
  public override void SetSelectionState(bool nextState) {
    base.SetSelectionState(nextState);
    CalcAnimationState();
    CalcTooltipState();
  }
  void CalcAnimationState() {
    CampaignDef d = loadedObject as CampaignDef;
    if (d != null) {
      scaleAnimator.SetTargetState((isHighlighted || isSelected) && d.isAvailable && d.IsUnlocked());
    }
  }
  public void Navigate(MoveDirection moveDirection) {
    // Screen-position navigation is tried first. Only when it finds no target and the move is Down
    // does focus go to the default footer.
    if (!NavigationUtility.NavigateUsingScreenPosition(transform, moveDirection)) {
      if (moveDirection == MoveDirection.Down) {
        Menu.Instance.campaignSelectPanel.SelectDefaultFooter();
      }
    }
  }
}
