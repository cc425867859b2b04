using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ReplicationRunner
{
    /// <summary>
    /// Keeps values, typically tasks, by key so that requests with the same key share one value.
    /// An entry not asked for within its lifetime is dropped, and a task that failed or was
    /// cancelled is made again on the next request. Dispose disposes the values made so far.
    /// </summary>
    internal class TaskCache<T> : IDisposable where T : class
    {
        private sealed class Entry
        {
            public Entry(Func<T> factory, TimeSpan lifetime)
            {
                Value = new Lazy<T>(factory, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
                Lifetime = lifetime;
                LastUsedUtc = DateTime.UtcNow;
            }

            public Lazy<T> Value { get; }

            public TimeSpan Lifetime { get; }

            public DateTime LastUsedUtc { get; set; }

            public bool IsExpired(DateTime nowUtc) => nowUtc - LastUsedUtc > Lifetime;
        }

        private readonly ConcurrentDictionary<string, Entry> entries = new ConcurrentDictionary<string, Entry>();

        /// <summary>
        /// Returns the value cached under <paramref name="key"/>, calling
        /// <paramref name="factory"/> only when there is none. The entry is kept until it goes
        /// unused for <paramref name="lifetime"/>.
        /// </summary>
        public T GetOrAdd(string key, Func<T> factory, TimeSpan lifetime)
        {
            DateTime now = DateTime.UtcNow;
            foreach (var expired in entries.Where(pair => pair.Value.IsExpired(now)).ToList())
            {
                RemoveEntry(expired);
            }

            bool created = false;
            Entry entry = entries.GetOrAdd(key, _ =>
            {
                created = true;
                return new Entry(factory, lifetime);
            });
            entry.LastUsedUtc = now;
            T value = entry.Value.Value;
            // A task that failed for an earlier request is made once more; one that failed now is
            // returned so that the caller sees the failure.
            if (!created && value is Task task && (task.IsFaulted || task.IsCanceled) && RemoveEntry(new KeyValuePair<string, Entry>(key, entry)))
            {
                entry = entries.GetOrAdd(key, _ => new Entry(factory, lifetime));
                entry.LastUsedUtc = now;
                value = entry.Value.Value;
            }
            return value;
        }

        /// <summary>
        /// Removes the pair only while the key still holds that same entry.
        /// </summary>
        private bool RemoveEntry(KeyValuePair<string, Entry> pair) => ((ICollection<KeyValuePair<string, Entry>>)entries).Remove(pair);

        /// <summary>
        /// Empties the cache and disposes each value made so far, or the result of each task that
        /// completed, when it is disposable.
        /// </summary>
        public void Dispose()
        {
            foreach (var pair in entries.ToList())
            {
                Entry entry;
                if (!entries.TryRemove(pair.Key, out entry) || !entry.Value.IsValueCreated)
                {
                    continue;
                }
                object value = entry.Value.Value;
                if (value is Task task)
                {
                    value = task.Status == TaskStatus.RanToCompletion ? task.GetType().GetProperty("Result")?.GetValue(task) : null;
                }
                (value as IDisposable)?.Dispose();
            }
        }
    }
}
