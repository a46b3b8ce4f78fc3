/// <summary>
/// Default is declared first, so it is 0 and an unset setting reads as Default.
/// </summary>
public enum TerraformingSetting {
	Default,
	Off,
}
