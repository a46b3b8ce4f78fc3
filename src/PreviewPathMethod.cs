/// <summary>
/// Four path methods, with None as 0 and the default value.
/// </summary>
public enum PreviewPathMethod {
	None,
	PreviewLinePlain,
	PreviewLineDirectional,
	Prefab,
}
