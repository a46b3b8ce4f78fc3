/// <summary>
/// DefaultValid is declared first, so it is 0 and the default result.
/// </summary>
public enum StructureLayerResult {
	DefaultValid,
	Block,
	Ignore,
	Replace,
	Append,
	Update,
}
