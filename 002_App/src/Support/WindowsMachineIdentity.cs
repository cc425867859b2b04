using System;
using PeriodicStatistics;

namespace Support
{
    /// <summary>
    /// Machine binding used by Schedules.LicenseManager on Windows. A licence document records
    /// GetMachineData() when it is written; IsForThisMachine then accepts the document only on a
    /// machine that produces the same data.
    /// </summary>
    /// <remarks>
    /// The original implementation is not in the sources. The data is the machine name, the same
    /// identity Support/licensing.cs and FileLicenseDriver pass to the licence provider
    /// (Environment.MachineName). Empty or missing data never matches, so a document without
    /// machine data fails the machine-bound check rather than passing it.
    /// </remarks>
    internal sealed class WindowsMachineIdentity : IMachineBinding
    {
        public string GetMachineData()
        {
            string name = Environment.MachineName;
            return string.IsNullOrEmpty(name) ? string.Empty : name.Trim().ToUpperInvariant();
        }

        public bool IsForThisMachine(string machineData)
        {
            if (string.IsNullOrWhiteSpace(machineData))
                return false;
            string current = GetMachineData();
            return current.Length > 0 && string.Equals(machineData.Trim(), current, StringComparison.OrdinalIgnoreCase);
        }
    }
}
