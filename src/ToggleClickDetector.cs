/*
 * Runs a clickable on/off toggle whose image is shown only while it is on. Each click flips the
 * state and passes an element to a delegate. ConfigurePassThrough makes it report a parent element
 * instead of itself and enables hover passthrough.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleClickDetector : InteractiveMenuElement {
    public Image toggleImage;

    public InteractiveMenuElement.InteractiveMenuDelegate toggleChangeDelegate;

    private InteractiveMenuElement parentElement;
    
    private bool _isOn;
    public bool isOn {
        get {
            return _isOn;
        }
        // Every assignment refreshes the image, so SetToggleState and TriggerToggle both update
        // the display.
        set {
            _isOn = value;
            UpdateDisplay();
        }
    }

    public void SetToggleState(bool nextState) {
        isOn = nextState;
    }

    public void UpdateDisplay() {

        toggleImage.enabled = isOn;
    }

    /// <summary>
    /// The state is flipped and the delegate is called before the base click handling runs.
    /// </summary>
    public override void OnClick() {
        TriggerToggle();
        base.OnClick();
    }

    public void SetVisible(bool visibility) {
        this.gameObject.SetActive(visibility);
    }

    public void TriggerToggle() {
        isOn = !isOn;
        Notify();
    }

    public void ConfigurePassThrough(
        InteractiveMenuElement notificationPassThrough,
        InteractiveMenuElement.InteractiveMenuDelegate toggleDelegate) {
        parentElement = notificationPassThrough;
        toggleChangeDelegate = toggleDelegate;
        this.isHoverPassthrough = true;
    }

    /// <summary>
    /// This passes the configured parent if there is one, otherwise this toggle. Without a
    /// delegate, nothing is called.
    /// </summary>
    private void Notify() {
        if (null == parentElement) {
            toggleChangeDelegate?.Invoke(this);
        } else {
            toggleChangeDelegate?.Invoke(parentElement);
        }
    }
}
