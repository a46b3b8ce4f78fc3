/// <summary>
/// Package filter: only unpacked, only packed, or None as the zero default.
/// </summary>
public enum FilterPackageSetting
{
	None,
	OnlyAllowUnpacked,
	OnlyAllowPacked
}
