using UnityEngine;

public class WaveEffect : MonoBehaviour {
  public Transform targetTransform;
  private float animationProgress;
  public float height;

  void Awake() {
    this.height = 0.05f;
  }

  void Update() {
    // At 0.25 per game second one full cycle takes 4 seconds; the wrap keeps progress in [0, 1).
    animationProgress += TimeManager.deltaGameTime * 0.25f;
    if (animationProgress >= 1f) {
      animationProgress--;
    }

    // Calculate up/down position of wave:
    float y = Mathf.Sin(animationProgress * Mathf.PI * 2f);
    targetTransform.localPosition = new Vector3(0f, y * height, 0f);

    // Calculate the wave's tilt, derived from a slightly offset point in the up/down wave animation:
    float offsetProgress = animationProgress + 0.5f;
    float offsetY = Mathf.Sin(offsetProgress * Mathf.PI * 2f);
    targetTransform.localRotation = Quaternion.Euler(offsetY * 5f, 0f, 0f);
  }
}
