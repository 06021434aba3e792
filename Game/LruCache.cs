/*
 * Keeps pairs in a dictionary for lookup and a linked list for recency: the front node is the most
 * recently added or read, and the back is evicted first. Example with capacity 2: add A, add B,
 * read A, add C, and B is dropped.
 */
using System.Collections.Generic;

/// <summary>
/// A cache of at most a given number of entries; adding past it drops the least recently used.
/// </summary>
public class LruCache<TKey, TValue>
{
    private readonly int m_capacity;
    private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> m_entries = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>();
    private readonly LinkedList<KeyValuePair<TKey, TValue>> m_order = new LinkedList<KeyValuePair<TKey, TValue>>();

    public LruCache(int capacity)
    {
        m_capacity = capacity;
    }

    public void Add(TKey key, TValue value)
    {
        if (m_entries.TryGetValue(key, out var existing))
        {
            // Re-adding a key replaces its value and moves it to the front without evicting
            // anything.
            m_order.Remove(existing);
        }
        else if (m_entries.Count >= m_capacity && m_order.Last != null)
        {
            // With a capacity of 0 or less, the Last check still lets one entry be kept.
            m_entries.Remove(m_order.Last.Value.Key);
            m_order.RemoveLast();
        }
        m_entries[key] = m_order.AddFirst(new KeyValuePair<TKey, TValue>(key, value));
    }

    public bool TryGetValue(TKey key, out TValue value)
    {
        if (m_entries.TryGetValue(key, out var node))
        {
            m_order.Remove(node);
            m_order.AddFirst(node);
            value = node.Value.Value;
            return true;
        }
        value = default(TValue);
        return false;
    }

    public void Clear()
    {
        m_entries.Clear();
        m_order.Clear();
    }
}
