using UnityEngine;

/// <summary>
/// Exposes the Unity GameObject behind an implementer through a single getter method.
/// </summary>
public interface IMonoBehavior
{
	GameObject GetGameObject();
}
