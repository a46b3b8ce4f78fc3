/*
 * Forwards pointer enter and exit on this object to onHoverDelegate as true and false; with no
 * delegate assigned, both events are ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HoverListener : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public delegate void OnHoverDelegate(bool hoverState);

    public OnHoverDelegate onHoverDelegate;

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (null != onHoverDelegate)
        {
            onHoverDelegate(true);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if(null != onHoverDelegate)
        {
            onHoverDelegate(false);
        }
    }
}
