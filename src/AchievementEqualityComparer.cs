using System.Collections.Generic;

/// <summary>
/// Compares AchievementType keys as ints, so dictionaries keyed by it avoid the default generic comparer.
/// </summary>
public class AchievementEqualityComparer : IEqualityComparer<AchievementType>
{
    public bool Equals(AchievementType a, AchievementType b)
    {
        return (int)a == (int)b;
    }

    public int GetHashCode(AchievementType obj)
    {
        return (int)obj;
    }
}
