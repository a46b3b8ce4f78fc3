/// <summary>
/// World cursor modes; None is zero, ahead of FreeSelection and BlockCursorSelect.
/// </summary>
public enum WorldCursorMode
{
	None,
	FreeSelection,
	BlockCursorSelect
}
