using System;
using System.Collections.Generic;
using System.Linq;
using Bindings;
using Descriptors;
using Localization;
using GalteZa.Extensions;
using RalnoNor;
using ReplicationRunner;
using Tables;
using Observation = ReplicationRunner.Observation;

namespace Experimentation
{
    internal sealed partial class Experiment2
    {
        /// <summary>
        /// The small selectors and tests the experiment hands to list and LINQ calls. One shared
        /// instance serves every experiment; the delegates built from it are cached in the static
        /// fields by their callers.
        /// </summary>
        private sealed class ResponseFilters
        {
            /// <summary>
            /// Holds no instance fields, so one shared instance can serve every experiment without
            /// coordination.
            /// </summary>
            public static readonly ResponseFilters Instance = new ResponseFilters();

            /// <summary>
            /// Static and null until a caller assigns a delegate to it; this class never sets it.
            /// </summary>
            public static Func<BootstrapEntry, int, IEnumerable<ExperimentInputUncertaintyInputParameterSample>> InputSamplesSelector;

            public static Action<ObjectInstance> ScenarioResetter;

            public static Func<BoundTable, bool> ExportStartingFilter;

            public static Func<BoundTable, bool> ExportCompletedFilter;

            public bool HasResults(ResponseStatistics statistics)
            {
                // Any record at all counts as a result. Passing a null statistics object throws
                // rather than returning false.
                return statistics.ObservationRecords.Count > 0;
            }

            public bool HasResults(ScenarioObservations observations)
            {
                return observations.GetObservations().Count > 0;
            }

            public bool HasResults(InputUncertainty uncertainty)
            {
                return uncertainty.GetBootstrapEntries().Count > 0;
            }

            /// <summary>
            /// The as-cast plus ?. skips null and any instance that is not a ScenarioInstance, so
            /// it can run over a mixed list.
            /// </summary>
            public void ResetResponseResults(ObjectInstance instance)
            {
                (instance as ScenarioInstance)?.ClearResponseResults();
            }

            public void ResetInputParameterResults(ObjectInstance instance)
            {
                (instance as ScenarioInstance)?.ClearInputParameterResults();
            }

            public void ResetScenario(ObjectInstance instance)
            {
                (instance as ScenarioInstance)?.ResetResults();
            }

            public string GetBindingName(NamedDataBinding binding)
            {
                return binding.Name;
            }

            public string GetScenarioName(ObjectInstance instance)
            {
                return instance.InstanceName;
            }

            public bool HasDuplicates(IGrouping<string, ObjectInstance> group)
            {
                // Count() walks the group. True means two or more instances share this key.
                return group.Count() > 1;
            }

            public string GetGroupKey(IGrouping<string, ObjectInstance> group)
            {
                return group.Key;
            }

            public int GetObservationCount(ScenarioObservations observations)
            {
                return observations.GetObservations().Count;
            }

            public int GetObservationCount(ResponseStatistics statistics)
            {
                return statistics.ObservationRecords.Count;
            }

            public double GetObservationValue(Observation observation)
            {
                return observation.GetValue();
            }

            public double GetResponseValue(Observation observation)
            {
                // Returns the same value as GetObservationValue.
                return observation.GetValue();
            }

            /// <summary>
            /// Every sampled value of every input parameter in one bootstrap entry, tagged with
            /// the entry's position.
            /// </summary>
            public IEnumerable<ExperimentInputUncertaintyInputParameterSample> SelectInputSamples(BootstrapEntry entry, int bootstrapIndex)
            {
                foreach (Tuple<string, double[]> samples in entry.GetPrimaryResponse().Entries)
                {
                    // A parameter with no sample array is skipped instead of throwing. An empty
                    // array also yields nothing.
                    if (samples.Item2 == null)
                        continue;
                    // There is one sample per value. A parameter with 3 values in entry 2 yields 3
                    // samples, all tagged with index 2.
                    foreach (double value in samples.Item2)
                        yield return new ExperimentInputUncertaintyInputParameterSample(samples.Item1, bootstrapIndex, value);
                }
            }

            /// <summary>
            /// Tables that export while the experiment's scenario replications run.
            /// </summary>
            public bool IsExportStartingTable(BoundTable table)
            {
                // ScenarioReplication (3), not Replication (0), is the reason that marks a table
                // as exporting during the experiment's replications.
                return table.IsExportCandidate(TableExportReason.ScenarioReplication);
            }

            /// <summary>
            /// Tables that export when the experiment has run.
            /// </summary>
            public bool IsExportCompletedTable(BoundTable table)
            {
                return table.IsExportCandidate(TableExportReason.Experiment);
            }
        }

        /// <summary>
        /// Carries one response name into the per-entry projection of GetResponseValues.
        /// </summary>
        private sealed class ResponseValueSelector
        {
            /// <summary>
            /// Must be set before the projection is enumerated. Whatever it holds, null included,
            /// is passed straight to GetResponseValues.
            /// </summary>
            public string ResponseName;

            public IEnumerable<ExperimentInputUncertaintyResponseValue> SelectValues(BootstrapEntry entry, int bootstrapIndex)
            {
                // The iterator runs lazily, so ResponseName is read when enumeration happens, not
                // when SelectValues is called.
                foreach (double value in entry.GetResponseValues(ResponseName))
                    yield return new ExperimentInputUncertaintyResponseValue(bootstrapIndex, ResponseName, value);
            }
        }
    }
}
