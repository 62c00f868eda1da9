using static System.Formats.Asn1.AsnWriter;

namespace Fit.Base.Utils;

/// <summary>
/// Least-recently-used cache guarded by a single lock, so Set and TryGet can be called from several
/// threads.
/// </summary>
public class LruCache<TKey, TValue>
{
    private readonly int capacity; // Maximum number of items in the cache

    private readonly Dictionary<TKey, LinkedListNode<CacheItem>> cacheMap = 
        new Dictionary<TKey, LinkedListNode<CacheItem>>(); // Dictionary for O(1) lookups

    private readonly object locker = new();

    private readonly LinkedList<CacheItem> lruList = new(); // Linked list to track LRU order

    public LruCache(int capacity)
    {
        this.capacity = capacity;
    }

    /// <summary>
    /// Adding an existing key replaces its value and refreshes its recency without evicting
    /// anything.
    /// </summary>
    public void Set(TKey key, TValue value)
    {
        lock (locker)
        {
            // If the key already exists, update its value and move it to the front
            if (cacheMap.TryGetValue(key, out var node))
            {
                node.Value.Value = value; // Update value
                lruList.Remove(node); // Remove from current position
                lruList.AddFirst(node); // Move to front
                return;
            }

            // If the cache is full, remove the least recently used item (tail of the list)
            if (cacheMap.Count >= capacity)
            {
                var lruNode = lruList.Last;
                cacheMap.Remove(lruNode.Value.Key);
                lruList.RemoveLast();
            }

            // Add the new item to the front of the LRU list and cache map
            var newNode = new LinkedListNode<CacheItem>(new CacheItem { Key = key, Value = value });
            lruList.AddFirst(newNode);
            cacheMap[key] = newNode;
        }
    }

    public void Clear()
    {
        lock (locker)
        {
            cacheMap.Clear();
            lruList.Clear();
        }
    }

    public bool TryGet(TKey key, out TValue value)
    {
        lock (locker)
        {
            // A read counts as a use: a hit moves the entry to the front, so reads also protect it
            // from eviction.
            if (cacheMap.TryGetValue(key, out var node))
            {
                // Move the accessed node to the front of the LRU list
                lruList.Remove(node);
                lruList.AddFirst(node);

                value = node.Value.Value;
                return true;
            }

            value = default;
            return false;
        }
    }

    private class CacheItem
    {
        public TKey Key;
        public TValue Value;
    }
}
