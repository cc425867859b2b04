namespace GalteZa.Extensions
{
    /// <summary>
    /// Results of one replication submitted by an experimentation add-in.
    /// </summary>
    public interface IReplicationResults
    {
        string ScenarioName { get; }
        int ReplicationNumber { get; }
        ExperimentationStatus Status { get; }
        object UserState { get; }
        IExperimentResponses Responses { get; }
        double GetResponseValueFor(IExperimentResponse response);
    }
}
