using System.Collections.Generic;

/// <summary>
/// Debug messages kept for one entity.
/// </summary>
public class DataLog
{
    public readonly List<string> dataLog = new List<string>();

    public void Clear()
    {
        dataLog.Clear();
    }
}
