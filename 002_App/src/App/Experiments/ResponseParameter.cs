/*
 * Defines an experiment parameter that belongs to one experiment response. Its list of allowed
 * values comes from an experimentation add-in, which receives both the response and the parameter.
 * ReadResponseParameter builds such a parameter from XML and appends it to the response's
 * parameter list.
 */
using Localization;
using GalteZa;
using GalteZa.Extensions;
using System.Collections.Generic;
using System.Xml;
using Xml;

#pragma warning disable IDE0060

namespace App.Experiments
{
	internal class ResponseParameter : ExperimentParameterBase
	{
		private ExperimentResponse response;

		internal ResponseParameter(ExperimentResponse response, string name, ExperimentParameterType parameterType, string displayName, string description) : base(name, parameterType, displayName, description)
		{
            this.response = response;
		}

		/// <summary>
		/// Used only while reading XML; name, type and description are filled in afterwards by
		/// ReadXml.
		/// </summary>
		private ResponseParameter(ExperimentResponse response)
		{
            this.response = response;
		}

		internal ExperimentResponse GetResponse()
		{
			return this.response;
		}

		protected override IEnumerable<string> GetParameterListValuesFromAddIn(IExperimentationAddIn addIn)
		{
            // The add-in sees the owning response as well as this parameter, so values can differ
            // from one response to another.
            return addIn.GetResponseParameterListValues(this.response, this);
		}

		internal static ResponseParameter ReadResponseParameter(XmlReader reader, XmlReadContext context, ExperimentResponse response)
		{
			// Any other element yields null and is left unread, so callers can try other element
			// readers.
			if (reader.Name == ParameterElementName)
			{
				ResponseParameter parameter = new ResponseParameter(response);
				parameter.ReadXml(reader);
				// The parameter is added to the response's list as a side effect of reading, after
				// its XML has been consumed.
				response.GetParameterList().Add(parameter);
				return parameter;
			}
			return null;
		}
	}
}
