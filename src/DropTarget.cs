/*
 * Logs the item held in Menu.Instance.draggedInventoryItem when something is dropped on this
 * object.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class DropTarget : MonoBehaviour, IDropHandler
{
	public void OnDrop(PointerEventData eventData)
	{
		Debug.Log("On drop " + Menu.Instance.draggedInventoryItem.loadedItem.ToString());
	}
}
