using System;
using System.Runtime.Versioning;
using Licensing;

#pragma warning disable CA1416 // Windows-only; made only by ProcessLauncher on Windows.

namespace Xml;

/// <summary>
/// A process running inside an AppContainer sandbox. Disposing closes the handle and the output
/// relay; it does not end the process (a ContainerJob does).
/// </summary>
internal sealed class AppContainerProcess : IDisposable
{
    private readonly AppContainerHelper.RunProcessResult result;
    private readonly int processId;
    private bool disposed;

    public AppContainerProcess(AppContainerHelper.RunProcessResult result)
    {
        this.result = result ?? throw new ArgumentNullException("result");
        processId = (int)NativeProcess.GetProcessId(result.ProcessHandle);
    }

    /// <summary>
    /// The id the system gave the process.
    /// </summary>
    public int GetProcessId()
    {
        return processId;
    }

    /// <summary>
    /// The terminal services session the process runs in; named objects of the container live
    /// under it.
    /// </summary>
    public uint GetSessionIdFromProcessId()
    {
        return result.ProcessSession;
    }

    /// <summary>
    /// The SID of the container in string form; named objects of the container live under it.
    /// </summary>
    public string GetAppContainerSID()
    {
        return result.ContainerSID;
    }

    /// <summary>
    /// Waits until the process ends; false when it still runs after the timeout.
    /// </summary>
    [SupportedOSPlatform("windows5.1.2600")]
    public bool WaitForExit(TimeSpan timeout)
    {
        return result.WaitForExit(timeout);
    }

    public void Dispose()
    {
        if (disposed)
        {
            return;
        }
        disposed = true;
        result.Dispose();
        NativeProcess.CloseHandle(result.ProcessHandle);
    }
}
