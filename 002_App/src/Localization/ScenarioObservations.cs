/*
 * Collects the observed values for one scenario instance and one input parameter name, each tagged
 * with a replication number, and writes or reads them as an Observations element.
 * ReadScenarioObservations is the entry point for loading: it resolves the Scenario attribute to
 * an instance of the experiment and records that instance's position. It then fills the list
 * through the chain ReadObservations, ReadObservation and ReadObservationAttributes, which ends in
 * AddObservation.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using ReplicationRunner;

namespace Localization
{
    internal class ScenarioObservations
    {
        private readonly string inputParameter;
        public readonly Experimentation.ScenarioInstance Scenario;
        /// <summary>
        /// Position of Scenario in the experiment's instance list; ReadScenarioObservations sets it
        /// to the loop index of the matching instance.
        /// </summary>
        private int scenarioIndex;
        private const string ObservationsElement = "Observations";
        private readonly List<Observation> observations = new List<Observation>();

        internal ScenarioObservations(Experimentation.ScenarioInstance scenario, string inputParameter, int scenarioIndex)
        {
            this.Scenario = scenario;
            this.inputParameter = inputParameter;
            this.scenarioIndex = scenarioIndex;
        }

        public string GetInputParameter()
        {
            return inputParameter;
        }

        public int GetScenarioIndex()
        {
            return scenarioIndex;
        }

        /// <summary>
        /// Returns the internal list itself, so changes made by callers show up in later WriteXml
        /// output.
        /// </summary>
        public List<Observation> GetObservations()
        {
            return observations;
        }

        internal void AddObservation(double value, int repNumber)
        {
            observations.Add(new Observation(value, repNumber));
        }

        public void WriteXml(XmlWriter xw)
        {
            xw.WriteStartElement(ObservationsElement);
            Xml.XmlFormatter.WriteAttribute(xw, "Scenario", Scenario.InstanceName);
            Xml.XmlFormatter.WriteAttribute(xw, "InputParameter", GetInputParameter());
            foreach (Observation observation in observations)
            {
                xw.WriteStartElement("Observation");
                // Values are formatted with the invariant culture, so for example 0.5 is written
                // with a period whatever the machine's locale.
                Xml.XmlFormatter.WriteAttribute(xw, "Value", observation.GetValue().ToString(CultureInfo.InvariantCulture));
                // A replication number of -1 marks an observation with no replication, and the
                // RepNum attribute is then left out; reading restores -1 when it is absent.
                if (observation.GetReplication() != -1)
                    Xml.XmlFormatter.WriteIntAttributeIfChanged(xw, "RepNum", observation.GetReplication(), -1);
                xw.WriteEndElement();
            }
            xw.WriteEndElement();
        }

        private void ReadObservations(XmlReader xr)
        {
            Xml.XmlFormatter.ReadSimpleElement(xr, ObservationsElement, null, ReadObservation);
        }

        public static ScenarioObservations ReadScenarioObservations(XmlReader xr, Experimentation.Experiment2 experiment)
        {
            if (xr.Name == ObservationsElement)
            {
                var scenarioName = xr.GetAttribute("Scenario");
                var parameterName = xr.GetAttribute("InputParameter");

                Experimentation.ScenarioInstance scenario = null;
                int scenarioNo = 0;

                // Instance names are compared ignoring case and the first match wins; its loop
                // index becomes the scenario index.
                for (int i = 0; i < experiment.GetInstances().Count; ++i)
                {
                    var candidate = experiment.GetInstances()[i] as Experimentation.ScenarioInstance;
                    if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(candidate.InstanceName, scenarioName))
                    {
                        scenario = candidate;
                        scenarioNo = i;
                        break;
                    }
                }

                if (scenario != null)
                {
                    var rv = new ScenarioObservations(scenario, parameterName, scenarioNo);
                    rv.ReadObservations(xr);
                    return rv;
                }
            }

            // Null is returned both when the reader is not on an Observations element and when no
            // instance carries the named scenario.
            return null;
        }

        private bool ReadObservation(XmlReader xr)
        {
            return Xml.XmlFormatter.ReadSimpleElement(xr, "Observation", ReadObservationAttributes, null);
        }

        private void ReadObservationAttributes(XmlReader xr)
        {
            // NaN and -1 are the fallbacks kept when the Value or RepNum attribute is missing, and
            // an observation is added either way.
            double value = double.NaN;
            Xml.XmlFormatter.ReadBoolAttribute(xr, "Value", (double dbl) => value = dbl);
            int repNumber = -1;
            Xml.XmlFormatter.ReadBoolAttribute(xr, "RepNum", (int rep) => repNumber = rep);
            AddObservation(value, repNumber);
        }
    }
}
