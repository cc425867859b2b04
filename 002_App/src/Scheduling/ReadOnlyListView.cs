/*
 * Presents a List<T> as read-only without copying it, so later changes to the list show through
 * the view. Reads, searches and copies forward to the list. Every mutating interface member throws
 * NotSupportedException. A public struct enumerator lets direct enumeration avoid boxing, while
 * interface enumeration boxes it. The non-generic IList members screen out values that cannot be a
 * T before casting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Scheduling {
    internal class ReadOnlyListView<T> : IList<T>, IReadOnlyList<T>, IList {
        public ReadOnlyListView(List<T> listToWrap) {
            _listToWrap = listToWrap;
            // Reusing the list's own SyncRoot means code that locks on the view and code that
            // locks on the list share one lock. Only when the check fails does the view get a
            // fresh object.
            if (_listToWrap is ICollection collection)
                _syncRoot = collection.SyncRoot;
            else
                _ = Interlocked.CompareExchange(ref _syncRoot, new object(), null!);
        }

        public int Count => _listToWrap.Count;
        public T this[int index] => _listToWrap[index];

        public bool Contains(T item) => _listToWrap.Contains(item);

        public void CopyTo(T[] array, int arrayIndex) => _listToWrap.CopyTo(array, arrayIndex);

        /// <summary>
        /// Returns the struct directly, so foreach over this call does not allocate. It still fails
        /// if the list changes mid-enumeration.
        /// </summary>
        public ListViewEnumerator GetListEnumerator() => new(_listToWrap.GetEnumerator());

        IEnumerator<T> IEnumerable<T>.GetEnumerator() => new ListViewEnumerator(_listToWrap.GetEnumerator());

        [SuppressMessage("ReSharper", "IgnoreThisDeclarationNullableAttribute")]
        IEnumerator IEnumerable.GetEnumerator() => new ListViewEnumerator(_listToWrap.GetEnumerator());

        public int IndexOf(T item) => _listToWrap.IndexOf(item);
        /// <summary>
        /// Gives subclasses the underlying list as a mutable IList&lt;T&gt;.
        /// </summary>
        protected IList<T> InnerList => _listToWrap;

        #region Explicit implmentations of ICollection<T>, ICollection, IList<T>, IList, IReadOnlyList<T>, IReadOnlyCollection<T>

        #region Explicit Implementation of ICollection<T>

        bool ICollection<T>.IsReadOnly => true;
        void ICollection<T>.Add(T item) => throw new NotSupportedException();

        void ICollection<T>.Clear() => throw new NotSupportedException();
        bool ICollection<T>.Remove(T item) => throw new NotSupportedException();

        #endregion

        #region Explicit Implementation of ICollection

        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => _syncRoot;

        void ICollection.CopyTo(Array array, int index) {
            if (array is null)
                throw new ArgumentNullException();

            if (array.Rank != 1)
                throw new ArgumentException();

            if (array.GetLowerBound(0) != 0)
                throw new ArgumentException();

            if (index < 0)
                throw new ArgumentOutOfRangeException();
            // Rejects the copy when fewer slots remain after index than there are items.
            if (array.Length - index < Count)
                throw new ArgumentException();

            if (array is T[] tArray)
                _listToWrap.CopyTo(tArray, index);
            else {
                //
                // Catch the obvious case assignment will fail.
                // We can't find all possible problems by doing the check though.
                // For example, if the element type of the Array is derived from T,
                // we can't figure out if we can successfully copy the element beforehand.
                //
                var targetType = array.GetType().GetElementType();
                var sourceType = typeof(T);
                // Element types must be related in one direction or the other. For example,
                // T=object with a string[] passes, because object is assignable from string.
                if (targetType is null || sourceType is null || (!targetType.IsAssignableFrom(sourceType) && !sourceType.IsAssignableFrom(targetType)))
                    throw new ArgumentException();

                // Any array of reference-type elements passes this check through array covariance.
                // An array of a value type, such as int[] with T=object, is rejected.
                if (!(array is object[] objects))
                    throw new ArgumentException();

                var count = _listToWrap.Count;
                try {
                    for (var i = 0; i < count; i++)
                        objects[index++] = _listToWrap[i];
                }
                catch (ArrayTypeMismatchException) {
                    // A store that fails midway leaves the earlier elements already written before
                    // the ArgumentException.
                    throw new ArgumentException();
                }
            }
        }

        #endregion

        #region Explicit Implementation of IList

        bool IList.IsFixedSize => true;
        bool IList.IsReadOnly => true;

        [SuppressMessage("ReSharper", "IgnoreThisDeclarationNullableAttribute")]
        object IList.this[int index] {
            get => _listToWrap[index];
            set => throw new NotSupportedException();
        }

        int IList.Add(object value) => throw new NotSupportedException();

        void IList.Clear() => throw new NotSupportedException();
        /// <summary>
        /// A null counts only when T allows null. So on a view of int, IndexOf(null) returns -1 and
        /// Contains("x") returns false, rather than throwing on the cast.
        /// </summary>
        static bool IsCompatibleObject(object value) => value is T || (value is null && default(T) is null);

        [SuppressMessage("ReSharper", "IgnoreThisDeclarationNullableAttribute")]
        bool IList.Contains(object value) => IsCompatibleObject(value) && Contains((T)value);

        [SuppressMessage("ReSharper", "IgnoreThisDeclarationNullableAttribute")]
        int IList.IndexOf(object value) => IsCompatibleObject(value) ? IndexOf((T)value) : -1;

        [SuppressMessage("ReSharper", "IgnoreThisDeclarationNullableAttribute")]
        void IList.Insert(int index, object value) => throw new NotSupportedException();

        [SuppressMessage("ReSharper", "IgnoreThisDeclarationNullableAttribute")]
        void IList.Remove(object value) => throw new NotSupportedException();

        void IList.RemoveAt(int index) => throw new NotSupportedException();

        #endregion

        #region Explicit Implementation of IList<T>

        T IList<T>.this[int index] {
            get => _listToWrap[index];
            set => throw new NotSupportedException();
        }

        void IList<T>.Insert(int index, T item) => throw new NotSupportedException();

        void IList<T>.RemoveAt(int index) => throw new NotSupportedException();

        #endregion

        #endregion

        /// <summary>
        /// Thin wrapper over the list's enumerator. Reset is not supported, so a fresh enumerator
        /// is needed to restart.
        /// </summary>
        public struct ListViewEnumerator : IEnumerator<T> {
            public ListViewEnumerator(List<T>.Enumerator inner) => _inner = inner;
            public T CurrentItem => _inner.Current;

            T IEnumerator<T>.Current => _inner.Current;

            object IEnumerator.Current => _inner.Current;

            public void Dispose() => _inner.Dispose();

            public bool MoveNext() => _inner.MoveNext();

            public void Reset() => throw new NotSupportedException();

            /// <summary>
            /// Not readonly, so MoveNext advances this stored enumerator in place instead of a
            /// defensive copy.
            /// </summary>
            private List<T>.Enumerator _inner;
        }

        private readonly      List<T> _listToWrap;
        private readonly      object  _syncRoot;
    }

    internal static class ReadOnlyListExtensions {
        /// <summary>
        /// Wraps the list in a view; no items are copied.
        /// </summary>
        public static ReadOnlyListView<T> AsReadOnly<T>(this List<T> list) => new ReadOnlyListView<T>(list);
    }
}
