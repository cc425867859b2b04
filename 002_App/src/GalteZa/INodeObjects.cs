namespace GalteZa
{
    /// <summary>
    /// A named collection of nodes; adds no members.
    /// </summary>
    public interface INodeObjects : INamedDorvetecCollection<INodeObject>
    {
    }
}
