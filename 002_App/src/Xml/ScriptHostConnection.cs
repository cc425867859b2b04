/*
 * Launches a separate script host process and opens a remote-object channel to it that yields an
 * IScriptRunner. The constructor chooses the launch mode. On Linux with AppContainer enabled it
 * leases a socket and starts no process itself. On Windows it starts the host inside an
 * AppContainer and points the pipe name into that container's namespace. Without AppContainer it
 * starts a detached HostProcess. Initialize runs lazily on the first GetScriptRunner: it connects,
 * starts the message loop and may relay a loopback debugger connection. Dispose tears everything
 * down.
 */
namespace Xml
{
    using Buffers;
    using ComponentExtensions;
    using Scheduling;
    using GalteZa;
    using GalteZa.Extensions;
    using DorvetecScriptHostContracts;
    using Support;
    using Visuals;
    using System;
    using System.Diagnostics;
    using System.IO.Pipes;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.IO;

    /// <summary>
    /// Starts the ScriptHost process for the current platform and configuration and connects to it.
    /// </summary>
    internal class ScriptHostConnection : IAsyncDisposable, IDisposable
    {
        private readonly ScriptContext options;
        private readonly ScriptHostSetup scriptHost;
        private readonly PythonVenv venv;
        private readonly bool waitForDebugger;

        /// <summary>
        /// Null until Initialize runs; its non-null value is also what makes Initialize run only
        /// once.
        /// </summary>
        private RemoteListener listener;
        private Task messageLoop;
        /// <summary>
        /// Set only on the Windows AppContainer path, just as hostProcess is set only when
        /// AppContainer is off.
        /// </summary>
        private readonly ContainerJob job;
        private readonly HostProcess hostProcess;
        private Task relayTask;
        /// <summary>
        /// Starts as a fresh GUID. It is replaced by the socket id on Linux, or by the full
        /// AppContainer namespace path on Windows, before Initialize connects to it.
        /// </summary>
        private readonly string pipeName;
        /// <summary>
        /// True only on the Linux AppContainer path, where the transport uses the leased socket
        /// instead of a named pipe.
        /// </summary>
        private readonly bool useSocket;
        private readonly AppContainerProcess? appContainerProcess;
        private readonly VmHostManager.VmSocketLease? socketLease;

        // Cancellation token for the accept logic
        private readonly CancellationTokenSource cancellation = new();

        // TCP listener + port for loopback debugger accept
        private readonly TcpListener? debugListener;
        /// <summary>
        /// Set only on the Windows AppContainer path. When a debugger is awaited, the host is given
        /// "pipe:" plus this name instead of a port.
        /// </summary>
        private readonly string relayPipeName;
        /// <summary>
        /// Stays -1 unless waiting for a debugger; -1 is passed to the host as-is.
        /// </summary>
        private readonly int debugPort;

        public ScriptHostConnection(
            PythonVenv venv,
            bool waitForDebuggerAttach,
            bool enableSecureSandbox)
        {
            this.venv = venv;
            options = venv.GetOptions();
            scriptHost = venv.GetScriptHost();

            waitForDebugger = waitForDebuggerAttach;

            var logger = venv.GetLogger();
            var baseDirectory = venv.GetBaseDirectory();
            debugPort = -1;
            if (waitForDebuggerAttach)
            {
                debugPort = options.GetDebugPort();
            }

            pipeName = Guid.NewGuid().ToString();
            if (options.UseAppContainer())
            {
                var scriptHostDirectory = scriptHost.GetScriptHostDirectory();
                // Both checks run before any platform branch, so a missing host directory or
                // DorvetecScriptHost.dll fails fast on either OS.
                if (!Directory.Exists(scriptHostDirectory))
                {
                    throw new InvalidOperationException($"Script host path '{scriptHostDirectory}' does not exist.");
                }

                if (!File.Exists(Path.Combine(scriptHostDirectory, "DorvetecScriptHost.dll")))
                {
                    throw new InvalidOperationException($"Script host executable '{Path.Combine(scriptHostDirectory, "DorvetecScriptHost.dll")}' does not exist.");
                }

                if (PlatformInfo.IsLinux)
                {
                    var vmHost = venv.GetLinuxSupport();
                    // Returning here leaves job, hostProcess, debugListener and relayPipeName
                    // unset, so only the socket lease has to be released later.
                    socketLease = vmHost.AcquireSocket(enableSecureSandbox);
                    pipeName = socketLease.GetSocketId();
                    useSocket = true;
                    return;
                }

                if (PlatformInfo.IsWindows)
                {
                    var executablePath = scriptHost.GetScriptHostExecutablePath();
                    // The logger is passed only when debug logging is on, and the same holds for
                    // the launch below.
                    ProcessLauncher.GrantAppContainerAccess(
                        "DorvetecScriptHost4",
                        options.GetDebugLogging() ? logger : null,
                        new[] { (baseDirectory, true) });

                    // Without debugging, the host receives the port number (-1). With debugging,
                    // it receives "pipe:" plus the relay pipe name, and the TCP side is bridged by
                    // AcceptConnectionAsync.
                    var debugArgument = debugPort.ToString();
                    relayPipeName = Guid.NewGuid().ToString();
                    if (waitForDebuggerAttach)
                    {
                        debugArgument = "pipe:" + relayPipeName;
                    }

                    // The command line repeats the quoted executable path as its first token. The
                    // pipe name, libpython path, venv root and debug argument follow it.
                    var arguments = $"\"{executablePath}\" {pipeName} \"{scriptHost.GetLibPythonPath()}\" \"{venv.GetVenvRoot()}\" {debugArgument}";
                    if (options.GetDebugLogging())
                    {
                        arguments += " --debugLogging";
                    }

                    if (waitForDebuggerAttach)
                    {
                        // Bound before the launch so the debug port is held early; every failure
                        // exit below stops it again.
                        debugListener = new TcpListener(IPAddress.Loopback, debugPort);
                        debugListener.Start();
                    }

                    // Only errors whose message contains "The system cannot find the file
                    // specified" are retried, up to three attempts 100 ms apart, and the last one
                    // rethrows. Any other exception stops the listener and rethrows at once.
                    const int maxAttempts = 3;
                    for (int attempt = 0; attempt < maxAttempts; attempt++)
                    {
                        try
                        {
                            if (options.GetDebugLogging())
                            {
                                this.venv.GetLogger().LogMessage("Starting AppContainer process...");
                            }

                            appContainerProcess = ProcessLauncher.StartInAppContainer(
                                executablePath,
                                arguments,
                                false,
                                logger,
                                options.GetDebugLogging() ? logger : null,
                                "DorvetecScriptHost4",
                                enableSecureSandbox);
                        }
                        catch (Exception ex) when (ex.Message.Contains("The system cannot find the file specified"))
                        {
                            if (attempt == maxAttempts - 1)
                            {
                                debugListener?.Stop();
                                throw;
                            }

                            if (options.GetDebugLogging())
                            {
                                logger.LogMessage($"Attempt {attempt} to start AppContainer process at '{executablePath}'.");
                            }

                            Thread.Sleep(100);
                            continue;
                        }
                        catch
                        {
                            debugListener?.Stop();
                            throw;
                        }

                        break;
                    }

                    // Reached when the start call returned null without throwing.
                    if (appContainerProcess == null)
                    {
                        debugListener?.Stop();
                        throw new InvalidOperationException($"Cannot create ScriptHost AppContainer process for '{executablePath}'");
                    }

                    job = new ContainerJob(appContainerProcess.GetProcessId());
                    // Rewrites the name into the form \Sessions\<session
                    // id>\AppContainerNamedObjects\<container SID>\<GUID>, which is the pipe path
                    // this side connects to.
                    pipeName = $@"\Sessions\{appContainerProcess.GetSessionIdFromProcessId()}\AppContainerNamedObjects\{appContainerProcess.GetAppContainerSID()}\{pipeName}";
                    System.Console.WriteLine($"CW: Connecting to pipe {pipeName} on process handle {appContainerProcess.GetProcessId()}");
                }
                else
                {
                    // AppContainer mode on a platform that is neither Linux nor Windows is
                    // refused.
                    throw new InvalidOperationException($"Cannot run on operating system {Environment.OSVersion.VersionString}");
                }
            }
            else
            {
                job = null;
                appContainerProcess = null;
                socketLease = null;
                // Unlike the container command line, this has no leading executable token; it
                // passes the debug port directly and adds --noAppContainer.
                var processArguments = $"{pipeName} \"{scriptHost.GetLibPythonPath()}\" \"{venv.GetVenvRoot()}\" {debugPort} --noAppContainer";
                if (options.GetDebugLogging())
                {
                    processArguments += " --debugLogging";
                }
                var processPath = scriptHost.GetScriptHostExecutablePath();
                // When the host executable is absent, dotnet runs the dll instead, and the dll
                // path is prepended to the same arguments.
                if (!File.Exists(scriptHost.GetScriptHostExecutablePath()))
                {
                    // Without a native apphost, the script host dll is run through dotnet.
                    processPath = "dotnet";
                    processArguments = "\"" + Path.Combine(scriptHost.GetScriptHostDirectory(), "DorvetecScriptHost.dll") + "\" " + processArguments;
                }

                this.hostProcess = new HostProcess(
                    1,
                    processPath,
                    processArguments,
                    false,
                    HostProcess.ProcessMode.Detached,
                    this.venv.GetLogger(),
                    null,
                    true,
                    true);

                Console.WriteLine("CW: Connecting to pipe " + pipeName);
            }
        }

        /// <summary>
        /// Bridges one TCP client to a named pipe. It accepts a single connection, connects to the
        /// pipe and copies bytes both ways in 81920-byte chunks until both directions finish. The
        /// finally block stops the listener, so no second client is accepted. Exceptions, including
        /// cancellation, end the returned task.
        /// </summary>
        private static async Task AcceptConnectionAsync(TcpListener tcpListener, int port, string targetPipeName, CancellationToken cancellationToken)
        {
            try
            {
                // The accept call takes no token, so this registration is what interrupts a
                // pending accept when the connection is disposed.
                using (cancellationToken.Register(() => tcpListener.Stop()))
                using (var client = await tcpListener.AcceptTcpClientAsync())
                {
                    var networkStream = client.GetStream();
                    var pipe = new NamedPipeClientStream(".", targetPipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                    await pipe.ConnectAsync(cancellationToken);

                    var toPipe = networkStream.CopyToAsync(pipe, 81920, cancellationToken);
                    var fromPipe = pipe.CopyToAsync(networkStream, 81920, cancellationToken);
                    await Task.WhenAll(toPipe, fromPipe);
                }
            }
            finally
            {
                try
                {
                    tcpListener.Stop();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"Error stopping TCP listener on port {port}: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Not called by the constructor, so no connection is made until a script runner is first
        /// requested.
        /// </summary>
        private void Initialize()
        {
            if (listener != null)
            {
                return;
            }

            // Client side of the channel; the host process is expected to be listening on pipeName
            // or on the leased socket.
            var transport = new PipeTransport(PipeTransport.PipeRole.Client, pipeName, useSocket);

            this.listener = new RemoteListener(
                transport,
                null,
                null,
                new[]
                {
                    typeof(IModel).Assembly,
                    typeof(IGridDataExporterDefinition).Assembly,
                    typeof(GalteZa.Graphics.IModelGraphics).Assembly,
                    typeof(DorvetecScriptHostContracts.IScriptRunner).Assembly,
                },
                null);

            listener.SetLabel("Local");

            // Connect to the container process
            transport.Connect();

            // ProcessMessages blocks, so it runs on a long-running task, and that task is what
            // DisposeAsync awaits.
            messageLoop = TaskHelpers.StartLongRunning(RunMessageLoop, null);

            // Set up accept logic only in AppContainer
            if (waitForDebugger &&
                options.GetDebugRelayEnabled() &&
                options.UseAppContainer() &&
                PlatformInfo.IsWindows &&
                appContainerProcess != null)
            {
                // Same namespace format as the main pipe, but for the relay pipe whose name the
                // host received as "pipe:<name>".
                var advPipe =
                  $@"\Sessions\{appContainerProcess.GetSessionIdFromProcessId()}\AppContainerNamedObjects\{appContainerProcess.GetAppContainerSID()}\{relayPipeName}";

                // Not awaited here; it is kept so Dispose can cancel it and wait for it to finish.
                relayTask = AcceptConnectionAsync(debugListener!, debugPort, advPipe, cancellation.Token);
            }
        }

        public IScriptRunner GetScriptRunner()
        {
            Initialize();
            // Throws when the remote side returns no root object, so callers never receive null.
            return listener.GetRootObject<IScriptRunner>()
                ?? throw new InvalidOperationException("Could not resolve script runner from remote process.");
        }

        /// <summary>
        /// Runs the synchronous teardown first and then awaits the message loop, so any exception
        /// from ProcessMessages surfaces here.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            Dispose();
            if (messageLoop != null)
            {
                await messageLoop;
            }
        }

        public void Dispose()
        {
            listener?.Dispose();
            job?.Dispose();

            // Cancelling before the wait makes a pending accept or copy end, so the two-second
            // wait normally returns early; any exceptions from the relay are ignored.
            cancellation.Cancel();

            // Dispose TcpListener + accept wrapper
            try { relayTask?.Wait(TimeSpan.FromSeconds(2)); } catch { /* ignore */ }
            try { debugListener?.Stop(); } catch { /* ignore */ }

            appContainerProcess?.Dispose();

            // terminated is null when no host process exists, and only an explicit false leads to
            // killing the process tree.
            bool? terminated = hostProcess?.Terminate(TimeSpan.FromMilliseconds(500));

            if (terminated == false)
            {
                hostProcess?.AttemptKillProcessTree();
            }

            hostProcess?.Dispose();

            // The lease is only ever acquired on Linux, so it is released only there.
            if (PlatformInfo.IsLinux)
            {
                socketLease?.Dispose();
            }
        }

        private void RunMessageLoop()
        {
            listener.ProcessMessages();
        }
    }
}
