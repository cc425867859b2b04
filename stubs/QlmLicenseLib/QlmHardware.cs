// Stand-in for the licence library QlmLicenseLib (a licence server that can't be had): hardware queries.
// They read what the operating system tells about the machine; none of them makes or checks a key.
namespace QlmLicenseLib
{
    using System;
    using System.IO;
    using System.Linq;

    public class QlmHardware
    {
        private const string DmiFolder = "/sys/class/dmi/id";

        public bool RunningOnVM()
        {
            return RunningOnHyperV() || RunningOnVirtualBox() || RunningOnVMWare() || CpuReportsHypervisor();
        }

        public bool RunningOnHyperV()
        {
            return DmiMentions("Microsoft Corporation") && DmiMentions("Virtual Machine");
        }

        public bool RunningOnVirtualBox()
        {
            return DmiMentions("VirtualBox") || DmiMentions("innotek");
        }

        public bool RunningOnVMWare()
        {
            return DmiMentions("VMware");
        }

        /// <summary>
        /// The machine's own identifier (the systemd/D-Bus machine id where there is one), else
        /// the machine name.
        /// </summary>
        public string GetUniqueSystemIdentifier1()
        {
            foreach (string path in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
            {
                string id = ReadText(path);
                if (!string.IsNullOrWhiteSpace(id))
                {
                    return id.Trim();
                }
            }
            return Environment.MachineName;
        }

        private static bool DmiMentions(string text)
        {
            foreach (string name in new[] { "sys_vendor", "product_name", "board_vendor", "bios_vendor" })
            {
                string value = ReadText(Path.Combine(DmiFolder, name));
                if (value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool CpuReportsHypervisor()
        {
            string cpuInfo = ReadText("/proc/cpuinfo");
            if (cpuInfo == null)
            {
                return false;
            }
            return cpuInfo.Split('\n')
                .Where(line => line.StartsWith("flags", StringComparison.Ordinal))
                .Any(line => line.Split(' ', '\t').Contains("hypervisor"));
        }

        private static string ReadText(string path)
        {
            try
            {
                return File.Exists(path) ? File.ReadAllText(path) : null;
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}
