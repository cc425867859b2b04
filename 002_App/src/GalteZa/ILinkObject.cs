namespace GalteZa
{
    public interface ILinkObject : IIntelligentObject
    {
        /// <summary>
        /// Networks and InteriorVertices have no setters, but both collection types allow changes
        /// to their contents.
        /// </summary>
        ILinkNetworks Networks { get; }
        ILinkVertices InteriorVertices { get; }
        INodeObject Begin { get; }
        INodeObject End { get; }
    }
}
