namespace Nodes
{
    /// <summary>
    /// A display context that shows a running model: status charts attached to it take their
    /// object definition from the run space it shows. Null when no run is active.
    /// </summary>
    internal interface IRunSpaceOwner
    {
        Storage.ObjectRunSpace ObjectRunSpace { get; }
    }
}
