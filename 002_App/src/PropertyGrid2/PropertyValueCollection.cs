/*
 * Stores name/value string pairs in a List and exposes them through the collection interface by
 * name, by index and by enumeration. The name lookup returns the first entry matched by
 * StringExtensions.IsSameIgnoreCaseAlt, so later entries with a duplicate name are never found by
 * name, and an unknown name gives null.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GalteZa;
using GalteZa.Extensions;
using ComponentExtensions;

namespace PropertyGrid2
{
    /// <summary>
    /// Lets the grid look up property values by name or by position through the Dorvetec collection
    /// interfaces while keeping List storage.
    /// </summary>
    internal class PropertyValueCollection : List<PropertyValue>, INamedDorvetecCollection<IGridDataModelPropertyValue>
    {
        #region INamedDorvetecCollection<GalteZa.Extensions.IGridDataModelPropertyValue> Members
        /// <summary>
        /// A linear scan on each call, stopping at the first match.
        /// </summary>
        public GalteZa.Extensions.IGridDataModelPropertyValue this[string name] => Enumerable.FirstOrDefault<PropertyValue>(this, value => StringExtensions.IsSameIgnoreCaseAlt(value.Name, name));
        #endregion

        IGridDataModelPropertyValue IDorvetecCollection<IGridDataModelPropertyValue>.this[int index]
        {
            get
            {
                // Forwards to the List indexer, so an index outside 0..Count-1 throws
                // ArgumentOutOfRangeException.
                return base[index];
            }
        }

        IEnumerator<IGridDataModelPropertyValue> IEnumerable<IGridDataModelPropertyValue>.GetEnumerator()
        {
            // Reuses the List enumerator through IEnumerable<T> covariance, which works because
            // PropertyValue implements the interface.
            return ((IEnumerable<PropertyValue>)this).GetEnumerator();
        }
    }

    /// <summary>
    /// Both strings are fixed at construction and may be null.
    /// </summary>
    internal class PropertyValue : GalteZa.Extensions.IGridDataModelPropertyValue
    {
        private readonly string name;
        private readonly string stringValue;

        public PropertyValue(string name, string stringValue)
        {
            this.name = name;
            this.stringValue = stringValue;
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public string StringValue
        {
            get
            {
                return stringValue;
            }
        }
    }
}
