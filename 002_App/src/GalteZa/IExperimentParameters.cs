namespace GalteZa
{
    /// <summary>
    /// A named collection of parameters; adds no members.
    /// </summary>
    public interface IExperimentParameters : INamedDorvetecCollection<IExperimentParameter>
    {
    }
}
