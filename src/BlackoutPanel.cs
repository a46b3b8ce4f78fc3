using UnityEngine;

/// <summary>
/// A black screen over everything, used while loading: it jumps to black and fades back to clear.
/// </summary>
public class BlackoutPanel : MenuPanel
{
    public CanvasGroup canvasGroup;

    float fadeDuration;
    bool isFading;

    public void JumpToBlack()
    {
        isFading = false;
        canvasGroup.alpha = 1f;
        Show();
    }

    /// <summary>
    /// Fades out over the duration; zero clears at once.
    /// </summary>
    public void FadeToClear(float duration)
    {
        if (duration <= 0f)
        {
            isFading = false;
            canvasGroup.alpha = 0f;
            Hide();
            return;
        }
        fadeDuration = duration;
        isFading = true;
    }

    void Update()
    {
        if (!isFading)
        {
            return;
        }
        canvasGroup.alpha = Mathf.Max(0f, canvasGroup.alpha - TimeManager.deltaMenuTime / fadeDuration);
        if (canvasGroup.alpha <= 0f)
        {
            isFading = false;
            Hide();
        }
    }
}
