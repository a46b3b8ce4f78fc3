using System.Collections.Generic;

/// <summary>
/// Compares StructureType keys as ints, so dictionaries keyed by it avoid the default generic comparer.
/// </summary>
public class StructureEqualityComparer : IEqualityComparer<StructureType>
{
    public bool Equals(StructureType a, StructureType b)
    {
        return (int)a == (int)b;
    }

    public int GetHashCode(StructureType obj)
    {
        return (int)obj;
    }
}
