/// <summary>
/// Outcome of loading a file, handed to the load's result delegate.
/// </summary>
public class LoadResult
{
	public LoadResultStatus status;

	public string displayName;

	public FileSource fileSource;

	public FileType fileType;

	public LoadResult(LoadResultStatus status, string displayName, FileSource fileSource, FileType fileType)
	{
		this.status = status;
		this.displayName = displayName;
		this.fileSource = fileSource;
		this.fileType = fileType;
	}
}
