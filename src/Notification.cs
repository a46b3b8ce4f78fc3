using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One message for the notification panel: its text and icon, the object it is about (an item,
/// recipe, building or structure type), and any notifications grouped under it.
/// </summary>
public class Notification
{
	public string message;

	public Sprite icon;

	/// <summary>
	/// What the notification is about, so the panel can show or link to it; null for plain text.
	/// </summary>
	public object loadedObject;

	/// <summary>
	/// Longer text shown beneath the message, e.g. the description of a completed research.
	/// </summary>
	public string tutorialText;

	public bool isInfiniteResearchCompletion;

	public List<Notification> subNotifications;

	public Notification(string message)
	{
		this.message = message;
	}

	public Notification(string message, Sprite icon, object loadedObject)
	{
		this.message = message;
		this.icon = icon;
		this.loadedObject = loadedObject;
	}
}
