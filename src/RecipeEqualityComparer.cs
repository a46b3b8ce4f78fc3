using System.Collections.Generic;

/// <summary>
/// Compares RecipeType keys as ints, so dictionaries keyed by it avoid the default generic comparer.
/// </summary>
public class RecipeEqualityComparer : IEqualityComparer<RecipeType>
{
    public bool Equals(RecipeType a, RecipeType b)
    {
        return (int)a == (int)b;
    }

    public int GetHashCode(RecipeType obj)
    {
        return (int)obj;
    }
}
