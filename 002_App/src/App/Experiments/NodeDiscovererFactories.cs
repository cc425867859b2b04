/*
 * Finds replication runner nodes in three ways and reports each node through an observable Nodes
 * subject once StartDiscovery runs. Each way has a factory that implements
 * IReplicationDiscovererFactory and passes its settings to a discoverer. The in-process discoverer
 * builds an ExternalReplicationRunner directly. The external discoverer starts a runner process in
 * its constructor, reads the runner's listen address from a named pipe, and then opens a duplex
 * net.tcp channel. The local-network discoverer connects to explicitly listed addresses and keeps
 * accepting UDP-announced runners that pass a version check. All three check the isDisposed flag
 * before they publish, and they release their proxies on Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Buffers;
using Constraints;
using Descriptors;
using ReplicationRunner;
using Scheduling;
using DorvetecReplicationRunnerContracts;
using Support;
using Xml;

namespace App.Experiments {

  #region In process
  /// <summary>
  ///   Creates discoverers for a replication runner hosted in the current process.
  /// </summary>
  internal sealed class InProcessNodeFactory : IReplicationDiscovererFactory
  {
    private readonly ServiceContainer container;
    private readonly IStatisticsArchiveFactory statisticsArchiveFactory;
    /// <summary>
    /// Passed through unchanged to every discoverer this factory creates, which hands it to
    /// ExternalReplicationRunner.
    /// </summary>
    private readonly int maxReplications;
    private readonly System.IO.TextWriter outputSource;

    public InProcessNodeFactory(
        ServiceContainer container,
        IStatisticsArchiveFactory statisticsArchiveFactory,
        int maxReplications,
        System.IO.TextWriter outputSource)
    {
      this.container = container;
      this.statisticsArchiveFactory = statisticsArchiveFactory;
      this.maxReplications = maxReplications;
      this.outputSource = outputSource;
    }

    /// <summary>
    /// Ignores writeToLog. Each call builds a new discoverer that captures the given runner, so
    /// statistics registered by that discoverer's node reach that runner.
    /// </summary>
    public IReplicationDiscoverer CreateDiscoverer(ReplicationRunner2 runner, Func<IExternalReplicationRunnerNodeClient> nodeClientProvider, Action<string> writeToLog) {
        return new InProcessNodeDiscoverer(this.container, this.statisticsArchiveFactory, this.maxReplications, this.outputSource, nodeClientProvider, runner);
      }
  }

  /// <summary>
  ///   Represents a node discoverer for an in-process runner.
  /// </summary>
  internal sealed class InProcessNodeDiscoverer : IReplicationDiscoverer, IDisposable
  {
    private readonly ServiceContainer container;
    private readonly IStatisticsArchiveFactory statisticsArchiveFactory;
    private readonly int maxReplications;
    private readonly System.IO.TextWriter outputSource;
    private readonly ReplicationRunner2 runner;
    private readonly Func<IExternalReplicationRunnerNodeClient> nodeClientProvider;
    private bool isDisposed;
    /// <summary>
    /// StartDiscovery publishes through this subject. Dispose disposes it once.
    /// </summary>
    private readonly ObservableSubject<RunnerNodeNotification> nodes = new ObservableSubject<RunnerNodeNotification>();

    public InProcessNodeDiscoverer(ServiceContainer container, IStatisticsArchiveFactory statisticsArchiveFactory, int maxReplications, System.IO.TextWriter outputSource, Func<IExternalReplicationRunnerNodeClient> nodeClientProvider, ReplicationRunner2 runner)
    {
      this.container = container;
      this.statisticsArchiveFactory = statisticsArchiveFactory;
      this.maxReplications = maxReplications;
      this.outputSource = outputSource;
      this.nodeClientProvider = nodeClientProvider;
      this.runner = runner;
    }

    /// <summary>
    /// Each call creates and publishes a fresh node, so calling it twice yields two nodes. A null
    /// client from GetClient is still passed on, unlike the network discoverers, which stop when
    /// the client is null.
    /// </summary>
    public void StartDiscovery() {
      var client = this.GetClient();
      IExternalReplicationRunnerNode node = new ExternalReplicationRunner(this.container, client, this.statisticsArchiveFactory, this.maxReplications, this.outputSource, this.RegisterStatistics);
      this.nodes.OnNext(new RunnerNodeNotification(node, client, "InProcess"));
    }

    public IObservable<RunnerNodeNotification> Nodes => this.nodes;

    private IExternalReplicationRunnerNodeClient GetClient()
    {
      if (this.nodeClientProvider != null) {
        return this.nodeClientProvider();
      }
      else {
        return null;
      }
    }

    /// <summary>
    /// The flag keeps the subject from being disposed twice.
    /// </summary>
    public void Dispose()
    {
      if (this.isDisposed) return;
      this.nodes.Dispose();
      this.isDisposed = true;
    }

    /// <summary>
    /// Given to ExternalReplicationRunner as its statistics callback, so the node's archives and
    /// reports register with the runner from the constructor.
    /// </summary>
    private void RegisterStatistics(string name, IStatisticsArchive archive, ReportModel report, GroupStore groups) {
      this.runner.RegisterStatistics(name, archive, report, groups);
    }
  }
  #endregion

  #region External
  /// <summary>
  ///   Contains members related to discovery as a result of an executable external to the addin process.
  /// </summary>
  internal sealed class ExternalNodeFactory : IReplicationDiscovererFactory
  {
    private readonly ServiceContainer container;
    private readonly int maxReplications;
    /// <summary>
    /// isExternalConstrained goes straight to HostProcess, while isConstrained picks its
    /// Constrained or Unconstrained ProcessMode.
    /// </summary>
    private readonly bool isExternalConstrained;
    private readonly bool isConstrained;

    public ExternalNodeFactory(
      ServiceContainer container,
      int maxReplications,
      bool isExternalConstrained,
      bool isConstrained)
    {
      this.container = container;
      this.maxReplications = maxReplications;
      this.isExternalConstrained = isExternalConstrained;
      this.isConstrained = isConstrained;
    }

    /// <summary>
    /// Ignores the runner and forwards writeToLog, which the discoverer prefixes with a timestamp.
    /// </summary>
    public IReplicationDiscoverer CreateDiscoverer(ReplicationRunner2 runner, Func<IExternalReplicationRunnerNodeClient> nodeClientProvider, Action<string> writeToLog)
    {
      return new ExternalProcessNodeDiscoverer(this.container, this.maxReplications, this.isExternalConstrained, this.isConstrained, nodeClientProvider, writeToLog);
    }
  }

  /// <summary>
  ///   Represents a node discoverer for the external executable.
  /// </summary>
  internal sealed class ExternalProcessNodeDiscoverer : IReplicationDiscoverer, IDisposable
  {
    private readonly ServiceContainer container;
    /// <summary>
    /// Given to the child process as -pipeid and used as the pipe server name in StartDiscovery, so
    /// the two sides meet only on this instance's pipe.
    /// </summary>
    private readonly Guid pipeGuid;
    private readonly HostProcess process;
    private readonly Func<IExternalReplicationRunnerNodeClient> nodeClientProvider;
    private readonly Action<string> writeToLog;

    /// <summary>
    /// Set only when a channel opens while the discoverer is not disposed. Dispose releases it.
    /// </summary>
    private IExternalReplicationRunnerNode node;
    private bool isDisposed;
    private readonly ObservableSubject<RunnerNodeNotification> nodes = new ObservableSubject<RunnerNodeNotification>();


    /// <summary>
    /// Builds the command line and the process object before discovery. StartDiscovery then waits
    /// for that process to connect over the pipe.
    /// </summary>
    public ExternalProcessNodeDiscoverer(
      ServiceContainer container,
      int maxReplications,
      bool isExternalConstrained,
      bool isConstrained,
      Func<IExternalReplicationRunnerNodeClient> nodeClientProvider,
      Action<string> writeToLog) {
      this.container = container;
      this.nodeClientProvider = nodeClientProvider;
      this.writeToLog = writeToLog;

      this.pipeGuid = Guid.NewGuid();

      //resolve proper path of runner
      var exeName = "DorvetecReplicationRunner.exe";
      // .NET Core looks for the dll name first. The block further down decides whether to run a
      // sibling executable or to run the dll through dotnet.
      if (PlatformInfo.IsNetCore) exeName = "DorvetecReplicationRunner.dll";
      var exePath = exeName;
      // The candidates are checked in order, so a match under ReplicationRunner overrides one
      // under DorvetecReplicationRunner. When neither exists, the bare file name is used.
      if (System.IO.File.Exists(HostProcess.ResolvePath(System.IO.Path.Combine("DorvetecReplicationRunner", exeName))))
        exePath = System.IO.Path.Combine("DorvetecReplicationRunner", exeName);
      if (System.IO.File.Exists(HostProcess.ResolvePath(System.IO.Path.Combine("ReplicationRunner", exeName))))
        exePath = System.IO.Path.Combine("ReplicationRunner", exeName);

      // For example, maxReplications 4 and a log path give "-pipeid:<guid> -maxreps:4
      // -log:<path>". Zero or less leaves out -maxreps.
      var exeArgs = $"-pipeid:{this.pipeGuid}";
      if (maxReplications > 0) exeArgs += $" -maxreps:{maxReplications}";

      // The string in Slot44 is appended as the -log argument only when it is non-null.
      var logOutputPath = this.container.GetSlot<string>(ServiceContainer.ServiceSlot.Slot44);
      if (logOutputPath != null) exeArgs += $" -log:{logOutputPath}";

      // Netcore runner executor may locate in the local directory as the DLL instead of the exe.
      if (PlatformInfo.IsNetCore && exePath.EndsWith(".dll")) {
        // The range slice drops the trailing ".dll", so DorvetecReplicationRunner.dll becomes
        // DorvetecReplicationRunner.
        var exeNameWithoutDll = exePath[..^".dll".Length];
        if (System.IO.File.Exists(HostProcess.ResolvePath(exeNameWithoutDll))) {
          // If the exe does exist, use it instead.
          exePath = exeNameWithoutDll;
        }
        else {
          // If the exe does not exist, call the dll directly.
          exeArgs = "\"" + System.IO.Path.GetFullPath(HostProcess.ResolvePath(exePath)) + "\" " + exeArgs;
          exePath = "dotnet";
        }
      }

      this.process = new HostProcess(1, exePath, exeArgs, isExternalConstrained, isConstrained ? HostProcess.ProcessMode.Constrained : HostProcess.ProcessMode.Unconstrained, null, null, true, false);
    }

    /// <summary>
    /// Blocks the caller until a client connects or the timeout passes. It returns false on timeout
    /// or on any exception. The async wait runs on a long-running task, and its result is read
    /// synchronously.
    /// </summary>
    private static bool WaitForNamedPipeToConnect(
      global::System.IO.Pipes.NamedPipeServerStream serverStream,
      TimeSpan timeout) {

      async global::System.Threading.Tasks.Task<bool> DoWaitForNamedPipeToConnect(
        global::System.IO.Pipes.NamedPipeServerStream serverStream,
        TimeSpan timeout) {
        try {
          using var cancelSource = new global::System.Threading.CancellationTokenSource();
          var listenTask = serverStream.WaitForConnectionAsync(cancelSource.Token);
          var timeoutTask = global::System.Threading.Tasks.Task.Delay(timeout);
          // WhenAny races the connection against the delay. On timeout the token cancels the
          // pending WaitForConnectionAsync before the using block disposes the source.
          if (await global::System.Threading.Tasks.Task.WhenAny(listenTask, timeoutTask) == listenTask) {
            // Successful connection.
            return true;
          }
          else {
            // Timeout. Cancel this part of the code.
            cancelSource.Cancel();
          }
        }
        catch (global::System.Exception ex) {
          // Exceptions are traced and become a false result instead of being rethrown.
          global::System.Diagnostics.Trace.WriteLine("Exception when waiting for external executable to start. Message: " + ex.Message);
        }

        return false;
      }

      return TaskHelpers.StartLongRunningTask(() => DoWaitForNamedPipeToConnect(serverStream, timeout), null).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Works in two stages: it reads the runner's listen address from the pipe, then opens a duplex
    /// net.tcp channel to that address. Each failure is logged and returns without publishing a
    /// node.
    /// </summary>
    public void StartDiscovery()
    {
      this.WriteToLog("Waiting for external executable to start...");
      var listenAddress = (string)null;
      using (var namedPipe = new global::System.IO.Pipes.NamedPipeServerStream(this.pipeGuid.ToString()))
      {
        // ExeStartupWaitTime is a settable static that defaults to 30 seconds.
        if (!WaitForNamedPipeToConnect(namedPipe, ExternalProcessDiscovery.ExeStartupWaitTime)) {
          this.WriteToLog("External executable never started.");
          return;
        }
        using (var reader = new System.IO.StreamReader(namedPipe, System.Text.Encoding.UTF8)) {
          // Only the first line the runner writes is read, and it is taken as the endpoint
          // address.
          listenAddress = reader.ReadLine();
        }
        namedPipe.Close();
      }

      this.WriteToLog("External executable started. Connecting at " + listenAddress);
      // The 12-hour receive timeout lets the duplex channel stay idle for long runs. Opening must
      // finish within 30 seconds and each send within 2 minutes. Security mode None applies no
      // transport or message security.
      var binding = new global::System.ServiceModel.NetTcpBinding {
        ReceiveTimeout = TimeSpan.FromHours(12),
        OpenTimeout = TimeSpan.FromSeconds(30),
        SendTimeout = TimeSpan.FromMinutes(2),
        Security = {
          Mode = global::System.ServiceModel.SecurityMode.None
        }
      };
      var address = new global::System.ServiceModel.EndpointAddress(listenAddress);

      this.WriteToLog("Connecting to external executable...");
      var client = this.GetClient();
      // A callback client is needed to build the duplex channel, so without one discovery stops
      // and nothing is published.
      if (client == null) return;
      var factory = new global::System.ServiceModel.DuplexChannelFactory<IExternalReplicationRunnerNode>(new global::System.ServiceModel.InstanceContext(client), binding);
      var node = factory.CreateChannel(address);
      // An open failure aborts the channel. For communication errors, each nested inner exception
      // is also logged in turn.
      try {
        (node as global::System.ServiceModel.ICommunicationObject)?.Open();
      }
      catch (global::System.ServiceModel.CommunicationException commException) {
        this.WriteToLog($"Communication exception: {commException.Message}. Stack trace: {commException.StackTrace}");
        for (var inner = commException.InnerException; inner != null; inner = inner.InnerException) {
          this.WriteToLog($"  Inner exception ({inner.GetType().Name}): {inner.Message}, Stack trace: {inner.StackTrace}");
        }
        (node as global::System.ServiceModel.ICommunicationObject)?.Abort();
        return;
      }
      catch (TimeoutException timeoutException) {
        this.WriteToLog($"Timeout exception: {timeoutException.Message}");
        (node as global::System.ServiceModel.ICommunicationObject)?.Abort();
        return;
      }

      // Dispose may run while the channel is connecting. In that case the opened channel is
      // released instead of being stored and published to the disposed subject.
      if (!this.isDisposed) {
        this.WriteToLog("Connected to external executable.");
        this.node = node;
        this.nodes.OnNext(new RunnerNodeNotification(node, client, "External"));
        return;
      }
      this.WriteToLog("Failed to connect to external executable.");
      ComReleaser.Release(node);
    }

    public IObservable<RunnerNodeNotification> Nodes => this.nodes;

    private IExternalReplicationRunnerNodeClient GetClient()
    {
      if (this.nodeClientProvider != null) {
        return this.nodeClientProvider();
      }
      else {
        return null;
      }
    }

    /// <summary>
    /// Prefixes each message with UTC minutes, seconds and milliseconds, for example "[07:42.315]
    /// Connecting...". Messages are dropped when no log action was given.
    /// </summary>
    private void WriteToLog(string message)
    {
      if (this.writeToLog != null) {
        this.writeToLog($"[{DateTime.UtcNow:mm:ss.fff}] {message}");
      }
    }

    /// <summary>
    /// The subject is disposed only on the first call, but the node release and the process
    /// disposal run on every call.
    /// </summary>
    public void Dispose()
    {
      if (!this.isDisposed) this.nodes.Dispose();
      this.isDisposed = true;
      ComReleaser.Release(this.node);
      this.process.Dispose();
    }
  }
  #endregion

  #region Local Network
  /// <summary>
  ///   Contains members related to discovery on the local network.
  ///   Discovery is done by pinging local network using a known UDP signal, to which listening <see cref="IExternalReplicationRunnerNode" /> instances respond.
  /// </summary>
  internal sealed class LocalNodeFactory : IReplicationDiscovererFactory
  {
    /// <summary>
    /// Uses neither the runner nor any settings. Only the client provider and the log action reach
    /// the discoverer.
    /// </summary>
    public IReplicationDiscoverer CreateDiscoverer(ReplicationRunner2 runner, Func<IExternalReplicationRunnerNodeClient> nodeClientProvider, Action<string> writeToLog) {
      return new LocalNetworkNodeDiscoverer(nodeClientProvider, writeToLog);
    }
  }

  /// <summary>
  ///   Represents a node discoverer on the local network.
  /// </summary>
  internal sealed class LocalNetworkNodeDiscoverer : IReplicationDiscoverer, IDisposable {
    private readonly Func<IExternalReplicationRunnerNodeClient> nodeClientProvider;
    private readonly Action<string> writeToLog;
    private LocalNetworkMonitor networkMonitor;
    private UdpMonitor udpMonitor;
    private bool isDisposed;
    /// <summary>
    /// Holds connected proxies by endpoint address. TryAdd keeps one proxy per address when the UDP
    /// task and the explicit list reach the same runner. Dispose releases every stored proxy.
    /// </summary>
    internal readonly ConcurrentDictionary<EndpointAddress, IExternalReplicationRunnerNode> runnerNames = new ConcurrentDictionary<EndpointAddress, IExternalReplicationRunnerNode>();
    private readonly ObservableSubject<RunnerNodeNotification> nodes = new ObservableSubject<RunnerNodeNotification>();

    public LocalNetworkNodeDiscoverer(
      Func<IExternalReplicationRunnerNodeClient> nodeClientProvider,
      Action<string> writeToLog) {
      this.nodeClientProvider = nodeClientProvider;
      this.writeToLog = writeToLog;
    }

    public ReplicationRunner2 Runner { get; set; }

    /// <summary>
    /// Connects the explicit addresses synchronously first, then creates the monitors. The UDP
    /// monitor keeps calling AddRunnerIfVersionMatches from its background task after this returns.
    /// </summary>
    public void StartDiscovery()
    {
      var explicitRunners = PreferencesWrapper.ExplicitlyDefinedRunners;
      if (explicitRunners?.Length > 0) {
        this.WriteToLog("Adding explicitly defined runners via the provided addresses...");
        foreach (var node in explicitRunners) {
          if (!string.IsNullOrWhiteSpace(node)) {
            var nodeUri = node;
            if (!node.Contains("//")) nodeUri = $"net.tcp://{nodeUri}";
            if (!System.Text.RegularExpressions.Regex.IsMatch(node, @"\w+/\w+", System.Text.RegularExpressions.RegexOptions.None, TimeSpan.FromSeconds(5))) nodeUri += "/ReplicationRunnerNode";
            this.AddRunnerIfVersionMatches(new EndpointAddress(nodeUri));
          }
        }
        this.WriteToLog("Finished adding explicitly defined runners");
      }

      this.networkMonitor = new LocalNetworkMonitor(this);
      this.udpMonitor = new UdpMonitor(this);
    }

    public IObservable<RunnerNodeNotification> Nodes => this.nodes;

    /// <summary>
    ///   Writes to the log.
    /// </summary>
    /// <param name="message">Message to write.</param>
    internal void WriteToLog(string message) {
      if (this.writeToLog != null) { this.writeToLog(message); }
    }

    private IExternalReplicationRunnerNodeClient GetClient() {
      if (this.nodeClientProvider != null) {
        return this.nodeClientProvider();
      }
      else {
        return null;
      }
    }

    /// <summary>
    ///   Adds a node to the result collection if it matches version.
    /// </summary>
    internal bool AddRunnerIfVersionMatches(EndpointAddress address)
    {
      // Returns true only when a new proxy was opened, passed the version check and was stored. A
      // known address, a disposed discoverer, a scheme other than net.tcp or a null client returns
      // false.
      if (!this.isDisposed && !this.runnerNames.ContainsKey(address))
      {
        Binding binding = null;
        if (address.Uri.Scheme == Uri.UriSchemeNetTcp) {
          binding = new NetTcpBinding {
            ReceiveTimeout = TimeSpan.FromHours(12),
            Security = {
              Mode = SecurityMode.None
            }
          };
        }

        if (binding != null)
        {
          this.WriteToLog(string.Format("Attempting to connect to runner at {0}...", address));
          var client = this.GetClient();
          if (client == null) return false; // we're done here.

          var proxy = new DuplexChannelFactory<IExternalReplicationRunnerNode>(new InstanceContext(client), binding).CreateChannel(address);
          try {
            (proxy as ICommunicationObject).Open();
          }
          catch (CommunicationException commException) {
            this.WriteToLog(string.Format("Could not connect to runner at {0}. Message: {1}", address, commException.Message));
            (proxy as ICommunicationObject).Abort();
            return false;
          }
          catch (TimeoutException timeoutException) {
            this.WriteToLog(string.Format("Connection to runner at {0} timed out. Message: {1}", address, timeoutException.Message));
            (proxy as ICommunicationObject).Abort();
            return false;
          }

          var runnerAsmVersion = this.GetType().Assembly.GetName().Version;
          var remoteVersion = new Version(); // empty default.
          try {
            ReplicationRunnerVersion version = proxy.GetVersion();
            remoteVersion = new Version(version.Major, version.Minor, version.Build, version.Revision);
          }
          catch (CommunicationException commException) {
            this.WriteToLog(string.Format("Communication error getting version of runner at {0}. Message: {1}", address, commException.Message));
            (proxy as ICommunicationObject).Abort();
            return false;
          }
          catch (TimeoutException timeoutException) {
            this.WriteToLog(string.Format("Timeout error getting version of runner at {0}. Message: {1}", address, timeoutException.Message));
            (proxy as ICommunicationObject).Abort();
            return false;
          }

          if (runnerAsmVersion > remoteVersion)
          {
            this.WriteToLog(string.Format("Found {0} as replication runner, but was version {1}, need version equal to or later than {2}", address, remoteVersion, runnerAsmVersion));
            ComReleaser.Release(proxy);
            return false;
          }

          // isDisposed is checked again because Dispose may have run during the remote calls.
          // TryAdd also fails if another caller stored the same address meanwhile, and in either
          // case the proxy is released instead of published.
          var wasAdded = false;
          if (!this.isDisposed)
          {
            wasAdded = this.runnerNames.TryAdd(address, proxy);
          }
          this.WriteToLog(string.Format("Found and added {0} as replication runner.", address));
          if (wasAdded)
          {
            this.nodes.OnNext(new RunnerNodeNotification(proxy, client, address.ToString()));
          }
          else
          {
            ComReleaser.Release(proxy);
          }
          return wasAdded;
        }
      }

      return false;
    }

    /// <summary>
    /// The subject is disposed only once. Proxies are released on every call, and the monitors are
    /// set to null so a second call skips them.
    /// </summary>
    public void Dispose()
    {
      if (!this.isDisposed)
        this.nodes.Dispose();
      this.isDisposed = true;

      foreach (var proxy in this.runnerNames.Select(kvp => kvp.Value)) {
        ComReleaser.Release(proxy);
      }

      if (this.networkMonitor != null) {
        this.networkMonitor.Dispose();
        this.networkMonitor = null;
      }
      if (this.udpMonitor != null) {
        this.udpMonitor.Dispose();
        this.udpMonitor = null;
      }
    }
  }
  #endregion

}
