/// <summary>
/// Four block reasons, with None at 0 as the default value.
/// </summary>
public enum ProductionBlockReason {
	None,
	NoRecipe,
	NoInventorySpaceForOutput,
	NoValidOutputNode,
}
