using System;

/// <summary>
/// Key of a pooled preview: the entity type as an int and a modifier such as the render level.
/// </summary>
public readonly struct CacheKey : IEquatable<CacheKey>
{
    public readonly int type;
    public readonly int modifier;

    public CacheKey(int type, int modifier)
    {
        this.type = type;
        this.modifier = modifier;
    }

    public bool Equals(CacheKey other)
    {
        return type == other.type && modifier == other.modifier;
    }

    public override bool Equals(object obj)
    {
        return obj is CacheKey other && Equals(other);
    }

    public override int GetHashCode()
    {
        return type * 397 ^ modifier;
    }
}
