/// <summary>
/// Filter rule modes: include, require or exclude, with None as zero.
/// </summary>
public enum FilterLogicSetting
{
	None,
	Include,
	Require,
	Exclude
}
