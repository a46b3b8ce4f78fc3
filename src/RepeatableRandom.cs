/// <summary>
/// A System.Random that gives the same sequence on every run: without a seed it starts from 0.
/// </summary>
public class RepeatableRandom : System.Random
{
    public RepeatableRandom() : base(0)
    {
    }

    public RepeatableRandom(int seed) : base(seed)
    {
    }

    public static RepeatableRandom SeededInstance(int seed)
    {
        return new RepeatableRandom(seed);
    }
}
