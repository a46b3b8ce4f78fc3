/// <summary>
/// Internal input phases: none, pressed down, dragging; None is zero.
/// </summary>
internal enum InputState
{
	None,
	PressedDown,
	Dragging
}
