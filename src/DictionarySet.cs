using System.Collections.Generic;

/// <summary>
/// A set of values under each key. GetList gives null for a key never added; emptied sets keep
/// their key.
/// </summary>
public class DictionarySet<K, V> where V : class
{
    public readonly Dictionary<K, HashSet<V>> dictionary;

    public DictionarySet()
    {
        dictionary = new Dictionary<K, HashSet<V>>();
    }

    public DictionarySet(IEqualityComparer<K> comparer)
    {
        dictionary = new Dictionary<K, HashSet<V>>(comparer);
    }

    public DictionarySet(int capacity, IEqualityComparer<K> comparer)
    {
        dictionary = new Dictionary<K, HashSet<V>>(capacity, comparer);
    }

    public void Add(K key, V value)
    {
        if (!dictionary.TryGetValue(key, out HashSet<V> set))
        {
            set = new HashSet<V>();
            dictionary[key] = set;
        }
        set.Add(value);
    }

    public void Remove(K key, V value)
    {
        if (dictionary.TryGetValue(key, out HashSet<V> set))
        {
            set.Remove(value);
        }
    }

    public HashSet<V> GetList(K key)
    {
        return dictionary.TryGetValue(key, out HashSet<V> set) ? set : null;
    }

    public bool Contains(K key, V value)
    {
        return dictionary.TryGetValue(key, out HashSet<V> set) && set.Contains(value);
    }

    /// <summary>
    /// Looks under every key.
    /// </summary>
    public bool Contains(V value)
    {
        foreach (HashSet<V> set in dictionary.Values)
        {
            if (set.Contains(value))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Some value under the key, or null when there is none.
    /// </summary>
    public V AnyEntryOfType(K key)
    {
        if (dictionary.TryGetValue(key, out HashSet<V> set))
        {
            foreach (V value in set)
            {
                return value;
            }
        }
        return null;
    }

    public bool HasAnyValues()
    {
        foreach (HashSet<V> set in dictionary.Values)
        {
            if (set.Count > 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Empties every set but keeps the keys and their sets.
    /// </summary>
    public void EmptyLists()
    {
        foreach (HashSet<V> set in dictionary.Values)
        {
            set.Clear();
        }
    }

    public void Clear()
    {
        dictionary.Clear();
    }
}
