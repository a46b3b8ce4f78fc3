using System.Collections.Generic;
using System.Text;

/// <summary>
/// Counts per item type. RemoveItem keeps a type listed at zero until RemoveAll or Clear drops it,
/// so readers skip zero counts.
/// </summary>
public class ItemList
{
    public readonly Dictionary<ItemType, int> items;

    public ItemList()
    {
        items = GameUtility.GetFreshItemDictionary();
    }

    public ItemList(int capacity)
    {
        items = new Dictionary<ItemType, int>(capacity, GameUtility.SharedEqualityComparer);
    }

    //
    // Adding and removing
    //
    public void AddItem(ItemType t, int count = 1)
    {
        int current;
        items.TryGetValue(t, out current);
        items[t] = current + count;
    }

    public void AddItemCount(ItemCount c)
    {
        AddItem(c.itemType, c.count);
    }

    public void AddList(ItemList other)
    {
        if (other == null)
        {
            return;
        }
        foreach (KeyValuePair<ItemType, int> entry in other.items)
        {
            AddItem(entry.Key, entry.Value);
        }
    }

    public void AddList(List<ItemCount> other)
    {
        if (other == null)
        {
            return;
        }
        foreach (ItemCount c in other)
        {
            AddItem(c.itemType, c.count);
        }
    }

    /// <summary>
    /// Lowers the count, never below zero; a type not listed is left alone.
    /// </summary>
    public void RemoveItem(ItemType t, int count)
    {
        int current;
        if (items.TryGetValue(t, out current))
        {
            items[t] = current > count ? current - count : 0;
        }
    }

    public void RemoveAll(ItemType t)
    {
        items.Remove(t);
    }

    public void Clear()
    {
        items.Clear();
    }

    //
    // Counting
    //
    public bool Contains(ItemType t)
    {
        int current;
        return items.TryGetValue(t, out current) && current > 0;
    }

    public int Count()
    {
        int total = 0;
        foreach (KeyValuePair<ItemType, int> entry in items)
        {
            total += entry.Value;
        }
        return total;
    }

    public int Count(ItemType t)
    {
        int current;
        items.TryGetValue(t, out current);
        return current;
    }

    public int CountFilter(ItemType filter)
    {
        int total = 0;
        foreach (KeyValuePair<ItemType, int> entry in items)
        {
            if (Item.MatchesFilterCache(entry.Key, filter))
            {
                total += entry.Value;
            }
        }
        return total;
    }

    public int CountPackedFilter(ItemType filter, FilterPackageSetting packageSetting)
    {
        int total = 0;
        foreach (KeyValuePair<ItemType, int> entry in items)
        {
            if (Item.MatchesPackageFilter(entry.Key, filter, packageSetting))
            {
                total += entry.Value;
            }
        }
        return total;
    }

    public int CountPackedFilterList(EntityFilterList filterList)
    {
        int total = 0;
        foreach (KeyValuePair<ItemType, int> entry in items)
        {
            if (Item.MatchesPackageFilter(entry.Key, filterList))
            {
                total += entry.Value;
            }
        }
        return total;
    }

    //
    // Copies
    //
    public List<ItemCount> ItemCountListCopy()
    {
        return LoadedItemCountList(new List<ItemCount>(items.Count));
    }

    /// <summary>
    /// Fills the given list with one entry per type and returns it.
    /// </summary>
    public List<ItemCount> LoadedItemCountList(List<ItemCount> target)
    {
        target.Clear();
        foreach (KeyValuePair<ItemType, int> entry in items)
        {
            target.Add(new ItemCount(entry.Key, entry.Value));
        }
        return target;
    }

    //
    // Counts used as weights
    //

    /// <summary>
    /// Picks a type with chance proportional to its count, or None when nothing is counted.
    /// </summary>
    public ItemType RandomFromProbabilities(System.Random random)
    {
        int total = Count();
        if (total <= 0)
        {
            return ItemType.None;
        }
        return TypeAtWeight(random.Next(total));
    }

    /// <summary>
    /// Like RandomFromProbabilities, with the roll taken from a noise value, so the same noise
    /// always gives the same type.
    /// </summary>
    public ItemType SequentialFromProbabilities(int noise)
    {
        int total = Count();
        if (total <= 0)
        {
            return ItemType.None;
        }
        return TypeAtWeight(((noise % total) + total) % total);
    }

    private ItemType TypeAtWeight(int weight)
    {
        foreach (KeyValuePair<ItemType, int> entry in items)
        {
            if (entry.Value <= 0)
            {
                continue;
            }
            if (weight < entry.Value)
            {
                return entry.Key;
            }
            weight -= entry.Value;
        }
        return ItemType.None;
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        foreach (KeyValuePair<ItemType, int> entry in items)
        {
            if (sb.Length > 0)
            {
                sb.Append(", ");
            }
            sb.Append(new ItemCount(entry.Key, entry.Value).ToString());
        }
        return sb.ToString();
    }
}
