namespace GalteZa
{
    /// <summary>
    /// Unlike controls and constraints, responses sit in a mutable named collection.
    /// </summary>
    public interface IExperimentResponses : INamedMutableDorvetecCollection<IExperimentResponse>
    {
    }
}
