/// <summary>
/// Zoom control modes; Default is zero and so is the unset value.
/// </summary>
public enum ZoomControlMode
{
	Default,
	CameraOverride,
	Combined
}
