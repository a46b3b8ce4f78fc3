/*
 * Makes a UI object follow the mouse while it is dragged and returns it to where the drag began
 * when it is released. The static itemBeingDragged is shared by all handlers and is null between
 * drags.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	public static GameObject itemBeingDragged;
	Vector3 startPosition;

	public void OnBeginDrag(PointerEventData eventData)
	{
		Debug.Log("On begin drag " + gameObject.name);
		itemBeingDragged = gameObject;
		startPosition = transform.position;
	}

	public void OnDrag(PointerEventData eventData)
	{
		this.transform.position = Input.mousePosition;
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		itemBeingDragged = null;
		this.transform.position = startPosition;
	}
}
