namespace Behaviors
{
    /// <summary>
    /// A point collector that says whether picked points snap to the grid.
    /// </summary>
    internal interface ISnapPointCollector
    {
        bool SnapPointCollection { get; }
    }
}
