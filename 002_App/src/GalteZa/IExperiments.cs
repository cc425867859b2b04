namespace GalteZa
{
    /// <summary>
    /// The experiments of a model.
    /// </summary>
    public interface IExperiments : INamedMutableDorvetecCollection<IExperiment>
    {
    }
}
