/*
 * Places a highlight box over the cursor's current target. A behavior target is followed every
 * frame and scaled to its own highlight size. A structure gets a unit-size box fixed at its
 * position, with per-frame updates switched off. When there is no target, or none of its kinds is
 * set, the object is hidden and deactivated.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class VolumeHighlight : MonoBehaviour {
  public Transform trackedTransform;

  void Hide() {
    this.trackedTransform = null;
    this.enabled = false;
    this.gameObject.SetActive(false);
  }

  public void Update() {
    if (null != this.trackedTransform) {
      this.transform.position = trackedTransform.position;
    }
  }

  public void ShowTarget(CursorTarget t) {
    if (null == t || !t.isAssigned) {
      Hide();
      return;
    }
    // Checks run in priority order, so a behavior target wins over a structure, which wins over an
    // overlay structure.
    if (null != t.behaviorTarget) {
      this.ShowBehaviorTarget(t.behaviorTarget);
      return;
    }
    if (null != t.structure) {
      this.ShowStructure(t.structure);
      return;
    }
    if (null != t.overlayStructure) {
      this.ShowStructure(t.overlayStructure);
      return;
    }
    Hide();
  }

  public void ShowBehaviorTarget(BehaviorTarget b) {
    if (null == b) {
      Hide();
      return;
    }
    this.trackedTransform = b.transform;
    this.enabled = true;
    this.gameObject.SetActive(true);
    this.transform.position = b.transform.position;
    this.transform.localScale = b.CubeHighlightSize();
  }

  public void ShowStructure(Structure s) {
    if (null == s) {
      Hide();
      return;
    }
    // Disabling the component stops Update, so the box stays where it was placed while the object
    // remains active.
    this.trackedTransform = null;
    this.enabled = false;
    this.gameObject.SetActive(true);
    this.transform.position = s.transform.position;
    this.transform.localScale = new Vector3(1f, 1f, 1f);
  }
}
