using System.Collections.Generic;

/// <summary>
/// A list of values under each key, in the order they were added. GetList gives null for a key
/// never added.
/// </summary>
public class DictionaryList<K, V>
{
    public readonly Dictionary<K, List<V>> dictionary;

    public DictionaryList(IEqualityComparer<K> comparer, int capacity)
    {
        dictionary = new Dictionary<K, List<V>>(capacity, comparer);
    }

    public void Add(K key, V value)
    {
        if (!dictionary.TryGetValue(key, out List<V> list))
        {
            list = new List<V>();
            dictionary[key] = list;
        }
        list.Add(value);
    }

    public List<V> GetList(K key)
    {
        return dictionary.TryGetValue(key, out List<V> list) ? list : null;
    }
}
