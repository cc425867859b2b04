using App.Collections;
using App.Inventory;
using GalteZa;

namespace Recording
{
  /// <summary>
  /// Element data exposed for a network run space.
  /// </summary>
  internal class NetworkElementData : ElementDataAdapter, INetworkRuntimeData, IElementData
  {
    private readonly NetworkRunSpace m_network;

    public NetworkElementData(NetworkRunSpace network) : base(network)
    {
      m_network = network;
    }

    /// <summary>
    /// Hides the base accessor to return the network run space without a cast.
    /// </summary>
    public new NetworkRunSpace GetRunSpace()
    {
      return m_network;
    }
  }
}
