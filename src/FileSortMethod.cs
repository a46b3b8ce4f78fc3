/// <summary>
/// File list ordering: alphabetical ascending, modified descending, or None as zero.
/// </summary>
public enum FileSortMethod
{
	None,
	AlphabeticalAscending,
	ModifiedDescending
}
