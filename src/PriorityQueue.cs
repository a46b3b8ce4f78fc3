/*
 * A binary max-heap stored in a list, where the children of index i sit at 2i+1 and 2i+2. Add
 * appends and sifts up; Dequeue moves the last entry to the root and sifts down. Before ranks
 * entries by higher priority, then by lower order; order comes from a counter that Clear resets.
 */
using System.Collections.Generic;

/// <summary>
/// Hands out the item with the highest priority first; equal priorities leave in the order they
/// were added.
/// </summary>
public class PriorityQueue<T>
{
    private struct Entry
    {
        public T item;
        public int priority;
        public long order;
    }

    private readonly List<Entry> heap;
    private long addCount;

    public PriorityQueue(int capacity)
    {
        heap = new List<Entry>(capacity);
    }

    public int Count => heap.Count;

    public void Clear()
    {
        heap.Clear();
        addCount = 0;
    }

    public void Add(T item, int priority)
    {
        // addCount only grows between Clears, so no two entries share an order, and every tie has
        // one winner.
        heap.Add(new Entry { item = item, priority = priority, order = addCount++ });
        int i = heap.Count - 1;
        while (i > 0)
        {
            int parent = (i - 1) / 2;
            if (!Before(heap[i], heap[parent]))
            {
                break;
            }
            Swap(i, parent);
            i = parent;
        }
    }

    /// <summary>
    /// Throws when the queue is empty.
    /// </summary>
    public T Dequeue()
    {
        T top = heap[0].item;
        int last = heap.Count - 1;
        // With one entry, this copies the root onto itself and removes it, leaving an empty heap
        // that skips the loop.
        heap[0] = heap[last];
        heap.RemoveAt(last);
        int i = 0;
        while (true)
        {
            int left = i * 2 + 1;
            int right = left + 1;
            int best = i;
            // Takes the better child. For example, under a root of 3 with children of priority 5
            // and 7, the root swaps with the 7.
            if (left < heap.Count && Before(heap[left], heap[best]))
            {
                best = left;
            }
            if (right < heap.Count && Before(heap[right], heap[best]))
            {
                best = right;
            }
            if (best == i)
            {
                break;
            }
            Swap(i, best);
            i = best;
        }
        return top;
    }

    private static bool Before(Entry a, Entry b)
    {
        return a.priority > b.priority || (a.priority == b.priority && a.order < b.order);
    }

    private void Swap(int a, int b)
    {
        Entry t = heap[a];
        heap[a] = heap[b];
        heap[b] = t;
    }
}
