using System.Collections.Generic;

/// <summary>
/// Compares ItemType keys as ints, so dictionaries keyed by it avoid the default generic comparer.
/// </summary>
public class ItemEqualityComparer : IEqualityComparer<ItemType>
{
    public bool Equals(ItemType a, ItemType b)
    {
        return (int)a == (int)b;
    }

    public int GetHashCode(ItemType obj)
    {
        return (int)obj;
    }
}
