using System;

namespace GalteZa.Extensions
{
    /// <summary>
    /// Raised when a list add-in property needs its list of values.
    /// </summary>
    public class ListAddInPropertyGetValuesEventArgs : EventArgs
    {
        public ListAddInPropertyGetValuesEventArgs(INamedDorvetecCollection<IAddInPropertyValue> propertyValues, INamedDorvetecCollection<IAddInPropertyValue>[] parentPropertyValues, IAddInDataCache dataCache, IFileServices fileServices)
        {
            PropertyValues = propertyValues;
            ParentPropertyValues = parentPropertyValues;
            DataCache = dataCache;
            FileServices = fileServices;
        }

        public INamedDorvetecCollection<IAddInPropertyValue> PropertyValues { get; private set; }
        public INamedDorvetecCollection<IAddInPropertyValue>[] ParentPropertyValues { get; private set; }
        public IAddInDataCache DataCache { get; private set; }
        public IFileServices FileServices { get; private set; }
        /// <summary>
        /// The only settable member. A handler stores the choices here, and it stays null until one
        /// does.
        /// </summary>
        public string[] Values { get; set; }
    }
}
