using System.Collections;

namespace Buffers
{
    /// <summary>
    /// A bound list that supplies the drop-down choices of its columns.
    /// </summary>
    internal interface IBindingSource
    {
        /// <summary>
        /// The choices for the named column of the given item, or null when the column has none.
        /// </summary>
        IList GetValuesFor(string propertyName, object item);
    }
}
