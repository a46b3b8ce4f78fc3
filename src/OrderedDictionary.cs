using System.Collections.Generic;

/// <summary>
/// A dictionary that also keeps its values in list, in the order they were added. .NET's own
/// OrderedDictionary has no list of values, which callers read.
/// </summary>
public class OrderedDictionary<K, V>
{
    private readonly Dictionary<K, V> dictionary = new Dictionary<K, V>();
    public readonly List<V> list = new List<V>();

    /// <summary>
    /// A key that is already there throws, as Dictionary.Add does.
    /// </summary>
    public void Add(K key, V value)
    {
        dictionary.Add(key, value);
        list.Add(value);
    }

    public bool TryGetValue(K key, out V value)
    {
        return dictionary.TryGetValue(key, out value);
    }
}
