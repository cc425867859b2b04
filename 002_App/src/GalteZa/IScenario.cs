namespace GalteZa
{
    /// <summary>
    /// One scenario of an experiment: its control values and replication counts.
    /// </summary>
    public interface IScenario
    {
        bool Active { get; set; }
        IControlValues ControlValues { get; }
        IDataConnectorConfigurationValues DataConnectorConfigurationValues { get; }
        IExperiment Experiment { get; }
        string Name { get; }
        int ReplicationsCompleted { get; }
        int ReplicationsRequired { get; set; }
        bool SatisfiesAllConstraints();
        bool SetControlValue(IExperimentControl control, string value);
        ITableBindingValues TableBindingValues { get; }
    }
}
