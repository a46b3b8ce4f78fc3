using System.Collections.Generic;

/// <summary>
/// Compares StatType keys as ints, so dictionaries keyed by it avoid the default generic comparer.
/// </summary>
public class StatEqualityComparer : IEqualityComparer<StatType>
{
    public bool Equals(StatType a, StatType b)
    {
        return (int)a == (int)b;
    }

    public int GetHashCode(StatType obj)
    {
        return (int)obj;
    }
}
