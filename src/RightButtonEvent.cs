/*
 * Polls the right mouse button every frame and raises onRightDown on press and onRightUp on
 * release. The pointer enter and exit handlers are empty, so the events fire wherever the cursor
 * is.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

[ExecuteInEditMode]
[AddComponentMenu("Event/RightButtonEvent")]
public class RightButtonEvent : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		// Mouse button index 1 is the right button.
		if (Input.GetMouseButtonDown (1)) {
			onRightDown.Invoke ();
		}
		if (Input.GetMouseButtonUp (1)) {
			onRightUp.Invoke ();
		}
	}
	#region IPointerEnterHandler implementation
	public void OnPointerEnter (PointerEventData eventData)
	{

	}
	#endregion
	#region IPointerExitHandler implementation
	public void OnPointerExit (PointerEventData eventData)
	{
		
	}
	#endregion
	/// <summary>
	/// A non-generic, serializable UnityEvent subclass lets both events appear in the Inspector.
	/// </summary>
	[Serializable]
	public class RightButton : UnityEvent
	{}

	public RightButton onRightDown;
	public RightButton onRightUp;
}
