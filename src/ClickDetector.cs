/*
 * Passes left and right pointer presses and releases on this object to the custom cursor's primary
 * and secondary actions; other buttons are ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ClickDetector : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
	static CustomCursor c
	{
		get
		{
			return CustomCursor.Instance;
		}
	}

	public void OnPointerDown( PointerEventData eventData )
	{
		if ( eventData.button == PointerEventData.InputButton.Left )
		{
			c.OnActionDown( c.primaryAction );
		} else if ( eventData.button == PointerEventData.InputButton.Right )
		{
			c.OnActionDown( c.secondaryAction );
		}
	}

	public void OnPointerUp( PointerEventData eventData )
	{
		if ( eventData.button == PointerEventData.InputButton.Left )
		{
			c.OnActionRelease( c.primaryAction );
		} else if ( eventData.button == PointerEventData.InputButton.Right )
		{
			c.OnActionRelease( c.secondaryAction );
		}
	}

	/// <summary>
	/// Left empty because clicks are handled through the separate down and up events above.
	/// </summary>
	public void OnPointerClick( PointerEventData eventData )
	{
	}
}
