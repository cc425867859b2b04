/*
 * Creates a Windows job object that ends its processes when its handle closes, and places one
 * process, found by its id, into it. The process and anything it starts then end when Dispose
 * closes the handle. The constructor either finishes all three steps (create, set limits, assign)
 * or throws the last Win32 error.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

#pragma warning disable CA1416 // Windows-only; made only for AppContainer processes.

namespace Xml;

/// <summary>
/// A Windows job object holding a sandboxed process, so that the process and whatever it started
/// end when the job is disposed (or this process ends).
/// </summary>
internal sealed class ContainerJob : IDisposable
{
    private nint job;

    public ContainerJob(int processId)
    {
        PlatformInfo.ThrowIfNotWindows();
        job = NativeProcess.CreateJobObject(IntPtr.Zero, null);
        if (job == 0)
        {
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }
        var limits = new NativeProcess.JobExtendedLimitInformation();
        // Without this flag, closing the job handle would leave its processes running.
        limits.BasicLimitInformation.LimitFlags = NativeProcess.JobObjectLimitKillOnJobClose;
        if (!NativeProcess.SetInformationJobObject(job, NativeProcess.JobObjectExtendedLimitInformation, ref limits, (uint)Marshal.SizeOf(typeof(NativeProcess.JobExtendedLimitInformation))))
        {
            int error = Marshal.GetLastWin32Error();
            // The job handle is closed before throwing, so a failed setup does not leak it.
            NativeProcess.CloseHandle(job);
            job = 0;
            throw new Win32Exception(error);
        }
        nint process = NativeProcess.OpenProcess(NativeProcess.ProcessSetQuota | NativeProcess.ProcessTerminate, false, (uint)processId);
        if (process == 0)
        {
            int error = Marshal.GetLastWin32Error();
            NativeProcess.CloseHandle(job);
            job = 0;
            throw new Win32Exception(error);
        }
        try
        {
            if (!NativeProcess.AssignProcessToJobObject(job, process))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }
        finally
        {
            // The process handle is needed only for the assignment, so it is closed whether or not
            // that succeeds.
            NativeProcess.CloseHandle(process);
        }
    }

    /// <summary>
    /// Closing the job ends every process in it.
    /// </summary>
    public void Dispose()
    {
        if (job != 0)
        {
            NativeProcess.CloseHandle(job);
            // Zeroing the handle makes a second Dispose do nothing.
            job = 0;
        }
    }
}
