/// <summary>
/// Five equivalence layers follow None, which is 0 and the default.
/// </summary>
public enum StructureEquivalenceLayer {
	None,
	WorkerPaths,
	ConveyorBelts,
	Overlays,
	Scaffolds,
	Rails,
}
