namespace Nodes
{
    /// <summary>
    /// Marks a display item (label, gauge, status chart) whose drawing follows the values of a
    /// running model, so it is redrawn as the run's animation advances.
    /// </summary>
    internal interface IAnimatedObject
    {
    }
}
