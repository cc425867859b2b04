namespace GalteZa
{
    public interface IExperimentConstraint
    {
        /// <summary>
        /// Each bound is set on its own; nothing here keeps LowerBound at or below UpperBound.
        /// </summary>
        double LowerBound { get; set; }
        double UpperBound { get; set; }
        IExperiment Experiment { get; }
        string Expression { get; set; }
        string Name { get; set; }
    }
}
