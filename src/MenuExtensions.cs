using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Layout and display shortcuts for menu code.
/// </summary>
public static class MenuExtensions
{
    public static void SetWidth(this RectTransform rt, float width)
    {
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
    }

    public static void SetHeight(this RectTransform rt, float height)
    {
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
    }

    public static void SetPosX(this RectTransform rt, float x)
    {
        rt.anchoredPosition = new Vector2(x, rt.anchoredPosition.y);
    }

    public static void SetPosY(this RectTransform rt, float y)
    {
        rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, y);
    }

    /// <summary>
    /// The distance of the right edge in from the right anchor.
    /// </summary>
    public static void SetRight(this RectTransform rt, float right)
    {
        rt.offsetMax = new Vector2(-right, rt.offsetMax.y);
    }

    public static void SetLayerRecursively(this GameObject go, int layer)
    {
        go.layer = layer;
        foreach (Transform child in go.transform)
        {
            child.gameObject.SetLayerRecursively(layer);
        }
    }

    /// <summary>
    /// A null sprite hides the image rather than drawing it empty.
    /// </summary>
    public static void SetOrHideSprite(this Image image, Sprite sprite)
    {
        image.sprite = sprite;
        image.enabled = null != sprite;
    }
}
