// Stand-in for Unity's UnityEngine.UI layout (not the engine): layout groups place their children's rects, plus LayoutElement, LayoutRebuilder, CanvasScaler and ScrollRect.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI;

/// <summary>Sizes a layout group gives this child; negative means unset.</summary>
public class LayoutElement : UIBehaviour
{
    [SerializeField] bool m_IgnoreLayout;
    /// <summary>
    /// Unity's LayoutElement also has flexible sizes and a layout priority, and its setters mark
    /// the layout dirty; here a change is only picked up at the groups' next layout.
    /// </summary>
    [SerializeField] float m_MinWidth = -1f, m_MinHeight = -1f, m_PreferredWidth = -1f, m_PreferredHeight = -1f;

    public bool ignoreLayout { get => m_IgnoreLayout; set => m_IgnoreLayout = value; }
    public float minWidth { get => m_MinWidth; set => m_MinWidth = value; }
    public float minHeight { get => m_MinHeight; set => m_MinHeight = value; }
    public float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
    public float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
}

/// <summary>
/// Places the active children's rects from the top left, keeping the block where childAlignment
/// says. Unity lays out before each frame is drawn; here each group does it in LateUpdate and
/// whenever layout is forced.
/// </summary>
public abstract class LayoutGroup : UIBehaviour
{
    static readonly List<LayoutGroup> enabledGroups = new();

    /// <summary>
    /// Unity's layout groups also have padding; this stub has none, so children start at the rect's
    /// very edge.
    /// </summary>
    [SerializeField] TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

    public TextAnchor childAlignment { get => m_ChildAlignment; set => m_ChildAlignment = value; }
    protected RectTransform rectTransform => RectOf(this);

    protected override void OnEnable() { if (!enabledGroups.Contains(this)) enabledGroups.Add(this); }
    protected override void OnDisable() => enabledGroups.Remove(this);

    void LateUpdate() => SetLayout();

    /// <summary>Outer groups first, so inner groups see their final size.</summary>
    internal static void LayoutAll()
    {
        enabledGroups.RemoveAll(g => g == null);
        var groups = enabledGroups.ToArray();
        Array.Sort(groups, (a, b) => Depth(a.transform).CompareTo(Depth(b.transform)));
        foreach (var g in groups) g.SetLayout();
    }

    static int Depth(Transform t) { int d = 0; for (; t.parent != null; t = t.parent) d++; return d; }

    public abstract void SetLayout();

    protected List<RectTransform> RectChildren()
    {
        var list = new List<RectTransform>();
        var self = rectTransform;
        for (int i = 0; i < self.childCount; i++)
        {
            var child = self.GetChild(i);
            if (!child.gameObject.activeSelf) continue;
            var element = child.GetComponent<LayoutElement>();
            if (element != null && element.isActiveAndEnabled && element.ignoreLayout) continue;
            list.Add(RectOf(child));
        }
        return list;
    }

    /// <summary>Share of the free space left of (axis 0) or above (axis 1) the children.</summary>
    protected float AlignmentOnAxis(int axis) => axis == 0 ? (int)m_ChildAlignment % 3 * 0.5f : (int)m_ChildAlignment / 3 * 0.5f;

    /// <summary>The child's preferred size, or failing that its minimum, or failing that its current size.</summary>
    protected static float PreferredSize(RectTransform child, int axis)
    {
        var e = child.GetComponent<LayoutElement>();
        float preferred = e == null ? -1f : axis == 0 ? e.preferredWidth : e.preferredHeight;
        float min = e == null ? -1f : axis == 0 ? e.minWidth : e.minHeight;
        if (preferred >= 0f) return Mathf.Max(preferred, min);
        if (min >= 0f) return min;
        // Unity reads these sizes from every layout element on the child, text and images
        // included, and uses 0 when none gives one; this stub reads only LayoutElement and falls
        // back to the child's current size.
        var size = child.rect.size;
        return axis == 0 ? size.x : size.y;
    }

    /// <summary>Puts the child at pos from the parent's left (axis 0) or top (axis 1) edge, as Unity does.</summary>
    protected static void SetChildAlongAxis(RectTransform child, int axis, float pos, float size)
    {
        child.anchorMin = new Vector2(0f, 1f);
        child.anchorMax = new Vector2(0f, 1f);
        var sd = child.sizeDelta;
        var ap = child.anchoredPosition;
        if (axis == 0)
        {
            sd.x = size;
            ap.x = pos + size * child.pivot.x;
        }
        else
        {
            sd.y = size;
            ap.y = -pos - size * (1f - child.pivot.y);
        }
        child.sizeDelta = sd;
        child.anchoredPosition = ap;
    }
}

public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
{
    [SerializeField] float m_Spacing;
    /// <summary>
    /// Unity's group also has childForceExpandWidth and childForceExpandHeight and shares spare
    /// room by flexible size, so children can stretch to fill it; here each child keeps its
    /// preferred or current size on both axes.
    /// </summary>
    [SerializeField] bool m_ChildControlWidth = true, m_ChildControlHeight = true;

    public float spacing { get => m_Spacing; set => m_Spacing = value; }
    public bool childControlWidth { get => m_ChildControlWidth; set => m_ChildControlWidth = value; }
    public bool childControlHeight { get => m_ChildControlHeight; set => m_ChildControlHeight = value; }

    /// <summary>Children in a row along the main axis (0 horizontal, 1 vertical).</summary>
    protected void SetLayoutAlong(int axis)
    {
        var children = RectChildren();
        var own = rectTransform.rect.size;
        int cross = 1 - axis;
        var mainSizes = new float[children.Count];
        float total = 0f;
        for (int i = 0; i < children.Count; i++)
        {
            mainSizes[i] = ControlsSize(axis) ? PreferredSize(children[i], axis) : Size(children[i], axis);
            total += mainSizes[i] + (i > 0 ? m_Spacing : 0f);
        }
        float pos = (Along(own, axis) - total) * AlignmentOnAxis(axis);
        for (int i = 0; i < children.Count; i++)
        {
            var child = children[i];
            float crossSize = ControlsSize(cross) ? PreferredSize(child, cross) : Size(child, cross);
            SetChildAlongAxis(child, axis, pos, mainSizes[i]);
            SetChildAlongAxis(child, cross, (Along(own, cross) - crossSize) * AlignmentOnAxis(cross), crossSize);
            pos += mainSizes[i] + m_Spacing;
        }
    }

    bool ControlsSize(int axis) => axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
    static float Size(RectTransform rt, int axis) => Along(rt.rect.size, axis);
    static float Along(Vector2 v, int axis) => axis == 0 ? v.x : v.y;
}

public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
{
    public override void SetLayout() => SetLayoutAlong(0);
}

public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
{
    public override void SetLayout() => SetLayoutAlong(1);
}

/// <summary>Children in equal cells, row by row from the top left.</summary>
public class GridLayoutGroup : LayoutGroup
{
    public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

    [SerializeField] Vector2 m_CellSize = new(100f, 100f);
    [SerializeField] Vector2 m_Spacing;
    [SerializeField] Constraint m_Constraint;
    [SerializeField] int m_ConstraintCount = 2;

    public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
    public Vector2 spacing { get => m_Spacing; set => m_Spacing = value; }
    public Constraint constraint { get => m_Constraint; set => m_Constraint = value; }
    public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = Math.Max(1, value); }

    public override void SetLayout()
    {
        var children = RectChildren();
        if (children.Count == 0) return;
        var own = rectTransform.rect.size;
        int columns = m_Constraint switch
        {
            Constraint.FixedColumnCount => m_ConstraintCount,
            Constraint.FixedRowCount => (children.Count + m_ConstraintCount - 1) / m_ConstraintCount,
            _ => Math.Max(1, Mathf.FloorToInt((own.x + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)))
        };
        columns = Math.Min(columns, children.Count);
        int rows = (children.Count + columns - 1) / columns;
        float width = columns * m_CellSize.x + (columns - 1) * m_Spacing.x;
        float height = rows * m_CellSize.y + (rows - 1) * m_Spacing.y;
        float left = (own.x - width) * AlignmentOnAxis(0);
        float top = (own.y - height) * AlignmentOnAxis(1);
        for (int i = 0; i < children.Count; i++)
        {
            SetChildAlongAxis(children[i], 0, left + i % columns * (m_CellSize.x + m_Spacing.x), m_CellSize.x);
            SetChildAlongAxis(children[i], 1, top + i / columns * (m_CellSize.y + m_Spacing.y), m_CellSize.y);
        }
    }
}

public static class LayoutRebuilder
{
    /// <summary>Lays out every group at and below the rect, outer ones first.</summary>
    public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
    {
        foreach (var group in layoutRoot.GetComponentsInChildren<LayoutGroup>()) group.SetLayout();
    }

    /// <summary>Unity defers this to the frame's layout pass; here it is done at once.</summary>
    public static void MarkLayoutForRebuild(RectTransform rect)
    {
        if (rect != null) ForceRebuildLayoutImmediate(rect);
    }
}

/// <summary>Sets its canvas's scale factor.</summary>
public class CanvasScaler : UIBehaviour
{
    /// <summary>
    /// Unity's scaler also has modes that derive the factor from screen size or screen DPI; this
    /// stub always applies this one fixed factor.
    /// </summary>
    [SerializeField] float m_ScaleFactor = 1f;

    public float scaleFactor { get => m_ScaleFactor; set => m_ScaleFactor = Mathf.Max(0.01f, value); }

    void Update()
    {
        var canvas = GetComponent<Canvas>();
        if (canvas != null) canvas.scaleFactor = m_ScaleFactor;
    }
}

/// <summary>Moves its content within the viewport; the normalized position is worked out from the two rects.</summary>
public class ScrollRect : UIBehaviour
{
    [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

    /// <summary>
    /// Unity's ScrollRect also scrolls by dragging and the mouse wheel, with inertia, elasticity
    /// and scrollbars; here the content moves only when a normalized position is set.
    /// </summary>
    [SerializeField] RectTransform m_Content;
    [SerializeField] RectTransform m_Viewport;
    [SerializeField] bool m_Horizontal = true, m_Vertical = true;
    ScrollRectEvent m_OnValueChanged = new();

    public RectTransform content { get => m_Content; set => m_Content = value; }
    public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
    public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
    public bool vertical { get => m_Vertical; set => m_Vertical = value; }
    public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

    public Vector2 normalizedPosition
    {
        get => new(horizontalNormalizedPosition, verticalNormalizedPosition);
        set { SetNormalized(0, value.x); SetNormalized(1, value.y); }
    }

    public float horizontalNormalizedPosition { get => GetNormalized(0); set => SetNormalized(0, value); }
    public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalized(1, value); }

    RectTransform View => m_Viewport != null ? m_Viewport : RectOf(this);

    /// <summary>Min corner and size of the content's rect in the view's space, and the view's own.</summary>
    void Bounds(int axis, out float contentMin, out float contentSize, out float viewMin, out float viewSize)
    {
        var view = View;
        var corners = new Vector3[4];
        m_Content.GetWorldCorners(corners);
        var a = view.InverseTransformPoint(corners[0]);
        var b = view.InverseTransformPoint(corners[2]);
        var vr = view.rect;
        contentMin = axis == 0 ? Mathf.Min(a.x, b.x) : Mathf.Min(a.y, b.y);
        contentSize = axis == 0 ? Mathf.Abs(b.x - a.x) : Mathf.Abs(b.y - a.y);
        viewMin = axis == 0 ? vr.xMin : vr.yMin;
        viewSize = axis == 0 ? vr.width : vr.height;
    }

    float GetNormalized(int axis)
    {
        if (m_Content == null) return 0f;
        Bounds(axis, out var contentMin, out var contentSize, out var viewMin, out var viewSize);
        float hidden = contentSize - viewSize;
        if (hidden <= 0f) return viewMin > contentMin ? 1f : 0f;
        return (viewMin - contentMin) / hidden;
    }

    void SetNormalized(int axis, float value)
    {
        if (m_Content == null) return;
        Bounds(axis, out var contentMin, out var contentSize, out var viewMin, out var viewSize);
        float shift = viewMin - value * (contentSize - viewSize) - contentMin;
        if (Mathf.Abs(shift) < 0.01f) return;
        var p = m_Content.anchoredPosition;
        if (axis == 0) p.x += shift; else p.y += shift;
        m_Content.anchoredPosition = p;
        m_OnValueChanged.Invoke(normalizedPosition);
    }
}
