/// <summary>
/// Top-level game states, from launch menus and map editor through victory.
/// </summary>
public enum GameState
{
	None,
	LaunchMenus,
	MapEditor,
	InGame,
	Cutscene,
	Victory
}
