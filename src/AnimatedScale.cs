/*
 * Scales an image between minScale and maxScale. Hovering or SetTargetState sets a target and
 * starts animating. Update then moves progress toward 1 or 0 at rateIn or rateOut until
 * GameUtility reports it finished. Enabling resets the image to the unhovered state at minScale.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimatedScale : MonoBehaviour
{
	public float minScale = 1f;

	public float maxScale = 1.2f;

	public float rateIn = 8f;

	public float rateOut = 6f;

	public UnityEngine.UI.Image imageToAnimate;

	private float progress;

	public AnimationCurve animationCurve;

	public bool targetState;

	private bool isAnimating;

	protected void Awake()
	{
		if (null == imageToAnimate)
		{
			imageToAnimate = GetComponent<UnityEngine.UI.Image>();
		}
	}

	protected void Update()
	{
		if (isAnimating)
		{
			if (GameUtility.ModifyNormalizedProgress(ref progress, targetState ? rateIn : (0f - rateOut)))
			{
				isAnimating = false;
			}
			UpdateDisplay();
		}
	}

	private void UpdateDisplay()
	{
		float num;
		if (targetState)
		{
			// Growing follows animationCurve through an unbounded lerp, so curve values outside
			// 0–1 can overshoot the range; shrinking is a plain linear lerp with a clamped
			// progress.
			num = GameUtility.UnboundedLerp(minScale, maxScale, animationCurve.Evaluate(progress));
		}
		else
		{
			num = Mathf.Lerp(minScale, maxScale, progress);
		}
		imageToAnimate.transform.localScale = new Vector3(num, num, num);
	}

	public void OnHover()
	{
		isAnimating = true;
		targetState = true;
	}

	public void SetTargetState(bool nextTargetState)
	{
		if (nextTargetState != targetState)
		{
			targetState = nextTargetState;
			isAnimating = true;
		}
	}

	public void OnHoverOut()
	{
		isAnimating = true;
		targetState = false;
	}

	protected void OnEnable()
	{
		isAnimating = false;
		progress = 0f;
		targetState = false;
		UpdateDisplay();
	}
}
