/*
 * Holds the data of one bootstrap entry: a collection of input samples, reached through
 * GetPrimaryResponse, and named lists of response values filled one at a time by AddResponseValue.
 * The query methods count and average those lists, with unknown names giving zero, an empty
 * sequence or NaN. WriteXml saves both parts inside a BootstrapEntry element.
 * ReadBootstrapEntryFrom builds a new entry and fills it through ReadEntry, which accepts the
 * sample collection's own element plus two kinds of response lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Localization;

namespace ReplicationRunner
{
	internal class BootstrapEntry
    {
        private readonly InputSampleCollection inputSamples = new InputSampleCollection();
        /// <summary>
        /// Maps a response name to its values in the order they were added; lists are created on
        /// first use, so a key exists only once a value has been added or read for it.
        /// </summary>
        private readonly Dictionary<string, List<double>> responseValues = new Dictionary<string, List<double>>();

        internal InputSampleCollection GetPrimaryResponse()
        {
            return inputSamples;
        }

        internal void AddResponseValue(string responseName, double value)
        {
            List<double> lst = null;
            if ( !responseValues.TryGetValue(responseName, out lst) )
            {
                lst = new List<double>();
                responseValues[responseName] = lst;
            }

            lst.Add(value);
        }

        /// <summary>
        /// Uses the count of whichever list the dictionary enumerates first, so it matches
        /// GetResponseCount only when every response holds the same number of values; with no
        /// responses it returns 0.
        /// </summary>
        internal int GetObservationCount()
        {
            if (responseValues.Values.Any())
                return responseValues.Values.First().Count;
            else
                return 0;
        }

        internal bool HasResponse(string ResponseName)
        {
            List<double> lst = null;
            // True only when the name is present and its list holds at least one value.
            return responseValues.TryGetValue(ResponseName, out lst) && lst.Count > 0;
        }

        internal int GetResponseCount(string ResponseName)
        {
            List<double> lst = null;
            if( responseValues.TryGetValue(ResponseName, out lst) )
                return lst.Count;

            return 0;
        }

        internal IEnumerable<double> GetResponseValues(string ResponseName)
        {
            List<double> lst = null;
            // Returns the stored list itself, not a copy.
            if (responseValues.TryGetValue(ResponseName, out lst))
                return lst;

            return Enumerable.Empty<double>();
        }

        public double GetResponseMean(string responseName)
        {
            List<double> lst = null;
            // Values are summed in ascending order before dividing by the count; an empty list
            // gives 0/0, which is NaN, the same result as an unknown name.
            if (responseValues.TryGetValue(responseName, out lst))
                return lst.OrderBy(n => n).Sum() / lst.Count;

            return double.NaN;
        }

        #region SERIALIZATION
        private const string BootstrapEntryElement = "BootstrapEntry";
        private const string PrimaryResponseObservationsElement = "PrimaryResponseObservations";
        private const string PrimaryResponseObservationElement = "PrimaryResponseObservation";
        private const string ResponseObservationsElement = "ResponseObservations";
        private const string ResponseObservationElement = "ResponseObservation";

        public void WriteXml(System.Xml.XmlWriter xw)
        {
            xw.WriteStartElement(BootstrapEntryElement);

            if( GetPrimaryResponse() != null )
                GetPrimaryResponse().WriteXml(xw);

            // One ResponseObservations element per response name, each holding one
            // ResponseObservation element per value in stored order.
            foreach( var kvp in responseValues )
            {
                xw.WriteStartElement(ResponseObservationsElement);
                Xml.XmlFormatter.WriteAttributeIfNotEmpty(xw, "Name", kvp.Key);

                foreach( var d in kvp.Value )
                {
                    xw.WriteStartElement(ResponseObservationElement);
                    Xml.XmlFormatter.WriteDoubleAttribute(xw, "Value", d, 0d);
                    xw.WriteEndElement();
                }
                xw.WriteEndElement();
            }
            xw.WriteEndElement();
        }

        private void ReadEntry(System.Xml.XmlReader xr, string primaryResponseName)
        {
            Xml.XmlFormatter.ReadSimpleElement(xr, BootstrapEntryElement, null, entryReader => {
                        // Each child of BootstrapEntry is offered first to the sample collection's
                        // ReadXml, then matched against PrimaryResponseObservations and
                        // ResponseObservations; returning true reports that the child was handled,
                        // false that none of the three matched.
                        if (GetPrimaryResponse().ReadXml(xr))
                            return true;

                        string ResponseNameId = null;

                        // WriteXml never produces this element; values found under it are filed
                        // under primaryResponseName, which the caller supplies.
                        if (Xml.XmlFormatter.ReadSimpleElement(entryReader, PrimaryResponseObservationsElement, null, primaryReader =>
                                Xml.XmlFormatter.ReadSimpleElement(primaryReader, PrimaryResponseObservationElement, valueReader => {
                                        List<double> lst = null;
                                        if (!responseValues.TryGetValue(primaryResponseName, out lst))
                                        {
                                            lst = new List<double>();
                                            responseValues[primaryResponseName] = lst;
                                        }
                                        Xml.XmlFormatter.ReadBoolAttribute(valueReader, "Value", (double value) => lst.Add(value));
                                    }, null)))
                            return true;

                        // The Name attribute is captured in ResponseNameId by the attribute
                        // callback, and each ResponseObservation value in the body is then
                        // appended to the list for that name.
                        if (Xml.XmlFormatter.ReadSimpleElement(entryReader, ResponseObservationsElement, attributeReader => {
                                Xml.XmlFormatter.ReadBoolAttribute(attributeReader, "Name", (string RN) => ResponseNameId = RN);
                            }, observationsReader =>
                                Xml.XmlFormatter.ReadSimpleElement(observationsReader, ResponseObservationElement, valueReader => {
                                        List<double> lst = null;
                                        if (!responseValues.TryGetValue(ResponseNameId, out lst))
                                        {
                                            lst = new List<double>();
                                            responseValues[ResponseNameId] = lst;
                                        }
                                        Xml.XmlFormatter.ReadBoolAttribute(valueReader, "Value", (double value) => lst.Add(value));
                                    }, null)))
                            return true;

                        return false;
                    });
        }

        public static BootstrapEntry ReadBootstrapEntryFrom(XmlReader xr, string ResponseName)
        {
            // Returns null without reading anything when the reader is not positioned on a
            // BootstrapEntry element.
            if( xr.Name == BootstrapEntryElement )
            {
                BootstrapEntry rv = new BootstrapEntry();
                rv.ReadEntry(xr, ResponseName);
                return rv;
            }

            return null;
        }
        #endregion
    }
}
