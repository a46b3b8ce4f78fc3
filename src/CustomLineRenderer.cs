/*
 * Only exposes a public LineRenderer field and adds no behaviour of its own.
 */
using UnityEngine;

public class CustomLineRenderer : MonoBehaviour
{
    public LineRenderer lineRenderer;
}
