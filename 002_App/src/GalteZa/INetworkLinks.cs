using System.Collections.Generic;

namespace GalteZa
{
    /// <summary>
    /// A standard ICollection, so Add, Remove and Clear belong to the contract.
    /// </summary>
    public interface INetworkLinks : ICollection<ILinkObject>
    {
    }
}
