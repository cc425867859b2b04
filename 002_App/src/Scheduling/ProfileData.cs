using System;
using System.Collections.Generic;

namespace Scheduling {
    /// <summary>
    /// Timings a run's profiler collects: for each named scope (and the model element it was
    /// opened for) the number of calls, the wall-clock time spent inside it and the part of that
    /// time not spent in nested scopes. A model keeps one instance and clears it when a profiled
    /// run starts.
    /// </summary>
    internal class ProfileData {
        private readonly Dictionary<EntryKey, Entry> entries = new Dictionary<EntryKey, Entry>();

        /// <summary>Timings of one scope name for one owner.</summary>
        internal sealed class Entry {
            public Entry(string name, object owner) {
                Name = name;
                Owner = owner;
            }

            public string Name { get; }

            /// <summary>The element definition or step the scope was opened for, or null.</summary>
            public object Owner { get; }

            public int Calls { get; internal set; }

            /// <summary>Wall-clock time inside the scope, nested scopes included.</summary>
            public TimeSpan TotalTime { get; internal set; }

            /// <summary>Wall-clock time inside the scope less the time of its nested scopes.</summary>
            public TimeSpan SelfTime { get; internal set; }
        }

        private struct EntryKey : IEquatable<EntryKey> {
            private readonly string name;
            private readonly object owner;

            public EntryKey(string name, object owner) {
                this.name = name;
                this.owner = owner;
            }

            public bool Equals(EntryKey other) => string.Equals(name, other.name, StringComparison.Ordinal) && ReferenceEquals(owner, other.owner);

            public override bool Equals(object obj) => obj is EntryKey other && Equals(other);

            public override int GetHashCode() {
                int hash = name == null ? 0 : StringComparer.Ordinal.GetHashCode(name);
                return owner == null ? hash : hash * 31 + System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(owner);
            }
        }

        /// <summary>The timings, one entry per scope name and owner.</summary>
        public IEnumerable<Entry> Entries => entries.Values;

        public void Reset() {
            entries.Clear();
        }

        /// <summary>Adds one call of the scope with its total and self time.</summary>
        public void Record(string name, object owner, TimeSpan totalTime, TimeSpan selfTime) {
            EntryKey key = new EntryKey(name, owner);
            if (!entries.TryGetValue(key, out Entry entry)) {
                entry = new Entry(name, owner);
                entries.Add(key, entry);
            }
            entry.Calls++;
            entry.TotalTime += totalTime;
            entry.SelfTime += selfTime;
        }
    }
}
