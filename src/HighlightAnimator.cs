/*
 * Tints a highlight Image from a 0-to-1 progress value advanced each frame. Progress rises at 200
 * per unit of TimeManager.deltaMenuTime, reaching full within about 0.005, and falls at 8, taking
 * 0.125 to fade; JumpToHighlightState and CompleteAnimations skip the animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class HighlightAnimator : MonoBehaviour
{
	public Color selectedColor = new Color(0.2275f, 0.6627f, 0.8078f, 1f);
	public Color highlightedColor = new Color(0.5216f, 0.8824f, 1f, 1f);
	public Color hideColor = new Color(0.5216f, 0.8824f, 1f, 0f);

	public Image highlight;
	public bool isCursorHighlight;
	public bool hideSelectedState;

	public float highlightProgress;

	public bool isHighlighted, isSelected, isDisabled;

	bool hasReadColor;

	void Update()
	{
		if(isHighlighted)
		{
			if(highlightProgress < 1)
			{
				highlightProgress = Mathf.Clamp01( highlightProgress + TimeManager.deltaMenuTime * 200 );
			}
		}
		else
		{
			if(highlightProgress > 0)
			{
				highlightProgress = Mathf.Clamp01( highlightProgress - TimeManager.deltaMenuTime * 8 );
			}
		}

		UpdateFromProgress();
	}

	public void Reset()
	{
		highlightProgress = 0;

		isDisabled = false;
		isHighlighted = false;
		isSelected = false;

		UpdateFromProgress();
	}

	public void CompleteAnimations()
	{
		if(isHighlighted)
			highlightProgress = 1;
		else
			highlightProgress = 0;

		UpdateFromProgress();
	}

	public void JumpToHighlightState(bool state)
	{
		isHighlighted = state;
		if( state )
			highlightProgress = 1;
		else
			highlightProgress = 0;

		UpdateFromProgress();
	}

	public void UpdateFromProgress()
	{
		if( null == highlight )
			return;

		// Disabled non-cursor highlights use a fixed half-transparent grey and ignore progress.
		if( isDisabled && !isCursorHighlight )
		{
			highlight.color = new Color( 0.35f, 0.35f, 0.35f, 0.5f);
			return;
		}

		if( isCursorHighlight )
		{
			if( isSelected )
				highlight.color = Color.Lerp(hideColor, selectedColor, highlightProgress );
			else
				highlight.color = Color.Lerp(hideColor, highlightedColor, highlightProgress );
		}
		else
		{
			// A selected non-cursor highlight shows solid selectedColor at any progress unless
			// hideSelectedState is set.
			if( isSelected && !hideSelectedState )
				highlight.color = selectedColor;
			else
				highlight.color = Color.Lerp(hideColor, highlightedColor, highlightProgress );
		}
	}
}
