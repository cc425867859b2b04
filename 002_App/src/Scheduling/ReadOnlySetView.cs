/*
 * Gives a read-only, struct-based view over a HashSet in which a missing set behaves as an empty
 * one. Both Empty and default(ReadOnlySetView<T>) hold no set. In that case Count is 0, lookups
 * return false, copying does nothing and enumeration yields nothing. GetSet still exposes the
 * underlying set, or null.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Scheduling {
    internal readonly struct ReadOnlySetView<T> : IReadOnlyCollection<T> {
        public ReadOnlySetView(HashSet<T> hashSet) => _hashSet = hashSet;

        /// <summary>
        /// Used only to build Empty; passing false throws so the constructor cannot create anything
        /// else.
        /// </summary>
        private ReadOnlySetView(bool isEmpty) {
            if (!isEmpty)
                throw new ArgumentException("bIsEmpty");
            _hashSet = null;
        }
        public static readonly ReadOnlySetView<T> Empty = new(true);

        public HashSet<T> GetSet() => _hashSet;

        public bool IsNullSet => _hashSet is null;

        public int Count => _hashSet?.Count ?? 0;

        public bool ContainsItem(T item) => _hashSet?.Contains(item) ?? false;

        public void CopyItemsTo(T[] array, int arrayIndex) => _hashSet?.CopyTo(array, arrayIndex);

        /// <summary>
        /// SetEquals ignores order and duplicates, so {1,2} equals [2,1,1]. A null set equals only
        /// a null or empty array. When a set is present, values must not be null.
        /// </summary>
        public bool EqualsItems(T[] values) => _hashSet is null ? values is null || values.Length == 0 : _hashSet.SetEquals(values);

        /// <summary>
        /// With no set, a default enumerator is paired with valid=false, so MoveNext returns false
        /// without touching it.
        /// </summary>
        public SetViewEnumerator GetEnumeratorView() => new SetViewEnumerator(_hashSet?.GetEnumerator() ?? default, _hashSet is not null);

        #region Explicit Implementations
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => new SetViewEnumerator(_hashSet?.GetEnumerator() ?? default, _hashSet is not null);
        IEnumerator IEnumerable.GetEnumerator() => new SetViewEnumerator(_hashSet?.GetEnumerator() ?? default, _hashSet is not null);
        #endregion

        public struct SetViewEnumerator : IEnumerator<T> {
            public SetViewEnumerator(HashSet<T>.Enumerator inner, bool valid) {
                _inner = inner;
                _valid = valid;
            }
            public T Current => _valid ? _inner.Current : default;
            object IEnumerator.Current => _valid ? _inner.Current : default(T);

            /// <summary>
            /// Dispose reaches the inner enumerator only for a real set, not the default
            /// placeholder.
            /// </summary>
            public void Dispose() {
                if (_valid)
                    _inner.Dispose();
            }

            public bool MoveNext() => _valid && _inner.MoveNext();

            public void Reset() => throw new NotSupportedException();

            /// <summary>
            /// Mutable field so MoveNext advances the stored enumerator rather than a copy.
            /// </summary>
            private HashSet<T>.Enumerator _inner;
            private readonly bool _valid;
        }

        private readonly HashSet<T> _hashSet;
    }
}
