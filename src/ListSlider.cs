using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// represents an interactable item in the filter selection menu
public class ListSlider : InteractiveMenuElement {
    public delegate void ListSliderDelegate(ListSlider slider);

    public Image image;
    public Slider slider;
    public Text mainLabel;
    public Text valueLabel;
    public object loadedObject;
    protected bool isAssigningSliderValue;

    // Some sliders have multiple subscribers so we need to setup a shim to call multiple methods
    public ListSliderDelegate onSliderValueChanged;

    /// <summary>
    /// Wired to the slider's change event; ignored while the value is set from code so listeners
    /// only hear about user changes.
    /// </summary>
    public void OnSliderValueChanged() {
        if (isAssigningSliderValue) {
            return;
        }

        onSliderValueChanged?.Invoke(this);
    }
    
    /// <summary>
    /// Subclasses can override to reload elements that change.
    /// </summary>
    public override bool IsLoadedWithObject(object obj) {
        if (loadedObject == null) {
            return false;
        }
        return loadedObject.Equals(obj);
    }

    /// <summary>
    /// Assumes the Slider raises its change event synchronously during the assignment. If an
    /// exception escapes, the flag stays set and later user changes are dropped.
    /// </summary>
    public void SetSliderWithoutNotify(float value) {
        isAssigningSliderValue = true;
        slider.value = value;
        isAssigningSliderValue = false;
    }
}
