using System;
using System.Diagnostics;
using System.Management;

namespace Scheduling {
    internal static class PhysicalCoreCounter {

        /// <summary>
        /// Computed once per process; changes to the hardware later are not picked up.
        /// </summary>
        static PhysicalCoreCounter() => CoreCount = computePhysicalCoreCount();

        public static int GetPhysicalCoreCount() => CoreCount;

        #region Impl
        // On Windows, returns the number of physical cores when it is at least half the logical processor count.
        // Otherwise, and on other machines, returns the ProcessorCount.
        private static int computePhysicalCoreCount() {
            try {
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                    return Environment.ProcessorCount;
                var cores = 0; // Total core counter
                foreach (var item in new ManagementObjectSearcher("Select NumberOfCores from Win32_Processor").Get()) {
                    // Sums across all processor sockets; a missing value counts as 0.
                    cores += int.Parse(item["NumberOfCores"]?.ToString() ?? "0");
                }
                var halfProcessorCount = Environment.ProcessorCount / 2.0;

                // For example, with 16 logical processors and 8 cores it returns 8. A WMI result
                // under half, such as 0, falls back to 16.
                if (cores >= halfProcessorCount)
                    return cores;
                return Environment.ProcessorCount;
            }
            catch (Exception ex) {
                Trace.TraceError("Problem getting physical core count: " + ex.Message);
                return Environment.ProcessorCount;
            }
        }
        #endregion
        #region Data
        private static readonly int CoreCount;
        #endregion
    }
}
