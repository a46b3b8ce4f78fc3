public enum GameLayer
{
	/// <summary>
	/// Unity layer numbers, cast to int when set on a GameObject. IgnoreRaycast is Unity's
	/// built-in layer 2, which raycasts skip.
	/// </summary>
	IgnoreRaycast = 2
}
