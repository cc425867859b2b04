namespace Behaviors
{
    /// <summary>
    /// An item of a symbol drawn from run data (gauges, labels, charts, nested symbols). Views keep
    /// per-object data keyed by it.
    /// </summary>
    internal interface IChartDisplayOwner
    {
        /// <summary>
        /// True when the item's drawing changes while the model runs.
        /// </summary>
        bool IsAnimated { get; }
    }
}
