/*
 * Displays one ProgressValue as a slider and a "current/max" label. LoadProgress sets the value,
 * icon and label text, and Update then refreshes the bar and numbers every frame. The label,
 * slider and value text are each optional.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A labelled bar for one progress value, kept up to date while it is shown.
/// </summary>
public class ProgressDisplay : MonoBehaviour
{
    public Image iconImage;
    public Text label;
    public Text valueLabel;
    public Slider progressSlider;

    ProgressValue displayedProgress;

    public void LoadProgress(ProgressValue progress, string localizationKey, Sprite icon)
    {
        displayedProgress = progress;
        Menu.SetOrHideSprite(iconImage, icon);
        if (null != label)
        {
            label.text = TextDisplay.Text(localizationKey);
        }
    }

    public void UpdateDisplay()
    {
        if (null == displayedProgress)
        {
            return;
        }
        if (null != progressSlider)
        {
            progressSlider.value = displayedProgress.GetProgress();
        }
        if (null != valueLabel)
        {
            // Both numbers are floored before formatting, so 2.7 of 10.0 becomes 2 and 10.
            valueLabel.text = TextDisplay.LocalizedNumber(Mathf.FloorToInt(displayedProgress.currentValue)) + "/"
                + TextDisplay.LocalizedNumber(Mathf.FloorToInt(displayedProgress.maxValue));
        }
    }

    void Update()
    {
        UpdateDisplay();
    }
}
