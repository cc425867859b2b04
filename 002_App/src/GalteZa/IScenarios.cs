namespace GalteZa
{
    /// <summary>
    /// The scenarios of an experiment.
    /// </summary>
    public interface IScenarios : INamedMutableDorvetecCollection<IScenario>
    {
    }
}
