using System.Collections.Generic;

namespace GalteZa
{
    /// <summary>
    /// A standard ICollection, so Add, Remove and Clear are part of the contract.
    /// </summary>
    public interface ILinkNetworks : ICollection<INetworkElementObject>
    {
    }
}
