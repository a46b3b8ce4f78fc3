/// <summary>
/// Two target actions follow None, which is 0 and the default value.
/// </summary>
public enum TargetAction {
	None,
	PickUpOutputs,
	DropOffHeldItems,
}
