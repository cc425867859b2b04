namespace ReplicationRunner;

using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

/// <summary>
///   Sends the replication runner discovery request as a UDP broadcast: to the limited broadcast
///   address and to the directed broadcast address of every operational IPv4 interface, so runners
///   on each attached subnet hear it. Runners answer on the same port (UdpMonitor listens there).
/// </summary>
internal static class NetworkBroadcast {

  public static void EmitDiscoveryBroadcastWireSignal(byte[] payload, int port) {
    using (var udp = new UdpClient()) {
      udp.EnableBroadcast = true;
      udp.Send(payload, payload.Length, new IPEndPoint(IPAddress.Broadcast, port));
      foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces()) {
        if (networkInterface.OperationalStatus != OperationalStatus.Up || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback) {
          continue;
        }
        foreach (UnicastIPAddressInformation unicast in networkInterface.GetIPProperties().UnicastAddresses) {
          if (unicast.Address.AddressFamily != AddressFamily.InterNetwork || unicast.IPv4Mask == null) {
            continue;
          }
          byte[] address = unicast.Address.GetAddressBytes();
          byte[] mask = unicast.IPv4Mask.GetAddressBytes();
          byte[] broadcast = new byte[address.Length];
          for (int i = 0; i < address.Length; i++) {
            broadcast[i] = (byte)(address[i] | ~mask[i]);
          }
          udp.Send(payload, payload.Length, new IPEndPoint(new IPAddress(broadcast), port));
        }
      }
    }
  }
}
