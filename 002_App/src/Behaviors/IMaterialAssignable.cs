namespace Behaviors
{
    /// <summary>
    /// Marks an item whose drawing takes materials from a loaded model rather than from its own
    /// parts.
    /// </summary>
    internal interface IMaterialAssignable
    {
    }
}
