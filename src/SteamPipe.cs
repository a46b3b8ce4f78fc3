/// <summary>
/// A pipe that carries steam. Like every pipe it connects in all six directions.
/// </summary>
public class SteamPipe : PipePath
{
}
