/*
 * Shows one group of milestone requirements beside a confirm button whose enabled state and
 * effects follow whether every requirement is met. A panel fills milestoneItems and the grid, then
 * calls UpdateCompletionStateDisplay, and MoveController steers directional navigation between the
 * grid items and the confirm button.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MilestoneGroup : InteractiveMenuElement
{
    public Image milestoneTargetImage;
    public LayoutGroup milestoneGrid;
    public InteractiveMenuElement confirmUpgradeButton;
    public TextMeshProUGUI upgradeLabel;
    public ImageRotator explosion1, explosion2;
    public ImageRotator upgradeArrow;

    public Sprite confirmationImageConditionsUnmet;
    public Sprite confirmationImageConditionsMet;

    [System.NonSerialized]
    public List<VictoryConditionListButton> milestoneItems;

    protected override void Awake()
    {
        milestoneItems = new List<VictoryConditionListButton>();
        // Directional moves made while the confirm button is selected go to MoveController, the
        // same routing the grid items receive.
        confirmUpgradeButton.onMoveDelegate = MoveController;
        base.Awake();
    }

    public void UpdateCompletionStateDisplay(bool areAllComplete)
    {
        // In creative mode the button stays enabled even when conditions are unmet.
        confirmUpgradeButton.SetDisabledState(!areAllComplete && !GameManager.Instance.creativeMode);
        explosion1.gameObject.SetActive(areAllComplete);
        explosion2.gameObject.SetActive(areAllComplete);
        if (null != upgradeArrow)
        {
            upgradeArrow.enabled = areAllComplete;
            // Unmet conditions stop the arrow's rotation and grey it to half brightness at full
            // alpha.
            upgradeArrow.image.color = areAllComplete ? Color.white : new Color(.5f, .5f, .5f, 1f);
        }
    }

    public override void OnClick()
    {
        base.OnClick();
        CustomCursor.Instance.SetSelectedMenuElement(confirmUpgradeButton.gameObject);
    }

    public void MoveController(MoveDirection moveDirection)
    {
        var currentSelection = CustomCursor.Instance.selectedMenuElement;
        if (null == currentSelection) { return; }

        if (currentSelection == confirmUpgradeButton.gameObject)
        {
            // Moving left from the confirm button enters the grid at its first child. With an
            // empty grid nothing happens.
            if (moveDirection == MoveDirection.Left && milestoneGrid.transform.childCount > 0)
            {
                CustomCursor.Instance.SetSelectedMenuElement(milestoneGrid.transform.GetChild(0).gameObject);
            }
        }
        else if (currentSelection.transform.IsChildOf(milestoneGrid.transform))
        {
            if (moveDirection == MoveDirection.Right)
            {
                CustomCursor.Instance.SetSelectedMenuElement(confirmUpgradeButton.gameObject);
            }
            else if (moveDirection != MoveDirection.Left)
            {
                NavigationUtility.NavigateUsingSiblingIndex(currentSelection.transform, moveDirection);
            }
        }
    }
}
