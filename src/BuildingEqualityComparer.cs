using System.Collections.Generic;

/// <summary>
/// Compares BuildingType keys as ints, so dictionaries keyed by it avoid the default generic comparer.
/// </summary>
public class BuildingEqualityComparer : IEqualityComparer<BuildingType>
{
    public bool Equals(BuildingType a, BuildingType b)
    {
        return (int)a == (int)b;
    }

    public int GetHashCode(BuildingType obj)
    {
        return (int)obj;
    }
}
