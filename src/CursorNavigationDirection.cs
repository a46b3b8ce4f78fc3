public enum CursorNavigationDirection
{
	/// <summary>
	/// Grid directions passed as int to CustomCursor.NavigateWorld: 0 to 3 are the horizontal
	/// steps, turned by the camera, so Forward (0) moves away from it; Up (8) and Down (9) are
	/// the vertical steps.
	/// </summary>
	Forward = 0,
	Right = 1,
	Back = 2,
	Left = 3,
	Up = 8,
	Down = 9
}
