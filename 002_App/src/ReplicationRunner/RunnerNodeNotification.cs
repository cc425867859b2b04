namespace ReplicationRunner {
  using DorvetecReplicationRunnerContracts;

  /// <summary>
  ///   Represents a discovered <see cref="IExternalReplicationRunnerNode" /> proxy instance.
  /// </summary>
  internal readonly struct RunnerNodeNotification {
    /// <summary>
    ///   Gets the proxy instance.
    /// </summary>
    public readonly IExternalReplicationRunnerNode Proxy;

    /// <summary>
    ///   Gets the underlying client that invokes methods on <see cref="IExternalReplicationRunnerNode" />.
    /// </summary>
    public readonly IExternalReplicationRunnerNodeClient Client;

    /// <summary>
    ///   Gets the name of the node.
    /// </summary>
    public readonly string Name;

    /// <summary>
    ///   Initializes a new instance of the <see cref="RunnerNodeNotification" /> struct.
    /// </summary>
    public RunnerNodeNotification(IExternalReplicationRunnerNode proxy, IExternalReplicationRunnerNodeClient client, string name) {
      this.Proxy = proxy;
      this.Client = client;
      this.Name = name;
    }
  }
}
