/*
 * Fades a CanvasGroup's alpha toward black (1) or clear (0) over a set number of seconds of menu
 * time, then disables itself. FadeToBlack and FadeToClear start from the group's current alpha,
 * set speed to 1/t and enable the component so Update advances progress. A t of zero or less
 * completes immediately. Complete snaps to the end alpha and leaves the image enabled only for a
 * black target. The completion delegate runs once and is then cleared.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageFade : MonoBehaviour
{
    public delegate void OnCompletedFade();
	public Image image;
	public Image displayImage;
	public bool targetVisibleState = false;
	public CanvasGroup canvasGroup;
	public OnCompletedFade completedFadeDelegate;
	public float speed = 0f;
	public float progress;
	float currentAlpha;
	float startAlpha;
	float endAlpha;

    void Update()
    {
		// With speed 1/t, for example t = 0.5, speed is 2 and progress reaches 1 after half a
		// second of menu time.
		progress += TimeManager.deltaMenuTime * speed;
		currentAlpha = Mathf.Lerp( startAlpha, endAlpha, progress );
		UpdateCanvasGroup();

        if( progress >= 1f ) 
        {
		    Complete();
            completedFadeDelegate?.Invoke();
            completedFadeDelegate = null;
        }
    }

    public void UpdateCanvasGroup()
    {
		canvasGroup.alpha = currentAlpha;
    }

	public void Complete()
	{
		progress = 1.0f;
		currentAlpha = endAlpha;
		UpdateCanvasGroup();
		image.enabled = targetVisibleState;
		this.enabled = false;
	}

	public void SetVisibleColor( float a )
	{
		currentAlpha = a;
		startAlpha = a;
		UpdateCanvasGroup();
		image.enabled = true;
	}

	public void JumpToBlack()
	{
		displayImage.enabled = true;
		SetVisibleColor(1f);
	}

	public void FadeToBlack( float t )
	{
		displayImage.enabled = false;
		startAlpha = canvasGroup.alpha;
		endAlpha = 1f;
		targetVisibleState = true;
		if( t <= 0f )
		{
			Complete();
			return;
		}

		this.enabled = true;
		image.enabled = true;
		progress = 0.0f;
		speed = 1f/t;
	}

	public void FadeToClear( float t )
	{
		startAlpha = canvasGroup.alpha;
		endAlpha = 0f;
		targetVisibleState = false;
		if( t <= 0f )
		{
			Complete();
			return;
		}

		this.enabled = true;
		image.enabled = true;
		progress = 0.0f;
		speed = 1f/t;
	}
}
