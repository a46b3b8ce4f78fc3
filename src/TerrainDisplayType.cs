/// <summary>
/// Lists terrain display states; None is zero, the value of any unset field.
/// </summary>
public enum TerrainDisplayType
{
	None,
	Hidden,
	PreviewBlank,
	PreviewWithDummyResources,
	Full,
	BiomeEditor,
	TemporaryPreview
}
