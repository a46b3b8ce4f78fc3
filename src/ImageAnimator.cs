/*
 * Fades an Image between fully transparent and a given colour, driven by a progress value from 0
 * to 1. Progress rises at rate 10 while highlighted and falls at rate 3 otherwise, so the fade-in
 * is faster. The image colour is only written when progress has changed.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageAnimator
{
    Image image;
    Color fullColor;
    Color emptyColor;
    float fadeInSpeed = 10f;
    float fadeOutSpeed = -3f;
    float progress;
    float lastDisplayedProgress;

    public ImageAnimator(Image image, Color fullColor)
    {
        this.image = image;
        this.fullColor = fullColor;
        this.emptyColor = new Color(fullColor.r, fullColor.g, fullColor.b, 0);
        // -1 lies outside the 0..1 range that progress is clamped to, so the first update always
        // writes a colour.
        lastDisplayedProgress = -1;
    }

    public void UpdateProgress(bool isHighlighted)
    {
        if (isHighlighted)
        {
            TimeManager.UpdateWithRealTimeRateClamp01(fadeInSpeed, ref progress);
        } else
        {
            TimeManager.UpdateWithRealTimeRateClamp01(fadeOutSpeed, ref progress);
        }
        UpdateWithProgress(progress);
    }

    public void UpdateWithProgress(float p)
    {
        if (p != lastDisplayedProgress)
        {
            image.color = Color.Lerp(emptyColor, fullColor, p);
            lastDisplayedProgress = p;
        }
    }
}
