/// <summary>
/// Input contexts: default, placing an object, selected object; Default is zero.
/// </summary>
public enum InputContext
{
	Default,
	PlacingObject,
	SelectedObject
}
