/// <summary>
/// Preview kinds are numbered implicitly from None at 0 to AttachToParentMover at 11.
/// </summary>
public enum PreviewType {
	None,
	Default,
	RevealTerrain,
	AddLogicLink,
	RemoveLogicLink,
	SelectSensorOffset,
	RemoveSensorOffset,
	Move,
	ItemDropoff,
	ItemPickup,
	Harvest,
	AttachToParentMover,
}
