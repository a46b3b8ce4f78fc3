// Stand-in for Unity's UnityEngine.UI Graphic, Image, Text and GraphicRaycaster (not the engine): they hold what is set on them; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI;

public abstract class Graphic : UIBehaviour
{
    [SerializeField] Color m_Color = Color.white;
    [SerializeField] bool m_RaycastTarget = true;

    public virtual Color color { get => m_Color; set => m_Color = value; }
    public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
    public RectTransform rectTransform => RectOf(this);
    public Canvas canvas => GetComponentInParent<Canvas>();
}

public abstract class MaskableGraphic : Graphic
{
    [SerializeField] bool m_Maskable = true;

    public bool maskable { get => m_Maskable; set => m_Maskable = value; }
}

public class Image : MaskableGraphic
{
    [SerializeField] Sprite m_Sprite;
    [SerializeField] float m_FillAmount = 1f;

    public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
}

public class Text : MaskableGraphic
{
    [SerializeField] string m_Text = "";
    [SerializeField] int m_FontSize = 14;
    [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;

    public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    public int fontSize { get => m_FontSize; set => m_FontSize = value; }
    public TextAnchor alignment { get => m_Alignment; set => m_Alignment = value; }
}

/// <summary>
/// Hit-tests the graphics of its canvas. Nothing is drawn in this stand-in, so no graphic covers any
/// screen point and no result is added.
/// </summary>
public class GraphicRaycaster : BaseRaycaster
{
    public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
}
