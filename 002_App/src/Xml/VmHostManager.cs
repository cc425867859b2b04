/*
 * Keeps a pool of micro-VMs, at most one per network-access mode, and hands out their guest
 * sockets as leases. AcquireSocket starts a VM for the requested mode on first use and registers
 * its sockets as free. It then tells the guest, over the VM's control transport, which socket
 * should run a script host, and waits for READY on that socket. Disposing a lease puts the socket
 * back in the free list. A background worker sends HEARTBEAT on every control transport each
 * interval. Both lists are only touched under _poolLock.
 */
using Buffers;
using Scheduling;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;
using Visuals;

namespace Xml;

/// <summary>
/// Pool of VM processes with their transport sockets.
/// Starts a VM when a socket is requested and no VM with the requested network access is running,
/// and keeps the running VMs alive with periodic heartbeats.
/// </summary>
[SupportedOSPlatform("linux")]
class VmHostManager : IDisposable
{
    readonly PythonVenv _hostConfiguration;
    readonly Task? _refillWorkerTask;
    readonly CancellationTokenSource _stopRefillWorkerSource = new();

    readonly object _poolLock = new();
    /// <summary>
    /// Free sockets across all VMs; a socket leaves this list while a lease holds it and is added
    /// back when the lease is disposed.
    /// </summary>
    readonly List<VmSocketInfo> _availableVmSockets = [];
    /// <summary>
    /// Each entry is a started VM, its control transport and its network flag; the strong reference
    /// keeps the VM alive, and the heartbeat loop walks this list.
    /// </summary>
    readonly List<(MicroVmLauncher.VmSession, PipeTransport, bool)> _vmProcesses = [];

    public VmHostManager(PythonVenv hostConfiguration)
    {
        _hostConfiguration = hostConfiguration;
        // Not awaited; the first heartbeat pass runs synchronously here, because an async method
        // runs until its first await.
        _refillWorkerTask = RefillWorkerAsync(_stopRefillWorkerSource.Token);
    }

    PythonVenv Configuration => _hostConfiguration;


    void Trace(string message)
    {
        if (Configuration.GetOptions().GetDebugLogging())
        {
            // Fully qualified because the bare name Trace inside this class binds to this method.
            global::System.Diagnostics.Trace.WriteLine(message);
        }
    }

    public VmSocketLease AcquireSocket(bool allowNetworkAccess = false)
    {
        lock (_poolLock)
        {
            // A new VM starts only if no VM with this flag is registered. If that VM exists but
            // all its sockets are leased, the selection below throws instead of launching another.
            if (!_vmProcesses.Any(vm => vm.Item3 == allowNetworkAccess))
            {
                var vmProcess = StartVm(Configuration, allowNetworkAccess);
                // Client side of the VM's control socket; this one transport is shared by all of
                // the VM's sockets for guest IDs and heartbeats.
                var vmMessageTransport = new PipeTransport(PipeTransport.PipeRole.Client, vmProcess.GetControlSocketPath(), true);

                foreach (var socketToInternalId in vmProcess.GetSockets())
                {
                    _availableVmSockets.Add(new(vmProcess, vmMessageTransport, socketToInternalId, allowNetworkAccess));
                }
                // The VM is registered before its READY wait; if the connect or that wait fails, the
                // VM and its sockets are dropped from the pool and stopped, so a later request of
                // this mode starts a new VM.
                _vmProcesses.Add((vmProcess, vmMessageTransport, allowNetworkAccess));

                try
                {
                    vmMessageTransport.Connect();

                    Trace("Connecting to primary message transport on VM...");

                    // Wait for READY message to ensure the guest transport is connected
                    if (!WaitForReady(vmMessageTransport, TimeSpan.FromMinutes(5)))
                    {
                        throw new InvalidOperationException("Did not get READY message from vm host!");
                    }
                }
                catch
                {
                    _availableVmSockets.RemoveAll(io => io.vm == vmProcess);
                    _vmProcesses.RemoveAll(vm => vm.Item1 == vmProcess);
                    vmMessageTransport.Dispose();
                    vmProcess.Dispose();
                    throw;
                }
            }

            if (_availableVmSockets.Count == 0)
            {
                throw new InvalidOperationException("No available sockets on any running VMs to start new script host!");
            }

            // Takes the first free socket of the matching mode. For example, if only
            // network-enabled sockets are free, a request without network access throws even
            // though the count check passed.
            var socketToUse = allowNetworkAccess
                ? _availableVmSockets.FirstOrDefault(io => io.allowNetworkAccess) ?? throw new InvalidOperationException("No available sockets on any running VMs with network access.")
                : _availableVmSockets.FirstOrDefault(io => !io.allowNetworkAccess) ?? throw new InvalidOperationException("No available sockets on any running VMs without network access.");

            _availableVmSockets.Remove(socketToUse);

            // Send its internal ID to the guest to start Python script host on that socket
            byte[] internalIdUtf8 = Encoding.UTF8.GetBytes(socketToUse.socketToInternalId.GuestId);
            socketToUse.vmMessageTransport.PutMessage(internalIdUtf8);

            // VM and its host process will be kept alive because there's a strong reference to it in _vmProcesses 
            using (var vmMessageTransport = new PipeTransport(PipeTransport.PipeRole.Client, socketToUse.socketToInternalId.SocketPath, true))
            {
                vmMessageTransport.Connect();

                // Wait for READY message to ensure the guest transport is connected
                if (!WaitForReady(vmMessageTransport, TimeSpan.FromMinutes(5)))
                {
                    throw new InvalidOperationException("Did not get READY message from new script host process!");
                }
            }

            return new VmSocketLease(this, socketToUse);
        }
    }

    /// <returns>
    /// True if the READY packet was received from the transport before the specified <paramref name="maxWaitTime"/> elapsed.
    /// False otherwise.
    /// A script host sends the 'READY' message to indicate it had connected to the transport.
    /// </returns>
    bool WaitForReady(IMessageChannel transport, TimeSpan? maxWaitTime = null)
    {
        Span<byte> inBuffer = new byte[1024];
        Trace("Waiting for 'READY' message from transport...");

        // Without maxWaitTime no timeout source is made, so the wait lasts as long as GetMessage
        // blocks.
        CancellationToken cancellationToken = CancellationToken.None;
        CancellationTokenSource? timeoutCts = null;

        bool gotReady = false;

        try
        {
            if (maxWaitTime.HasValue)
            {
                // Setup timeout control
                timeoutCts = new CancellationTokenSource(maxWaitTime.Value);
                cancellationToken = timeoutCts.Token;
            }

            int messageLength = transport.GetMessage(inBuffer, cancellationToken);

            // Only the first message is read; an empty message or any text other than READY
            // returns false without waiting for more.
            if (messageLength > 0)
            {
                string message = Encoding.UTF8.GetString(inBuffer[..messageLength]);
                Trace($"Got primary message '{message}'");

                if (message == "READY")
                {
                    gotReady = true;
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Logged even when debug logging is off, unlike the Trace helper.
            System.Diagnostics.Trace.WriteLine($"Timed out waiting {maxWaitTime} for READY message from transport!");
            return false;
        }
        finally
        {
            // Runs on every exit path, so the timer behind the source is released after success,
            // timeout or other errors.
            timeoutCts?.Dispose();
        }

        return gotReady;
    }

    static MicroVmLauncher.VmSession StartVm(PythonVenv hostConfig, bool allowNetworkAccess)
    {
        ILogSink logger = hostConfig.GetLogger();
        string baseDirectory = hostConfig.GetBaseDirectory();
        ScriptContext options = hostConfig.GetOptions();

        PathProbes scriptHostProbes = new();
        scriptHostProbes.Add("DorvetecScriptHost4", new SearchLocation(baseDirectory, true));

        // The paths are quoted so that spaces survive as single arguments; --debugLogging is
        // appended only when the options enable it.
        string arguments = $"virtio_control:sandbox.data \"{hostConfig.GetScriptHost().GetLibPythonPath()}\" \"{hostConfig.GetVenvRoot()}\" -1 --noAppContainer";
        if (options.GetDebugLogging())
        {
            arguments += " --debugLogging";
        }

        string vmKernelPath = Path.Combine(hostConfig.GetScriptHost().GetScriptHostDirectory(), "vmlinuz-microvm");
        string hostExecutable = hostConfig.GetScriptHost().GetScriptHostExecutablePath();

        // Fall back to the host's dotnet when the bundled runtime is missing
        if (!File.Exists(hostConfig.GetScriptHost().GetScriptHostExecutablePath()))
        {
            hostExecutable = "dotnet";
            arguments = "\"" + Path.Combine(hostConfig.GetScriptHost().GetScriptHostDirectory(), "DorvetecScriptHost.dll") + "\" " + arguments;
        }

        // The VM gets as many processors as this machine reports, and the network flag decides
        // whether the guest has network access.
        return MicroVmLauncher.Launch(
            hostExecutable,
            arguments,
            logger,
            "DorvetecScriptHost4",
            vmKernelPath,
            null,
            options.GetDebugLogging(),
            ["/usr/share/Dorvetec", "/usr/share/Dorvetec LLC", "/var/lib/Dorvetec", "/var/lib/Dorvetec LLC"],
            Environment.ProcessorCount,
            allowNetworkAccess,
            [scriptHostProbes, hostConfig.GetInstallRegistry(), hostConfig.GetScriptHost().GetInstallRegistry()]);
    }

    async Task RefillWorkerAsync(CancellationToken cancellation)
    {
        // The first heartbeat goes out immediately, then one every HeartbeatInterval (one minute)
        // until cancellation.
        SendHeartbeats();
        while (!cancellation.IsCancellationRequested)
        {
            // A cancelled delay throws, which ends the task; Dispose swallows that exception when
            // it waits.
            await Task.Delay(HostConstants.HeartbeatInterval, cancellation);
            SendHeartbeats();
        }
    }

    void SendHeartbeats()
    {
        // Holding the pool lock keeps heartbeats from interleaving with AcquireSocket's writes to
        // the same control transports and from seeing the list mid-change.
        lock (_poolLock)
        {
            foreach (var vm in _vmProcesses)
            {
                vm.Item2.PutMessage(Encoding.UTF8.GetBytes("HEARTBEAT"));
            }
        }
    }

    public void Dispose()
    {
        // The worker is stopped and awaited first, so no heartbeat is sent on a transport that is
        // disposed below.
        _stopRefillWorkerSource.Cancel();
        try
        {
            _refillWorkerTask?.Wait();
        }
        catch { /* Ignore cancellations */ }

        lock (_poolLock)
        {
            // Each control transport is closed before its VM is disposed.
            foreach (var (vm, transport, _) in _vmProcesses)
            {
                transport.Dispose();
                vm.Dispose();
            }

            _vmProcesses.Clear();
            _availableVmSockets.Clear();
        }
    }

    /// <summary>
    /// Returns its socket to the free list on Dispose without stopping the VM, so a later
    /// AcquireSocket for that mode can reuse the socket and repeats the guest-ID and READY
    /// handshake.
    /// </summary>
    public class VmSocketLease : IDisposable
    {
        readonly VmHostManager _vmSocketPool;
        readonly VmSocketInfo _vmSocketInfo;

        internal VmSocketLease(VmHostManager vmSocketPool, VmSocketInfo vmSocketInfo)
        {
            _vmSocketPool = vmSocketPool;
            _vmSocketInfo = vmSocketInfo;
        }

        public string GetSocketId() => _vmSocketInfo.socketToInternalId.SocketPath;

        public void Dispose()
        {
            lock (_vmSocketPool._poolLock)
            {
                _vmSocketPool._availableVmSockets.Add(_vmSocketInfo);
            }
        }
    }

    /// <summary>
    /// One guest socket of a VM, with the control transport used to address it and the network mode
    /// it belongs to.
    /// </summary>
    internal record class VmSocketInfo(MicroVmLauncher.VmSession vm, PipeTransport vmMessageTransport, MicroVmLauncher.GuestSocket socketToInternalId, bool allowNetworkAccess);
}

internal static class HostConstants
{
    public const string HeartbeatMessage = "HEARTBEAT";
    /// <summary>
    /// Sets the delay between heartbeat passes in RefillWorkerAsync.
    /// </summary>
    public static readonly TimeSpan HeartbeatInterval = TimeSpan.FromMinutes(1);
    public static readonly TimeSpan IdleTimeout = TimeSpan.FromMinutes(20);
}
