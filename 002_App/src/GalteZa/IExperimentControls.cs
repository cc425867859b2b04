namespace GalteZa
{
    /// <summary>
    /// A named collection of controls; adds no members.
    /// </summary>
    public interface IExperimentControls : INamedDorvetecCollection<IExperimentControl>
    {
    }
}
