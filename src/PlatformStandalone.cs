/// <summary>
/// Platform variant that changes only its display name and otherwise keeps the base behaviour.
/// </summary>
public class PlatformStandalone : Platform 
{
	public override string ToString()
	{
		return "Platform Standalone";
	}
}
