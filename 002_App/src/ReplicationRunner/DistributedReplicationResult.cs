using System;
using System.Linq;
using App.Experiments;
using GalteZa;
using GalteZa.Extensions;

namespace ReplicationRunner
{
    /// <summary>
    /// Shows the result of a replication run by the replication runner to experimentation
    /// add-ins. Response values are looked up by response name, ignoring case.
    /// </summary>
    internal class DistributedReplicationResult : IReplicationResults
    {
        private readonly ExperimentProxy experiment;

        public DistributedReplicationResult(ExperimentProxy experiment, ReplicationResult response)
        {
            this.experiment = experiment;
            Response = response;
        }

        public ReplicationResult Response { get; }

        public string ScenarioName => Response.ScenarioName;

        public int ReplicationNumber => Response.ReplicationNumber;

        public ExperimentationStatus Status => Response.Status;

        public object UserState => Response.GetUserState();

        public IExperimentResponses Responses => experiment.Responses;

        /// <summary>
        /// NaN when the replication reported no value for the response.
        /// </summary>
        public double GetResponseValueFor(IExperimentResponse response)
        {
            if (response == null)
            {
                return double.NaN;
            }
            DorvetecReplicationRunnerContracts.RunReplicationResponseResult result = Response.GetResponseResults()
                .FirstOrDefault(candidate => string.Equals(candidate.Name, response.Name, StringComparison.OrdinalIgnoreCase));
            return result != null ? result.Value : double.NaN;
        }
    }
}
