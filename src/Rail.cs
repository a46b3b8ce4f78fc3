/// <summary>
/// A MultiPath subclass that adds no members of its own.
/// </summary>
public class Rail : MultiPath {
}
