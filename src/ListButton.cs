using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// represents an interactable item in the filter selection menu
public class ListButton : InteractiveMenuElement {
    // ui elements
    public Image iconImage;
    public Text buttonText;
    
    // temporary ui elements
    [NonSerialized]
    protected ButtonAlert buttonAlert;
    [NonSerialized]
    protected GameObject buttonHighlight;
    
    // state
    [NonSerialized]
    protected IconModifier iconModifier;
    
    public object loadedObject;

    /// <summary>
    /// Creates the alert child only if none exists, so repeated enables never stack copies;
    /// disabling destroys it and clears the field so the next enable can make a new one.
    /// </summary>
    public void SetAlertState(bool enable) {
        if (enable) {
            if (null == buttonAlert) {
                GameObject newAlert = UnityEngine.Object.Instantiate(Menu.Instance.buttonAlertPrefab, transform);
                buttonAlert = newAlert.GetComponent<ButtonAlert>();
            }
        } else {
            if (null != buttonAlert) {
                UnityEngine.Object.Destroy(buttonAlert.gameObject);
                buttonAlert = null;
            }
        }
    }

    /// <summary>
    /// Same create-once and destroy-and-clear pattern as the alert, using the highlight prefab from
    /// Menu.
    /// </summary>
    public virtual void SetTutorialHighlightState(bool enable) {
        if (enable) {
            if (null == buttonHighlight) {
                buttonHighlight = UnityEngine.Object.Instantiate(Menu.Instance.buttonHighlightPrefab, transform);
            }
        } else {
            if (null != buttonHighlight) {
                UnityEngine.Object.Destroy(buttonHighlight);
                buttonHighlight = null;
            }
        }
    }

    /// <summary>
    /// Subclasses can override to reload elements that change.
    /// </summary>
    public override bool IsLoadedWithObject(object obj) {
        // An unloaded button never matches, even when asked about null.
        if (loadedObject == null) {
            return false;
        }
        return loadedObject.Equals(obj);
    }

    public virtual void ReloadDisplay() {
        return;
    }

    /// <summary>
    /// Rebalances two IconLabel Texts in the menu, based on the length of their text. 
    /// Used because auto-alignment with in-text values causes them to shift on every value change. 
    /// </summary>
    public void RebalanceLabels(Text rightHandLabel) {
        int leftLength = buttonText.text.Length;
        int rightLength = rightHandLabel.text.Length;
        // Share of the width given to the left label. Example: 6 and 14 characters give 6/20 =
        // 0.3. If both texts are empty this is 0/0, NaN, and Clamp does not turn NaN into a bound.
        float percentage = (float) leftLength / (leftLength + rightLength);
        // Keeps each label at least 20% of the row, so 1 against 30 characters still gives 0.2 and
        // not about 0.03.
        percentage = Mathf.Clamp(percentage, 0.2f, 0.8f);
        
        RectTransform left = buttonText.GetComponent<RectTransform>();
        RectTransform right = rightHandLabel.GetComponent<RectTransform>();
        
        // Both labels share one split point: the left label's right edge and the right label's
        // left edge.
        left.anchorMax = new Vector2(percentage, left.anchorMax.y);
        right.anchorMin = new Vector2(percentage, right.anchorMin.y);
    }

    private void AddIconModifier() {
        iconModifier = iconImage.gameObject.AddComponent<IconModifier>();
        iconModifier.Init(iconImage);
    }

    /// <summary>
    /// Used to load Interactive Menu Elements with iconImages. 
    /// </summary>
    public void LoadFilteredIcon(ItemFilter f) {
        iconImage.sprite = IconManager.CachedSpriteForItem(f.itemType, f.GetDataFlags());
    }

    /// <summary>
    /// Needs iconModifier set first; nothing shown here calls AddIconModifier, so a null modifier
    /// throws.
    /// </summary>
    public void SetFilterPackage(ItemType i, FilterPackageSetting s) {
        iconModifier.SetFilterPackage(s);
        iconImage.sprite = IconManager.CachedSpriteForItem(i, iconModifier.GetModifierFlags());
    }
}
