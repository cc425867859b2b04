using System;
using System.Collections.Generic;
using System.Linq;

namespace Storage
{
    /// <summary>
    /// The properties of the definition's items whose value is in error (an expression that
    /// doesn't compile, a value out of range). Items report an error when they find one and clear
    /// it when the value is good again; views and checks read the set.
    /// </summary>
    internal partial class ObjectDefinition
    {
        private readonly HashSet<KeyValuePair<object, string>> propertyErrors = new HashSet<KeyValuePair<object, string>>();

        /// <summary>
        /// Raised when a property of an item enters or leaves the error set.
        /// </summary>
        public event EventHandler PropertyErrorsChanged;

        public void SetPropertyError(object owner, string propertyName)
        {
            if (owner == null)
                throw new ArgumentNullException(nameof(owner));
            if (propertyErrors.Add(new KeyValuePair<object, string>(owner, propertyName)))
                PropertyErrorsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void ClearPropertyError(object owner, string propertyName)
        {
            if (owner == null)
                throw new ArgumentNullException(nameof(owner));
            if (propertyErrors.Remove(new KeyValuePair<object, string>(owner, propertyName)))
                PropertyErrorsChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool HasPropertyError(object owner, string propertyName)
        {
            return propertyErrors.Contains(new KeyValuePair<object, string>(owner, propertyName));
        }

        public bool HasPropertyError(object owner)
        {
            return propertyErrors.Any(entry => ReferenceEquals(entry.Key, owner));
        }

        public bool HasPropertyErrors => propertyErrors.Count > 0;

        /// <summary>
        /// The names of the properties of the item that are in error.
        /// </summary>
        public IEnumerable<string> GetPropertyErrors(object owner)
        {
            return propertyErrors.Where(entry => ReferenceEquals(entry.Key, owner)).Select(entry => entry.Value).ToList();
        }
    }
}
