// Stand-in for Unity's UnityEngine.Canvas, CanvasGroup and TextAnchor (not the engine): nothing is drawn; layout is brought up to date on request.
using UnityEngine.UI;

namespace UnityEngine;

public class Canvas : Behaviour
{
    [SerializeField] float m_ScaleFactor = 1f;

    public Canvas()
    {
        if (gameObject != null && !(transform is RectTransform)) gameObject.AddComponent<RectTransform>();
    }

    public float scaleFactor { get => m_ScaleFactor; set => m_ScaleFactor = value; }

    /// <summary>Unity brings every canvas's layout up to date here; drawing is left out.</summary>
    public static void ForceUpdateCanvases() => LayoutGroup.LayoutAll();
}

/// <summary>Alpha and interactable for a UI object and all beneath it.</summary>
public class CanvasGroup : Behaviour
{
    [SerializeField] float m_Alpha = 1f;
    [SerializeField] bool m_Interactable = true;
    [SerializeField] bool m_IgnoreParentGroups;

    public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
    public bool interactable { get => m_Interactable; set => m_Interactable = value; }
    public bool ignoreParentGroups { get => m_IgnoreParentGroups; set => m_IgnoreParentGroups = value; }
}

public enum TextAnchor
{
    UpperLeft, UpperCenter, UpperRight,
    MiddleLeft, MiddleCenter, MiddleRight,
    LowerLeft, LowerCenter, LowerRight
}
