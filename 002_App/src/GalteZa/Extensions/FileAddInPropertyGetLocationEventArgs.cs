using System;

namespace GalteZa.Extensions
{
    /// <summary>
    /// Raised when a file add-in property needs the location of its file.
    /// </summary>
    public class FileAddInPropertyGetLocationEventArgs : EventArgs
    {
        /// <summary>
        /// The arguments are stored as given, with no null checks.
        /// </summary>
        public FileAddInPropertyGetLocationEventArgs(INamedDorvetecCollection<IAddInPropertyValue> propertyValues, INamedDorvetecCollection<IAddInPropertyValue>[] parentPropertyValues, IAddInDataCache dataCache)
        {
            PropertyValues = propertyValues;
            ParentPropertyValues = parentPropertyValues;
            DataCache = dataCache;
        }

        public INamedDorvetecCollection<IAddInPropertyValue> PropertyValues { get; private set; }
        public INamedDorvetecCollection<IAddInPropertyValue>[] ParentPropertyValues { get; private set; }
        public IAddInDataCache DataCache { get; private set; }
        /// <summary>
        /// This is the only settable member. A handler writes the file location here, and it stays
        /// null if no handler does.
        /// </summary>
        public string Location { get; set; }
    }
}
