using System;
using UnityEngine;

/// <summary>
/// A saved position and rotation, e.g. the camera's when a game is saved.
/// </summary>
[Serializable]
public class TransformData
{
	public Vector3 position;

	public Quaternion rotation = Quaternion.identity;
}
