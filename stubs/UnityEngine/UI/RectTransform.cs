// Stand-in for Unity's UnityEngine.RectTransform (not the engine): anchors, pivot and size, with the rect worked out from them.
namespace UnityEngine;

/// <summary>
/// The transform's localPosition is the pivot's place in the parent; anchoredPosition is that place
/// measured from the anchors' reference point in the parent's rect, as in Unity.
/// </summary>
public class RectTransform : Transform
{
    public enum Axis { Horizontal, Vertical }

    [SerializeField] Vector2 m_AnchorMin = new(0.5f, 0.5f);
    [SerializeField] Vector2 m_AnchorMax = new(0.5f, 0.5f);
    [SerializeField] Vector2 m_Pivot = new(0.5f, 0.5f);
    [SerializeField] Vector2 m_SizeDelta = new(100f, 100f);

    public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }

    public Vector2 anchorMin { get => m_AnchorMin; set { var p = anchoredPosition; m_AnchorMin = value; anchoredPosition = p; } }
    public Vector2 anchorMax { get => m_AnchorMax; set { var p = anchoredPosition; m_AnchorMax = value; anchoredPosition = p; } }
    public Vector2 pivot { get => m_Pivot; set { var p = anchoredPosition; m_Pivot = value; anchoredPosition = p; } }

    public Vector2 anchoredPosition
    {
        get => (Vector2)localPosition - AnchorReference();
        set { var r = AnchorReference(); localPosition = new Vector3(r.x + value.x, r.y + value.y, localPosition.z); }
    }

    public Vector2 offsetMin
    {
        get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
        set
        {
            var d = value - offsetMin;
            sizeDelta -= d;
            anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
        }
    }

    public Vector2 offsetMax
    {
        get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
        set
        {
            var d = value - offsetMax;
            sizeDelta += d;
            anchoredPosition += Vector2.Scale(d, pivot);
        }
    }

    /// <summary>In this transform's own space, with the pivot at the origin.</summary>
    public Rect rect
    {
        get
        {
            var size = Vector2.Scale(ParentRect().size, anchorMax - anchorMin) + sizeDelta;
            return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
        }
    }

    public void SetSizeWithCurrentAnchors(Axis axis, float size)
    {
        var parentSize = ParentRect().size;
        var d = sizeDelta;
        if (axis == Axis.Horizontal) d.x = size - parentSize.x * (anchorMax.x - anchorMin.x);
        else d.y = size - parentSize.y * (anchorMax.y - anchorMin.y);
        sizeDelta = d;
    }

    /// <summary>Bottom left, top left, top right, bottom right, as in Unity.</summary>
    public void GetLocalCorners(Vector3[] corners)
    {
        var r = rect;
        corners[0] = new Vector3(r.xMin, r.yMin, 0f);
        corners[1] = new Vector3(r.xMin, r.yMax, 0f);
        corners[2] = new Vector3(r.xMax, r.yMax, 0f);
        corners[3] = new Vector3(r.xMax, r.yMin, 0f);
    }

    public void GetWorldCorners(Vector3[] corners)
    {
        GetLocalCorners(corners);
        for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
    }

    /// <summary>The rect is worked out from the anchors on every read, so nothing is cached to refresh.</summary>
    public void ForceUpdateRectTransforms() { }

    Rect ParentRect() => parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

    /// <summary>The point between the anchors, placed by the pivot, in the parent's space.</summary>
    Vector2 AnchorReference()
    {
        var pr = ParentRect();
        var min = pr.position + Vector2.Scale(pr.size, anchorMin);
        var max = pr.position + Vector2.Scale(pr.size, anchorMax);
        return min + Vector2.Scale(max - min, pivot);
    }
}

/// <summary>Screen points against UI rects. With no camera (an overlay canvas) screen and world coordinates are the same.</summary>
public static class RectTransformUtility
{
    /// <summary>Where the screen point meets the rect's plane, in the rect's local space; false if it never does.</summary>
    public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
    {
        localPoint = Vector2.zero;
        if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var world)) return false;
        localPoint = rect.InverseTransformPoint(world);
        return true;
    }

    public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
    {
        var ray = cam == null ? new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward) : cam.ScreenPointToRay(screenPoint);
        var normal = rect.rotation * Vector3.back;
        float along = Vector3.Dot(ray.direction, normal);
        worldPoint = Vector2.zero;
        if (Mathf.Abs(along) < 1e-6f) return false;
        float distance = Vector3.Dot(rect.position - ray.origin, normal) / along;
        if (distance < 0f) return false;
        worldPoint = ray.GetPoint(distance);
        return true;
    }

    public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam = null) =>
        ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local) && rect.rect.Contains(local);
}
