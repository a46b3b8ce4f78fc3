/// <summary>
/// Four drag directions follow None at 0, with Origin at 1 and Y declared last at 4.
/// </summary>
public enum StructureDragDirection {
	None,
	Origin,
	X,
	Z,
	Y,
}
