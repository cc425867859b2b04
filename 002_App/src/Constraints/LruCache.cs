using System.Collections.Generic;

namespace Constraints {
    /// <summary>
    /// Dictionary of at most a fixed number of entries. Reading or adding an entry makes it the
    /// most recently used; adding past the capacity evicts the least recently used entry.
    /// </summary>
    internal class LruCache<TKey, TValue> {
        private readonly int capacity;
        private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> index;
        private readonly LinkedList<KeyValuePair<TKey, TValue>> order = new LinkedList<KeyValuePair<TKey, TValue>>();

        public LruCache(int capacity) {
            this.capacity = capacity < 1 ? 1 : capacity;
            index = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>(this.capacity);
        }

        public bool TryGetValue(TKey key, out TValue value) {
            if (index.TryGetValue(key, out LinkedListNode<KeyValuePair<TKey, TValue>> node)) {
                order.Remove(node);
                order.AddFirst(node);
                value = node.Value.Value;
                return true;
            }
            value = default(TValue);
            return false;
        }

        /// <summary>Adds the entry, or replaces the value of an existing key.</summary>
        public void Add(TKey key, TValue value) {
            if (index.TryGetValue(key, out LinkedListNode<KeyValuePair<TKey, TValue>> existing)) {
                order.Remove(existing);
                index.Remove(key);
            }
            LinkedListNode<KeyValuePair<TKey, TValue>> node = order.AddFirst(new KeyValuePair<TKey, TValue>(key, value));
            index.Add(key, node);
            while (index.Count > capacity) {
                LinkedListNode<KeyValuePair<TKey, TValue>> last = order.Last;
                order.RemoveLast();
                index.Remove(last.Value.Key);
            }
        }

        public bool Remove(TKey key) {
            if (index.TryGetValue(key, out LinkedListNode<KeyValuePair<TKey, TValue>> node)) {
                order.Remove(node);
                index.Remove(key);
                return true;
            }
            return false;
        }
    }
}
