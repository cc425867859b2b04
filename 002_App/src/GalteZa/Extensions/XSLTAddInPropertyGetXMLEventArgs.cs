using System;

namespace GalteZa.Extensions
{
    /// <summary>
    /// Raised when an XSLT add-in property needs the XML it transforms.
    /// </summary>
    public class XSLTAddInPropertyGetXMLEventArgs : EventArgs
    {
        public XSLTAddInPropertyGetXMLEventArgs(INamedDorvetecCollection<IAddInPropertyValue> propertyValues, INamedDorvetecCollection<IAddInPropertyValue>[] parentPropertyValues, IAddInDataCache dataCache)
        {
            PropertyValues = propertyValues;
            ParentPropertyValues = parentPropertyValues;
            DataCache = dataCache;
        }

        public INamedDorvetecCollection<IAddInPropertyValue> PropertyValues { get; private set; }
        public INamedDorvetecCollection<IAddInPropertyValue>[] ParentPropertyValues { get; private set; }
        public IAddInDataCache DataCache { get; private set; }
        /// <summary>
        /// The only settable member. A handler writes the XML here, and it stays null until one
        /// does.
        /// </summary>
        public string XML { get; set; }
    }
}
