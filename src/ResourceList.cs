/*
 * Groups item counts into one requirement that is met when all counts are met or, with requireAll
 * false, when any one of them is. With appends an entry and returns the same list, so calls can be
 * chained.
 */
using System.Collections.Generic;

using Object = System.Object;

public class ResourceList
{
    public bool requireAll;
    public readonly List<ItemCount> itemCounts;

    public ResourceList(bool requireAll)
    {
        this.requireAll = requireAll;
        itemCounts = new List<ItemCount>();
    }

    public ResourceList With(ItemType t, int count)
    {
        itemCounts.Add(new ItemCount(t, count));
        return this;
    }
}
