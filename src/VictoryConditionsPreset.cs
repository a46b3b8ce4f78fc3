/// <summary>
/// Victory condition presets: None at zero, followed by Default and Custom.
/// </summary>
public enum VictoryConditionsPreset
{
	None,
	Default,
	Custom
}
