namespace GalteZa
{
    /// <summary>
    /// The target results computed by the risk analysis.
    /// </summary>
    public interface ITargetResults : IDorvetecCollection<ITargetResult>
    {
    }
}
