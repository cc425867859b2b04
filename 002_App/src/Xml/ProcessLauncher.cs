using System;
using System.Runtime.Versioning;
using Scheduling;

namespace Xml;

/// <summary>
/// Starts the helper processes of the script host (pip installer, script host) inside Windows
/// AppContainer sandboxes, and grants those sandboxes the folders they need.
/// </summary>
internal static class ProcessLauncher
{
    /// <summary>
    /// Lets the named AppContainer (created when missing) read, or with the flag also write,
    /// each path.
    /// </summary>
    [SupportedOSPlatform("windows8.0")]
    public static void GrantAppContainerAccess(string containerName, ILogSink debugLog, (string path, bool needsWriteAccess)[] paths)
    {
        AppContainerHelper.GrantAccess(containerName, debugLog, paths);
    }

    /// <summary>
    /// Starts the executable with the full command line (which starts with the quoted
    /// executable) in the named AppContainer; output goes to outputLog. With lessPrivileged the
    /// process does not get the rights all application packages have.
    /// </summary>
    [SupportedOSPlatform("windows8.0")]
    public static AppContainerProcess StartInAppContainer(string executablePath, string commandLine, bool createWindow, ILogSink outputLog, ILogSink debugLog, string containerName, bool lessPrivileged)
    {
        PlatformInfo.ThrowIfNotWindows();
        if (!PlatformInfo.IsWindowsAppContainerSupported)
        {
            throw new PlatformNotSupportedException("AppContainer sandboxes need Windows 8 or later.");
        }
        return new AppContainerProcess(AppContainerHelper.RunProcess(executablePath, commandLine, createWindow, outputLog, debugLog, containerName, lessPrivileged));
    }
}
