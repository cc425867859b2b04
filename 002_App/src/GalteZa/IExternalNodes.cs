namespace GalteZa
{
    /// <summary>
    /// A mutable collection, unlike the named node collection INodeObjects.
    /// </summary>
    public interface IExternalNodes : IMutableDorvetecCollection<IExternalNode>
    {
    }
}
