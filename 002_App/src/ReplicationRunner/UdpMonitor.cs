/*
 * Listens on UDP port 15143 for runner announcements and hands each parsed URI to the discoverer's
 * AddRunnerIfVersionMatches. The constructor binds a shared socket, starts the receive loop and
 * then sends a discovery broadcast on the same port. Any setup failure is traced and logged to the
 * discoverer instead of thrown. Dispose cancels the token, closes the socket so the pending
 * receive ends, and waits briefly for the loop.
 */
namespace ReplicationRunner;

using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using App.Experiments;
using Scheduling;

internal class UdpMonitor : IDisposable {

  readonly LocalNetworkNodeDiscoverer Discoverer;
  readonly CancellationTokenSource CancelSource;
  readonly Task RunnerTask;
  readonly UdpClient Udp;

  public UdpMonitor(LocalNetworkNodeDiscoverer discoverer) {
    this.Discoverer = discoverer;
    this.CancelSource = new CancellationTokenSource();
    try {
      this.Udp = new UdpClient();
      // Address reuse lets other listeners bind the same port alongside this one.
      this.Udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
      this.Udp.Client.ExclusiveAddressUse = false;
      this.Udp.Client.Bind(new IPEndPoint(IPAddress.Any, 15143));
      this.RunnerTask = this.Runner(this.CancelSource.Token);
      NetworkBroadcast.EmitDiscoveryBroadcastWireSignal(Encoding.ASCII.GetBytes("Dorvetec_Discover_ReplicationRunners"), 15143);
    }
    catch (Exception ex) {
      Trace.WriteLine("Exception attemping to initiate node discovery. Message: " + ex.Message + ", Stack trace: " + ex.StackTrace);
      this.Discoverer.WriteToLog("There was a problem doing network discovery of replication runners. The application log may have more information. Exception message: " + ex.Message + ".");
    }
  }

  async Task Runner(CancellationToken cancellationToken) {
    try {
      // ReceiveAsync takes no token, so cancellation alone does not wake a pending receive.
      // Closing the socket makes the receive throw, which ends the loop through the catch.
      while (!cancellationToken.IsCancellationRequested && this.Udp != null) {
        var udpResult = await this.Udp.ReceiveAsync();
        // Payloads of 2048 bytes or more are ignored. Shorter ones are decoded as ASCII, and text
        // that does not parse to a URI is only traced.
        if (udpResult.Buffer != null && udpResult.Buffer.Length < 2048) {
          var resultString = Encoding.ASCII.GetString(udpResult.Buffer);
          if (DorvetecReplicationRunnerContracts.UdpDiscovery.TryParseReplicationRunnerUriPayload(resultString, out var uri) && uri is not null) {
            // Runs synchronously inside the loop, so no further datagrams are read until each
            // connection attempt and version check finishes.
            this.Discoverer.AddRunnerIfVersionMatches(new System.ServiceModel.EndpointAddress(uri));
          }
          else {
            Trace.TraceError($"Received '{resultString}' from UDP broadcast and could not resolve to valid URI");
          }
        }
      }
    }
    catch (Exception ex) {
      Trace.TraceError($"Exception when waiting to receive UDP broadcast! Message: {ex.Message}");
    }
  }

  public void Dispose() {
    this.CancelSource.Cancel();
    this.Udp?.Close();
    this.Udp?.Dispose();
    try {
      // Waits at most half a second for the loop. The token source is disposed even if the wait
      // throws.
      this.RunnerTask?.Wait(TimeSpan.FromSeconds(0.5));
    }
    finally {
      CancelSource.Dispose();
    }
  }
}
