namespace GalteZa
{
    public interface IExperimentResponse
    {
        /// <summary>
        /// Bounds are set separately, and nothing here keeps LowerBound at or below UpperBound.
        /// Primary is read-only.
        /// </summary>
        double LowerBound { get; set; }
        double UpperBound { get; set; }
        IExperiment Experiment { get; }
        string Name { get; set; }
        ResponseObjective Objective { get; set; }
        IExperimentParameters Parameters { get; }
        bool Primary { get; }
        string Expression { get; set; }
        string DisplayName { get; set; }
    }
}
