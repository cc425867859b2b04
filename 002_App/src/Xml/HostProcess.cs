using System;
using System.Diagnostics;
using System.IO;
using Scheduling;

namespace Xml;

/// <summary>
/// A process this side starts and owns: the pip installer, the script host outside a sandbox or
/// the virtual machine of the Linux sandbox. Its output goes to the logger line by line, and to a
/// log file beside the temp folder when asked. Disposing kills a process that still runs.
/// </summary>
internal sealed class HostProcess : IDisposable
{
    /// <summary>
    /// How the process runs: Standard waits on it and gives it no window; Detached leaves it
    /// running on its own (the script host, stopped by Terminate); VirtualMachine is the QEMU
    /// process of a micro VM, whose console output is the guest's; Constrained runs at below
    /// normal priority so it does not take the machine from this process (a replication runner
    /// told to hold back), Unconstrained at normal priority.
    /// </summary>
    public enum ProcessMode
    {
        Standard,
        Detached,
        VirtualMachine,
        Constrained,
        Unconstrained
    }

    private readonly int id;
    private readonly Process process;
    private readonly ILogSink logger;
    private readonly StreamWriter logFile;
    private readonly object logLock = new object();
    private bool disposed;

    /// <param name="id">Number of the process among those of its kind, used in log lines.</param>
    /// <param name="fileName">Program to run.</param>
    /// <param name="arguments">Command line arguments.</param>
    /// <param name="redirectOutput">Read the output even without a logger (it is then dropped).</param>
    /// <param name="mode">How the process runs.</param>
    /// <param name="logger">Receives each output line; error lines as errors.</param>
    /// <param name="workingDirectory">Folder to start in; null for the program's folder.</param>
    /// <param name="hiddenCmdProc">Start without a window.</param>
    /// <param name="captureOutputToLogFile">Also write the output to a log file in the temp folder.</param>
    public HostProcess(int id, string fileName, string arguments, bool redirectOutput, ProcessMode mode, ILogSink logger, string workingDirectory, bool hiddenCmdProc, bool captureOutputToLogFile)
    {
        if (string.IsNullOrEmpty(fileName))
        {
            throw new ArgumentNullException("fileName");
        }
        this.id = id;
        this.logger = logger;
        Mode = mode;
        bool readOutput = redirectOutput || logger != null || captureOutputToLogFile;
        ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments ?? string.Empty)
        {
            UseShellExecute = false,
            CreateNoWindow = hiddenCmdProc || mode != ProcessMode.Standard,
            RedirectStandardOutput = readOutput,
            RedirectStandardError = readOutput,
            RedirectStandardInput = mode == ProcessMode.VirtualMachine,
            WorkingDirectory = workingDirectory ?? (Path.GetDirectoryName(fileName) ?? string.Empty)
        };
        if (captureOutputToLogFile)
        {
            string logPath = Path.Combine(Path.GetTempPath(), string.Format("{0}_{1}_{2}.log", Path.GetFileNameWithoutExtension(fileName), id, DateTime.UtcNow.ToString("yyyyMMddHHmmss")));
            logFile = new StreamWriter(logPath, false) { AutoFlush = true };
        }
        process = new Process { StartInfo = startInfo, EnableRaisingEvents = true };
        if (readOutput)
        {
            process.OutputDataReceived += (sender, e) => WriteLine(e.Data, false);
            process.ErrorDataReceived += (sender, e) => WriteLine(e.Data, true);
        }
        process.Start();
        if (mode == ProcessMode.Constrained)
        {
            try
            {
                process.PriorityClass = ProcessPriorityClass.BelowNormal;
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is System.ComponentModel.Win32Exception || ex is PlatformNotSupportedException)
            {
                logger?.LogErrorMessage(string.Format("Process {0} ({1}) could not be given a lower priority: {2}", id, fileName, ex.Message));
            }
        }
        if (readOutput)
        {
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }
    }

    public ProcessMode Mode { get; }

    /// <summary>
    /// A relative path taken from the folder of the application (where its helper programs are
    /// installed); a rooted path as it is.
    /// </summary>
    public static string ResolvePath(string path)
    {
        if (string.IsNullOrEmpty(path) || Path.IsPathRooted(path))
        {
            return path;
        }
        return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
    }

    /// <summary>
    /// The id the operating system gave the process.
    /// </summary>
    public int GetProcessId()
    {
        return process.Id;
    }

    public bool HasExited()
    {
        return process.HasExited;
    }

    /// <summary>
    /// The exit code; only valid once the process has exited.
    /// </summary>
    public int GetExitCode()
    {
        return process.ExitCode;
    }

    private void WriteLine(string line, bool isError)
    {
        if (line == null)
        {
            return;
        }
        lock (logLock)
        {
            logFile?.WriteLine(line);
            if (logger != null)
            {
                if (isError)
                {
                    logger.LogErrorMessage(line);
                }
                else
                {
                    logger.LogMessage(line);
                }
            }
        }
    }

    /// <summary>
    /// Waits until the process ends; false when it still runs after the timeout.
    /// </summary>
    public bool WaitForExit(TimeSpan timeout)
    {
        if (!process.WaitForExit((int)Math.Min(int.MaxValue, Math.Max(0, timeout.TotalMilliseconds))))
        {
            return false;
        }
        // The parameterless wait lets the asynchronous output readers finish.
        process.WaitForExit();
        return true;
    }

    /// <summary>
    /// Waits until the process ends, however long it takes.
    /// </summary>
    public void Wait()
    {
        process.WaitForExit();
    }

    /// <summary>
    /// Asks the process to end and waits up to the timeout: a process with a window is asked to
    /// close it, one without gets its standard input closed. True when it has ended.
    /// </summary>
    public bool Terminate(TimeSpan timeout)
    {
        if (process.HasExited)
        {
            return true;
        }
        try
        {
            if (!process.CloseMainWindow() && process.StartInfo.RedirectStandardInput)
            {
                process.StandardInput.Close();
            }
        }
        catch (InvalidOperationException)
        {
            return true;
        }
        return WaitForExit(timeout);
    }

    /// <summary>
    /// Kills the process (and, where the system can, the processes it started); errors are
    /// logged, not thrown.
    /// </summary>
    public void AttemptKillProcessTree()
    {
        try
        {
            if (process.HasExited)
            {
                return;
            }
            if (PlatformInfo.IsWindows)
            {
                // taskkill /T ends the children with the process.
                using (Process taskKill = Process.Start(new ProcessStartInfo("taskkill", "/T /F /PID " + process.Id) { UseShellExecute = false, CreateNoWindow = true }))
                {
                    taskKill?.WaitForExit(5000);
                }
            }
            else
            {
                // pkill -P ends the direct children; the process itself is killed below.
                using (Process pkill = Process.Start(new ProcessStartInfo("pkill", "-KILL -P " + process.Id) { UseShellExecute = false, CreateNoWindow = true }))
                {
                    pkill?.WaitForExit(5000);
                }
            }
            if (!process.HasExited)
            {
                process.Kill();
            }
        }
        catch (Exception ex)
        {
            logger?.LogErrorMessage(string.Format("Process {0} ({1}) could not be killed: {2}", id, process.StartInfo.FileName, ex.Message));
        }
    }

    /// <summary>
    /// Stops the process at once.
    /// </summary>
    public void Kill()
    {
        try
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
        }
        catch (InvalidOperationException)
        {
            // It ended in the meantime.
        }
    }

    public void Dispose()
    {
        if (disposed)
        {
            return;
        }
        disposed = true;
        // A process still running when its owner lets go is stopped with it.
        Kill();
        process.Dispose();
        lock (logLock)
        {
            logFile?.Dispose();
        }
    }
}
