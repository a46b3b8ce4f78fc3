using UnityEngine.EventSystems;

/// <summary>
/// Unity event-system handler, so ExecuteEvents can invoke its custom select callback.
/// </summary>
public interface ICustomSelectionHighlight : IEventSystemHandler
{
	void OnCustomSelect();
}
