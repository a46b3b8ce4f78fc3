using UnityEngine;

/// <summary>
/// The grid drawn under a placement cursor. Its collider catches cursor rays when a tool needs a
/// surface to drag on; CustomCursor moves it through attachedTransform.
/// </summary>
public class SelectionGrid : MonoBehaviour
{
    public Transform attachedTransform;
    public BoxCollider boxCollider;
}
