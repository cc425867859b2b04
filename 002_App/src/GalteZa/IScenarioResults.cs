namespace GalteZa
{
    /// <summary>
    /// A plain collection of scenario results.
    /// </summary>
    public interface IScenarioResults : IDorvetecCollection<IScenarioResult>
    {
    }
}
