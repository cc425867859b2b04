namespace GalteZa
{
    /// <summary>
    /// A named collection of constraints with no members of its own.
    /// </summary>
    public interface IExperimentConstraints : INamedDorvetecCollection<IExperimentConstraint>
    {
    }
}
