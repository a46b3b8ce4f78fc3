/*
 * Pulses the highlight image's alpha along a sine wave, one cycle per two seconds of menu time,
 * with values ranging from −3 to 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimatedBorder : MonoBehaviour
{
	public UnityEngine.UI.Image highlightImage;

	private float animationProgress;

	private void Update()
	{
		animationProgress += TimeManager.deltaMenuTime * 0.5f;
		float num = Mathf.Sin(animationProgress * Mathf.PI * 2f) * 2f - 1f;
		Color color = highlightImage.color;
		Color color2 = new Color(color.r, color.g, color.b, num);
		highlightImage.color = color2;
	}
}
