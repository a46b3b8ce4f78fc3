/*
 * Holds labels, a slider, an icon and a recipe anchor for base-level progress, but UpdateProgress
 * only deactivates the panel's game object.
 */
using UnityEngine;
using UnityEngine.UI;

public class BaseLevelPanel : MonoBehaviour
{
	public UnityEngine.UI.Text baseLevelLabel;

	public UnityEngine.UI.Text itemLabel;

	public UnityEngine.UI.Text itemCount;

	public UnityEngine.UI.Slider progressSlider;

	public UnityEngine.UI.Image icon;

	public GameObject recipeAnchor;

	private GameManager gm => GameManager.Instance;

	public void UpdateProgress()
	{
		base.gameObject.SetActive(value: false);
	}
}
