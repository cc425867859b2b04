namespace GalteZa
{
    /// <summary>
    /// Result of one target: its owner and the probability that its value stays within bounds.
    /// </summary>
    public interface ITargetResult
    {
        string Owner { get; }
        double RiskWithinBoundsProbability { get; }
    }
}
