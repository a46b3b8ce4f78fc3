using UnityEngine.EventSystems;

/// <summary>
/// Unity event-system handler, so ExecuteEvents can invoke its custom back-navigation callback.
/// </summary>
public interface ICustomNavigationHandler : IEventSystemHandler
{
	void OnCustomNavigateBack();
}
