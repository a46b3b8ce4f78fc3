using System.Collections.Generic;

/// <summary>
/// Debug messages kept for one entity, newest first, so a label can show the latest entry.
/// </summary>
public class DataLog
{
    /// <summary>
    /// Longest history kept; older entries fall off the end.
    /// </summary>
    public const int MaxEntries = 20;

    public readonly List<string> dataLog = new List<string>(MaxEntries);

    public void Add(string entry)
    {
        dataLog.Insert(0, entry);
        if (dataLog.Count > MaxEntries)
        {
            dataLog.RemoveAt(dataLog.Count - 1);
        }
    }

    public void Clear()
    {
        dataLog.Clear();
    }
}
