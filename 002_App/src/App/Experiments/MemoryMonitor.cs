using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace App.Experiments
{
    /// <summary>
    /// Tells a run when the process is close to running out of memory: a 32-bit process near the
    /// end of its address space, or a 64-bit process on a machine with little physical memory
    /// left. The answer is kept for a second, since runs ask often.
    /// </summary>
    internal static class MemoryMonitor
    {
        public enum MemoryStatus
        {
            Normal,
            X86AddressSpaceLow,
            X64MemoryLow
        }

        // A 32-bit process gets 2 GB of address space (4 GB when large address aware); past
        // 1.6 GB of private bytes allocations start to fail.
        private const long X86PrivateBytesLimit = 1600L * 1024 * 1024;
        // Below 256 MB or 3 % of the physical memory available the machine starts to page hard.
        private const long X64MinimumAvailableBytes = 256L * 1024 * 1024;
        /// <summary>
        /// 3 % of 16 GB is about 491 MB, so the fraction decides. On 4 GB it is about 123 MB, so
        /// the 256 MB floor decides.
        /// </summary>
        private const double X64MinimumAvailableFraction = 0.03;

        private static readonly object sync = new object();
        private static MemoryStatus lastStatus = MemoryStatus.Normal;
        /// <summary>
        /// MinValue makes the first call always measure.
        /// </summary>
        private static DateTime lastCheck = DateTime.MinValue;

        public static MemoryStatus GetStatus()
        {
            // Callers that arrive together wait here, so only one of them measures.
            lock (sync)
            {
                DateTime now = DateTime.UtcNow;
                // At most one measurement per second. UTC keeps the interval steady across local
                // clock changes.
                if ((now - lastCheck).TotalSeconds >= 1.0)
                {
                    lastStatus = Measure();
                    lastCheck = now;
                }
                return lastStatus;
            }
        }

        private static MemoryStatus Measure()
        {
            // A pointer size of 4 means a 32-bit process, whatever the machine.
            if (IntPtr.Size == 4)
            {
                using (Process current = Process.GetCurrentProcess())
                {
                    return current.PrivateMemorySize64 > X86PrivateBytesLimit ? MemoryStatus.X86AddressSpaceLow : MemoryStatus.Normal;
                }
            }
            long total;
            long available;
            // If memory cannot be read, the result is Normal, so a run is never held back by a
            // failed reading.
            if (!TryGetPhysicalMemory(out total, out available))
            {
                return MemoryStatus.Normal;
            }
            // Either threshold alone is enough to report low memory.
            if (available < X64MinimumAvailableBytes || available < total * X64MinimumAvailableFraction)
            {
                return MemoryStatus.X64MemoryLow;
            }
            return MemoryStatus.Normal;
        }

        private static bool TryGetPhysicalMemory(out long total, out long available)
        {
            total = 0;
            available = 0;
            try
            {
                // /proc/meminfo is tried first. Its values are in kB.
                if (File.Exists("/proc/meminfo"))
                {
                    foreach (string line in File.ReadAllLines("/proc/meminfo"))
                    {
                        if (line.StartsWith("MemTotal:", StringComparison.Ordinal))
                        {
                            total = ParseKilobytes(line);
                        }
                        else if (line.StartsWith("MemAvailable:", StringComparison.Ordinal))
                        {
                            available = ParseKilobytes(line);
                        }
                    }
                    // Both lines are required. Without a MemAvailable line the result is false,
                    // which is reported as Normal.
                    return total > 0 && available > 0;
                }
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    MemoryStatusEx status = new MemoryStatusEx();
                    // The length must be set before the call, or the native function fails.
                    status.Length = (uint)Marshal.SizeOf(typeof(MemoryStatusEx));
                    if (GlobalMemoryStatusEx(ref status))
                    {
                        total = (long)status.TotalPhysical;
                        available = (long)status.AvailablePhysical;
                        return true;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
            catch (DllNotFoundException)
            {
            }
            // Only the exception types caught above end up here. Any other exception reaches the
            // caller.
            return false;
        }

        private static long ParseKilobytes(string line)
        {
            // "MemTotal:   16318568 kB" splits into three parts and gives 16318568 * 1024 =
            // 16710213632 bytes.
            string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            long kilobytes;
            return parts.Length >= 2 && long.TryParse(parts[1], out kilobytes) ? kilobytes * 1024 : 0;
        }

        /// <summary>
        /// Sequential layout keeps the native field order, so fields must not be reordered or
        /// removed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MemoryStatusEx
        {
            public uint Length;
            public uint MemoryLoad;
            public ulong TotalPhysical;
            public ulong AvailablePhysical;
            public ulong TotalPageFile;
            public ulong AvailablePageFile;
            public ulong TotalVirtual;
            public ulong AvailableVirtual;
            public ulong AvailableExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GlobalMemoryStatusEx(ref MemoryStatusEx buffer);
    }
}
