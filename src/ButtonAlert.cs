/*
 * Pulses a UI element's size around 40 by 40, growing and shrinking by up to 2 units over a
 * one-second sine cycle of menu time.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonAlert : MonoBehaviour
{
    public RectTransform rectTransform;
    private float progress = 0f;

    void Update() {
        progress += TimeManager.deltaMenuTime;
        // Wraps progress to the range 0 to 1; 1.25 becomes 0.25, the sine peak, which gives a size
        // of 42.
        progress = progress % 1;
        float progressModified = Mathf.Sin(progress * Mathf.PI * 2);
        rectTransform.sizeDelta = new Vector2(40 + progressModified * 2, 40 + progressModified * 2);
    }
}
