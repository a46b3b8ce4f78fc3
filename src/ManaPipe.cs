/// <summary>
/// A pipe that carries mana. Like every pipe it connects in all six directions.
/// </summary>
public class ManaPipe : PipePath
{
}
