using System.Collections.Generic;

/// <summary>
/// A list of related actions that the alt key cycles through, e.g. a support block and its ramp.
/// </summary>
public class AltActionSet<T>
{
    public readonly List<T> actionList;

    public AltActionSet()
    {
        actionList = new List<T>();
    }

    public AltActionSet(T first, T second)
    {
        actionList = new List<T> { first, second };
    }

    /// <summary>
    /// The entry after index, or before it when reversed, wrapping at both ends.
    /// </summary>
    public T GetCycledFromIndex(int index, bool reverse)
    {
        int count = actionList.Count;
        int next = reverse ? index - 1 : index + 1;
        next = ((next % count) + count) % count;
        return actionList[next];
    }
}
