using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// represents an interactable item in the filter selection menu
public class ListSliderResourceConfig : ListSlider {
    public Slider secondarySlider;
    public Text secondaryLabel;

    // Some sliders have multiple subscribers so we need to setup a shim to call multiple methods
    public ListSliderDelegate onSecondarySliderValueChanged;

    /// <summary>
    /// Shares the primary slider's flag, so a secondary change made during a primary assignment is
    /// also suppressed.
    /// </summary>
    public void SetSecondarySliderWithoutNotify(float value) {
        isAssigningSliderValue = true;
        secondarySlider.value = value;
        isAssigningSliderValue = false;
    }
    
    /// <summary>
    /// Same suppression as the primary slider, routed to its own delegate.
    /// </summary>
    public void OnSecondarySliderValueChanged() {
        if (isAssigningSliderValue) {
            return;
        }

        onSecondarySliderValueChanged?.Invoke(this);
    }
}
