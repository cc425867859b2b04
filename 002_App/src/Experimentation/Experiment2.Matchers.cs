using Bindings;
using ComponentExtensions;
using Localization;
using ModelElements;
using ReplicationRunner;

namespace Experimentation
{
    internal sealed partial class Experiment2
    {
        /// <summary>
        /// Finds the scenario that already carries a name; names compare without regard to case,
        /// as renames do.
        /// </summary>
        private sealed class NameFilterArgs
        {
            public string name;

            public bool Matches(ObjectInstance instance)
            {
                return StringExtensions.IsSameIgnoreCaseAlt(instance.InstanceName, name);
            }
        }

        /// <summary>
        /// Looks a scenario up by name for the named collection indexer.
        /// </summary>
        private sealed class NameFilterByName
        {
            public string name;

            public bool Matches(ObjectInstance instance)
            {
                return StringExtensions.IsSameIgnoreCaseAlt(instance.InstanceName, name);
            }
        }

        /// <summary>
        /// Looks an experiment parameter up by name.
        /// </summary>
        private sealed class ParameterNameFilter
        {
            public string name;

            public bool Matches(GalteZa.IExperimentParameter parameter)
            {
                return parameter != null && StringExtensions.IsSameIgnoreCaseAlt(parameter.Name, name);
            }
        }

        /// <summary>
        /// Keeps response statistics in scenario order: the new item goes before the first entry
        /// of a later scenario.
        /// </summary>
        private sealed class ResponseStatisticsInsertion
        {
            public ResponseStatistics Item;

            public bool FollowsItem(ResponseStatistics existing)
            {
                return existing.Index > Item.Index;
            }
        }

        /// <summary>
        /// Keeps input parameter observations in scenario order.
        /// </summary>
        private sealed class ParameterObservationsInsertion
        {
            public ScenarioObservations Item;

            public bool FollowsItem(ScenarioObservations existing)
            {
                return existing.GetScenarioIndex() > Item.GetScenarioIndex();
            }
        }

        /// <summary>
        /// Keeps input uncertainty results in scenario order.
        /// </summary>
        private sealed class InputUncertaintyInsertion
        {
            public InputUncertainty Item;

            public bool FollowsItem(InputUncertainty existing)
            {
                return existing.GetScenarioIndex() > Item.GetScenarioIndex();
            }
        }

        /// <summary>
        /// Finds the importer whose name is the expected one, without regard to case.
        /// </summary>
        private sealed class NameMatcher
        {
            public string ExpectedName;

            public bool MatchesName(GridDataImporter importer)
            {
                return StringExtensions.IsSameIgnoreCaseAlt(importer.Name, ExpectedName);
            }
        }

        /// <summary>
        /// Selects the observations and response statistics of one scenario.
        /// </summary>
        private sealed class ReferenceMatcher
        {
            public ScenarioInstance Target;

            public bool Matches(ScenarioObservations observations)
            {
                return observations.Scenario == Target;
            }

            public bool Matches(ResponseStatistics statistics)
            {
                return statistics.Scenario == Target;
            }
        }
    }
}
