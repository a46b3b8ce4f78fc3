/// <summary>
/// Two targeting directions follow None, which is 0 and the default.
/// </summary>
public enum TargetDragDirection {
	None,
	TargetingOrigin,
	TargetingOther,
}
