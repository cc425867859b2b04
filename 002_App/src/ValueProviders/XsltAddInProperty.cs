/*
 * String property whose XML comes from GetXML handlers: BuildXml packs the caller's property
 * values, hierarchy and data cache into event args, raises the event and returns whatever XML the
 * args hold afterwards.
 */
using System;

namespace ValueProviders
{
	internal class XsltAddInProperty : ModelHelpers.AddInPropertyBase, GalteZa.Extensions.IXSLTAddInProperty, GalteZa.Extensions.IAddInProperty
	{

		public XsltAddInProperty(string name)
			: base(name, typeof(string), string.Empty)
		{
		}

		public event EventHandler<GalteZa.Extensions.XSLTAddInPropertyGetXMLEventArgs> GetXML;

		public string BuildXml(GalteZa.INamedDorvetecCollection<GalteZa.Extensions.IAddInPropertyValue> namedPropertyValues, GalteZa.INamedDorvetecCollection<GalteZa.Extensions.IAddInPropertyValue>[] hierarchicalProperties, GalteZa.Extensions.IAddInDataCache dataCache)
		{
			GalteZa.Extensions.XSLTAddInPropertyGetXMLEventArgs xsltAddInPropertyGetXMLEventArgs = new GalteZa.Extensions.XSLTAddInPropertyGetXMLEventArgs(namedPropertyValues, hierarchicalProperties, dataCache);

			// With no handler attached the event is skipped and the args' XML is returned
			// untouched.
			GetXML?.Invoke(this, xsltAddInPropertyGetXMLEventArgs);

			return xsltAddInPropertyGetXMLEventArgs.XML;
		}
	}
}
