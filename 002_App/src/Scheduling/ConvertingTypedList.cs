/*
 * Wraps a data-bound typed list so that chosen property types are shown as strings. Create accepts
 * the source only if it is both an ITypedList and an IEnumerable, and only if at least one item
 * property matches a converter type. GetItemProperties then swaps each matching descriptor for a
 * ConvertedPropertyDescriptor that runs the converter on read. Enumeration and list names pass
 * straight through to the wrapped object, and an IList source gets a subclass that forwards list
 * operations too.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Scheduling {
    internal class ConvertingTypedList : ITypedList, IEnumerable<object> {
        public static ConvertingTypedList Create(object objectToWrap, (Type, Func<object, string>)[] typesAndCoverters) {
            if (objectToWrap is not ITypedList typedList) {
                return null;
            }
            if (objectToWrap is not IEnumerable enumerable) {
                return null;
            }
            // ToDictionary throws ArgumentException if the same type appears twice in the array.
            var dictionary = typesAndCoverters.ToDictionary((y) => y.Item1, (y) => y.Item2);
            // A property matches when its type is a key or derives from or implements a key.
            // Returning null here means callers should bind the original object instead.
            if (!typedList.GetItemProperties(Array.Empty<PropertyDescriptor>()).OfType<PropertyDescriptor>().Any((y) => dictionary.ContainsKey(y.PropertyType) || dictionary.Keys.Any((z) => z.IsAssignableFrom(y.PropertyType)))) {
                return null;
            }
            // An IList source is kept indexable and editable through the wrapper; other sources
            // only enumerate.
            return objectToWrap is IList list ? new ListBackedTypedList(typedList, enumerable, list, dictionary) : new ConvertingTypedList(typedList, enumerable, dictionary);
        }

        public ConvertingTypedList(ITypedList typedListToWrap, IEnumerable enumerableToWrap, Dictionary<Type, Func<object, string>> typesToConverters) {
            _ObjectToWrap = typedListToWrap;
            // Reference-element sequences are reused through covariance. Anything else goes
            // through OfType<object>, which also skips null items.
            _EnumerableToWrap = enumerableToWrap as IEnumerable<object> ?? enumerableToWrap.OfType<object>();
            _TypesToConverters = typesToConverters;
        }

        public IEnumerator<object> GetEnumerator() => _EnumerableToWrap.GetEnumerator();

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors) {
            PropertyDescriptorCollection itemProperties = _ObjectToWrap.GetItemProperties(listAccessors);
            var converted = itemProperties.OfType<PropertyDescriptor>().Where((y) => _TypesToConverters.ContainsKey(y.PropertyType) || _TypesToConverters.Keys.Any((z) => z.IsAssignableFrom(y.PropertyType))).ToArray();
            // When no property needs converting, the wrapped collection is returned as it is.
            if (!converted.Any())
                return itemProperties;
            var list = itemProperties.OfType<PropertyDescriptor>().ToList();
            // change the descriptors in the collection to descriptors that will convert the values
            foreach (var toReplace in converted) {
                // An exact type key wins. Otherwise the first assignable key in dictionary order
                // is used, so with an IEnumerable key, a List<int> property gets that key's
                // converter.
                var converter = !_TypesToConverters.TryGetValue(toReplace.PropertyType, out var value)
                                    ? _TypesToConverters.FirstOrDefault((y) => y.Key.IsAssignableFrom(toReplace.PropertyType)).Value
                                    : value;
                // Replacing the descriptor at its own index keeps the column order the wrapped
                // list reported.
                var idxOfPropToReplace = list.IndexOf(toReplace);
                list.RemoveAt(idxOfPropToReplace);
                list.Insert(idxOfPropToReplace, new ConvertedPropertyDescriptor(toReplace, converter));
            }

            return new PropertyDescriptorCollection(list.ToArray());
        }

        public string GetListName(PropertyDescriptor[] listAccessors) => _ObjectToWrap.GetListName(listAccessors);

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Also satisfies IList.IsReadOnly for the list-backed subclass, which inherits this
        /// member.
        /// </summary>
        public bool IsReadOnly => true;

        private ITypedList _ObjectToWrap { get; }
        private IEnumerable<object> _EnumerableToWrap { get; }
        private Dictionary<Type, Func<object, string>> _TypesToConverters { get; }

        /// <summary>
        /// Every IList member forwards unchanged to the wrapped list, so edits through the wrapper
        /// change the source.
        /// </summary>
        private class ListBackedTypedList : ConvertingTypedList, IList {
            public ListBackedTypedList(ITypedList typedListToWrap, IEnumerable enumerableToWrap, IList listToWrap, Dictionary<Type, Func<object, string>> typesToConverters) : base(typedListToWrap, enumerableToWrap, typesToConverters) => ListToWrap = listToWrap;

            public bool IsFixedSize => ListToWrap.IsFixedSize;
            public int Count => ListToWrap.Count;
            public object SyncRoot => ListToWrap.SyncRoot;
            public bool IsSynchronized => ListToWrap.IsSynchronized;

            public int Add(object value) => ListToWrap.Add(value);

            public bool Contains(object value) => ListToWrap.Contains(value);

            public void Clear() => ListToWrap.Clear();

            public int IndexOf(object value) => ListToWrap.IndexOf(value);

            public void Insert(int index, object value) => ListToWrap.Insert(index, value);

            public void Remove(object value) => ListToWrap.Remove(value);

            public void RemoveAt(int index) => ListToWrap.RemoveAt(index);

            public void CopyTo(Array array, int index) => ListToWrap.CopyTo(array, index);

            public object this[int index] {
                get => ListToWrap[index];
                set => ListToWrap[index] = value;
            }

            private IList ListToWrap { get; }
        }
    }

    internal class ConvertedPropertyDescriptor : PropertyDescriptor {
        /// <summary>
        /// Passing null attributes gives the new descriptor no attributes of its own; only the name
        /// is carried over.
        /// </summary>
        public ConvertedPropertyDescriptor(PropertyDescriptor toWrap, Func<object, string> converter) : base(toWrap.Name, null) {
            _Wrapped = toWrap;
            _Converter = converter;
        }

        public override Type ComponentType => _Wrapped.ComponentType;
        public override bool IsReadOnly => true;
        public override Type PropertyType => typeof(string);
        public override bool CanResetValue(object component) => false;

        /// <summary>
        /// Reads the wrapped property's real value, then formats it. A missing converter yields an
        /// empty string.
        /// </summary>
        public override object GetValue(object component) => _Converter is null ? string.Empty : _Converter(_Wrapped.GetValue(component));

        public override void ResetValue(object component) { }
        /// <summary>
        /// Writes are silently ignored, which matches the read-only, string-typed view.
        /// </summary>
        public override void SetValue(object component, object value) { }
        public override bool ShouldSerializeValue(object component) => false;

        private PropertyDescriptor _Wrapped { get; }
        private Func<object, string> _Converter { get; }
    }
}
