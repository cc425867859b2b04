namespace GalteZa
{
    public interface INetworkElementObject : IElementObject
    {
        /// <summary>
        /// A read-only reference to the links of this network element.
        /// </summary>
        INetworkLinks Links { get; }
    }
}
