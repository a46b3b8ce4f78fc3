/// <summary>
/// Export targets: local files, workshop, or a text file; None is zero.
/// </summary>
public enum ExportMethod
{
	None,
	LocalFiles,
	Workshop,
	TextFile
}
