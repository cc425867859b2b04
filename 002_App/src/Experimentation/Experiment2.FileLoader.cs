using System;
using System.IO;
using System.Xml;
using App.Experiments;
using Dorvetec.DorvetecEnums;
using Localization;
using Xml;

namespace Experimentation
{
    internal sealed partial class Experiment2
    {
        /// <summary>
        /// Reads one Experiment element as WriteXml wrote it: the settings from its attributes,
        /// then warm-up, add-in, parameters, scenarios, controls, responses, constraints, the
        /// statistics summary and the results kept in archive entries. Elements it does not
        /// know go to the read delegate, if one is given.
        /// </summary>
        private sealed class ExperimentFileLoader
        {
            public XmlReadContext Host;

            public Experiment2 Experiment;

            public XmlReader Reader;

            public ProjectInfo.ExperimentReadDelegate ReadDelegate;

            // Set when results were read from an archive entry (a FileRef).
            public bool FileRefLoaded;

            public void ReadAttributes(XmlReader reader)
            {
                XmlFormatter.ReadBoolAttribute(reader, "Name", (string name) => Experiment.Name = name);
                XmlFormatter.ReadEnumAttributeWithOptions<StatisticConfidenceIntervalType>(reader, "ConfidenceLevel", true, Experiment.SetConfidenceIntervalType);
                XmlFormatter.ReadBoolAttribute(reader, "LowerPercentile", (int value) => Experiment.SetLowerPercentile(value));
                XmlFormatter.ReadBoolAttribute(reader, "UpperPercentile", (int value) => Experiment.SetUpperPercentile(value));
                XmlFormatter.ReadBoolAttribute(reader, "DefaultReplications", (int value) => Experiment.DefaultReplicationsRequired = value);
                XmlFormatter.ReadBoolAttribute(reader, "ConcurrentReplicationLimit", (int value) => Experiment.SetReplicationCount(value));
                XmlFormatter.ReadEnumAttributeWithOptions<ReplicationRunType>(reader, "ReplicationRunner", true, Experiment.SetReplicationRunType);
                XmlFormatter.ReadBoolAttribute(reader, "DistributeRuns", (bool value) => Experiment.SetStopOnTarget(value));
                // Written only when false, so a missing attribute leaves the default (true).
                XmlFormatter.ReadBoolAttribute(reader, "GenerateStatistics", (bool value) => Experiment.SetResetOnStart(value));
                XmlFormatter.ReadBoolAttribute(reader, "NumberOfReplicationsPerInputUncertaintyBootstrap", (int value) => Experiment.SetReplicationsPerBootstrap(value));
                XmlFormatter.ReadBoolAttribute(reader, "UseControlValuesWhenGeneratingScenarioNames", (bool value) => Experiment.SetUseCustomSeed(value));
            }

            public bool ReadBody(XmlReader reader)
            {
                return ReadWarmup(reader)
                    || ReadAddIn(reader)
                    || XmlFormatter.ReadSimpleElement(reader, "Parameters", null, body => ExperimentParameter.ReadParameter(body, Host, Experiment) != null)
                    || XmlFormatter.ReadSimpleElement(reader, "Scenarios", null, body => ScenarioInstance.ReadScenario(body, Host, Experiment) != null)
                    || XmlFormatter.ReadSimpleElement(reader, "Controls", null, body => ExperimentControl.ReadControl(body, Host, Experiment) != null)
                    || XmlFormatter.ReadSimpleElement(reader, "Responses", null, body => ExperimentResponse.ReadResponse(body, Host, Experiment) != null)
                    || XmlFormatter.ReadSimpleElement(reader, "Constraints", null, body => ExperimentConstraint.FromXml(body, Host, Experiment) != null)
                    || Experiment.GetStatisticsCollector().ReadSummaryFrom(reader, Host, Experiment)
                    || ReadResults(reader, ResponseResultsElement, Experiment.ReadResponseResults)
                    || ReadResults(reader, InputParameterResultsElement, Experiment.ReadInputParameterResults)
                    || ReadResults(reader, InputUncertaintyElementName, Experiment.ReadUncertaintyResults)
                    || (ReadDelegate != null && ReadDelegate(Experiment, reader, Host));
            }

            private bool ReadWarmup(XmlReader reader)
            {
                return XmlFormatter.ReadSimpleElement(reader, "Warmup", attributes =>
                {
                    // The units come first, so the value is kept in the unit it was saved in.
                    XmlFormatter.ReadBoolAttribute(attributes, "Units", (string units) => Experiment.SetWarmupPeriodTimeUnit(ComponentExtensions.UnitConversions.FindUnitId(UnitType.Time, units)));
                    XmlFormatter.ReadBoolAttribute(attributes, "Value", (double value) => Experiment.SetWarmupPeriod(value));
                }, null);
            }

            private bool ReadAddIn(XmlReader reader)
            {
                return XmlFormatter.ReadSimpleElement(reader, "AddIn", attributes =>
                {
                    string name = attributes.GetAttribute("Name");
                    string id = attributes.GetAttribute("Id");
                    if (Guid.TryParse(id, out Guid addInId) && addInId != Guid.Empty)
                    {
                        Experiment.SetAddInRegistration(new AddInRegistration(addInId, name));
                    }
                }, null);
            }

            /// <summary>
            /// A results element holds a FileRef naming the archive entry the results were
            /// written to; the entry is read with the given reader.
            /// </summary>
            private bool ReadResults(XmlReader reader, string elementName, Action<Stream> readEntry)
            {
                return XmlFormatter.ReadSimpleElement(reader, elementName, null, body => XmlFormatter.ReadSimpleElement(body, "FileRef", attributes =>
                {
                    string entryName = attributes.GetAttribute("Name");
                    if (string.IsNullOrEmpty(entryName))
                    {
                        return;
                    }
                    using (Stream stream = Host.Archive().OpenReadStream(entryName))
                    {
                        if (stream != null)
                        {
                            readEntry(stream);
                            FileRefLoaded = true;
                        }
                    }
                }, null));
            }
        }

        /// <summary>
        /// Reads back the fragment CloneExperiment wrote: the experiment element becomes a new
        /// experiment of the source's model session.
        /// </summary>
        private sealed class FragmentContext
        {
            public Experiment2 Source;

            public ProjectInfo.ExperimentReadDelegate Context;

            public XmlReadContext Host;

            public Experiment2 Result;

            public bool ReadResponse(XmlReader reader)
            {
                Experiment2 experiment = ReadExperiment(reader, Host, Source.GetModelSession(), Context);
                if (experiment == null)
                {
                    return false;
                }
                Result = experiment;
                return true;
            }
        }
    }
}
