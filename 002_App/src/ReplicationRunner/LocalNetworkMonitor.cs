/*
 * Accepts a local-network discoverer but does nothing when constructed or disposed.
 */
namespace ReplicationRunner;

using System;
using App.Experiments;

internal class LocalNetworkMonitor : IDisposable {

  public LocalNetworkMonitor(LocalNetworkNodeDiscoverer discoverer) {
  }

  public void Dispose() {

  }
}
