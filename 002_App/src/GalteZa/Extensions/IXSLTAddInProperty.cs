using System;

namespace GalteZa.Extensions
{
    public interface IXSLTAddInProperty : IAddInProperty
    {
        event EventHandler<XSLTAddInPropertyGetXMLEventArgs> GetXML;
        /// <summary>
        /// Takes the same property values, parent values and cache that the GetXML event args
        /// carry.
        /// </summary>
        string BuildXml(INamedDorvetecCollection<IAddInPropertyValue> namedPropertyValues, INamedDorvetecCollection<IAddInPropertyValue>[] hierarchicalProperties, IAddInDataCache dataCache);
    }
}
