/// <summary>
/// File panel mode, either Save or Load; Save is zero, the default.
/// </summary>
public enum FilePanelMode
{
	Save,
	Load
}
