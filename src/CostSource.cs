/// <summary>
/// Cost origins such as player, target, natural resources and metadata, plus Ignored and Output.
/// </summary>
public enum CostSource
{
	None,
	FromPlayer,
	FromTarget,
	FromNaturalResources,
	FromMetadata,
	Ignored,
	Output
}
