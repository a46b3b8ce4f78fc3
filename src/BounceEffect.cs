/*
 * Plays a one-shot bounce on a UI element. Bounce enables the component and sets the timer to 1;
 * Update offsets the element from its starting anchored position and disables itself when the
 * timer reaches zero.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BounceEffect : MonoBehaviour
{
	public RectTransform rectTransform;
	public Vector2 origin;
	public float animationTimer;
	
	
	
	void Start()
	{
		rectTransform = GetComponent<RectTransform>();
		origin = rectTransform.anchoredPosition;
	}
	
	
	
	void Update()
	{
		if (animationTimer > 0)
		{
			// One full sine cycle, with the negative half flipped and halved. The element rises up
			// to 20 units, then makes a second hop of up to 10, over about half a second of menu
			// time.
			float curveValue = Mathf.Sin((1.0f - animationTimer)* Mathf.PI * 2.0f);

			if (curveValue < 0)
			{
				curveValue *= -0.5f;
			}

			animationTimer -= TimeManager.deltaMenuTime * 2;
			rectTransform.anchoredPosition = new Vector2(origin.x, origin.y + (curveValue * 20f));
			
			if (animationTimer <= 0)
			{
				animationTimer = 0;
				enabled = false;
			}
		}
	}



	public void Bounce()
	{
		enabled = true;
		animationTimer = 1;
	}
}
