/*
 * Animates a highlight each frame using menu time. A sine of the timer times five bounces the
 * image up to 5 units vertically, while the highlight rectangle grows and shrinks by up to 1 unit
 * on each side.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonHighlight : MonoBehaviour {
  public Image highlightImage;
  public RectTransform highlightTransform;
  public RectTransform bouncingImage;
  private float animationTimer = 0;
  public void Assign(Transform t) {
  }
  protected void Update() {
    animationTimer += TimeManager.deltaMenuTime;
    var animationFraction = Mathf.Sin(animationTimer * 5);
    bouncingImage.anchoredPosition = new Vector2(0, animationFraction * 5);
    highlightTransform.offsetMin = new Vector2(-animationFraction, -animationFraction);
    highlightTransform.offsetMax = new Vector2(animationFraction, animationFraction);
  }
}
