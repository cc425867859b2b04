namespace PropertyGrid2;
using GalteZa.Extensions;

/// <summary>
/// Immutable carrier for one replication's number, scenario and experiment names handed to
/// exporters.
/// </summary>
internal class ReplicationContext : IGridDataOpenExportReplicationContext
{
   private readonly int _replicationNumber;
   private readonly string _scenarioName;
   private readonly string _experimentName;

   /// <summary>
   /// Creates a new instance of a ExportReplicationContext
   /// </summary>
   /// <param name="replicationNumber">The replication number</param>
   /// <param name="scenarioName">The name of the scenario</param>
   /// <param name="experimentName">The name of the experiment</param>
   public ReplicationContext(int replicationNumber, string scenarioName, string experimentName)
   {
      this._replicationNumber = replicationNumber;
      this._scenarioName = scenarioName;
      this._experimentName = experimentName;
   }
   /// <summary>
   /// Gets the replication number
   /// </summary>
   public int ReplicationNumber
   {
      get
      {
         return this._replicationNumber;
      }
   }
   /// <summary>
   /// Gets the name of the scenario
   /// </summary>
   public string ScenarioName
   {
      get
      {
         return this._scenarioName;
      }
   }
   /// <summary>
   /// Gets the name of the experiment
   /// </summary>
   public string ExperimentName
   {
      get
      {
         return this._experimentName;
      }
   }
}
