/*
 * Builds and starts a Linux QEMU microVM sandbox. The VM boots a kernel whose root is the host
 * filesystem, shared read-only over 9p, and runs a generated bash script as PID 1 that finally
 * execs the requested application as UID 65534. Launch first checks the shared directories, QEMU
 * and the kernel image. It then assembles the QEMU argument string, writes init.sh into a
 * temporary scope, marks it executable and wraps everything in a HostProcess. The returned
 * VmSession owns that process and the scope holding the script and socket files, so both live
 * until the session is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using Xml;
using Buffers;
using Support;
using Scheduling;

namespace Xml;

internal class MicroVmLauncher
{
    /// <summary>
    /// Mount tags from MountTag must match in two places: the -virtfs arguments and the mount lines
    /// written into the script. Both loops walk the directories array in the same order, so the
    /// index-to-directory pairing stays consistent.
    /// </summary>
    [SupportedOSPlatform("linux")]
    public static MicroVmLauncher.VmSession Launch(string application, string arguments, ILogSink logger, string dir, 
        string kernelImagePath, IEnumerable<KeyValuePair<string, string>> environmentVariables, 
        bool showBootSequence, string[] hideDirectories, int numberOfBackingStores, bool allowedNetworks, 
        params PathProbes[] directoryPermissions)
    {
        // Each backing store adds a chardev and virtserialport pair, so the count is capped. For
        // example, 30 requested yields 24 ports, sandbox0.data through sandbox23.data. Zero or a
        // negative count adds none, because the later loop never runs.
        numberOfBackingStores = Math.Min(numberOfBackingStores, 24);
        
        // The scope is passed to the returned VmSession, which disposes it. It must stay alive
        // while QEMU runs, because init.sh and every socket file sit inside it.
        TempFolder.TempFolderScope initDir = TempFolder.Default.CreateScope("qemuinit");
        string hostInitPath = Path.Combine(initDir.FolderPath, "init.sh");
        string hostControlSocketPath = Path.Combine(initDir.FolderPath, "comm.sock");
        
        SearchLocation[] directories = PathProbes.Lookup(dir, directoryPermissions).ToArray();
        // Every resolved location must be an existing directory on the host. Otherwise the first
        // missing one is logged and launching stops with an exception.
        if (directories.Any(x => !Directory.Exists(x.GetDirectoryName())))
        {
            logger.LogErrorMessage("Directory " + directories.First(x => !Directory.Exists(x.GetDirectoryName())).GetDirectoryName() + " does not exist!");
            throw new InvalidOperationException("Must provide only directories to share");
        }
        
        // Setup the QEMU executable path
        string qemuPath = "/usr/bin/qemu-system-x86_64"; 
        // The PATH lookup is tried only when the fixed path is absent. If neither exists, the
        // error message names the fixed path.
        if (!File.Exists(qemuPath))
        {
            string altPath = ExecutableLocator.FindOnPath("qemu-system-x86_64");
            if (File.Exists(altPath))
            {
                qemuPath = altPath;
            }
            else
            {
                throw new InvalidOperationException($"Could not find QEMU at '{qemuPath}'");
            }
        }
        
        if (!File.Exists(kernelImagePath))
        {
            throw new InvalidOperationException($"Could not find kernel image at '{kernelImagePath}'");
        }
        
        string[] shadowed = [];
        // The variable holds a semicolon-separated list that is trimmed, with blank entries
        // dropped. For example, " /opt ; ;/srv" gives ["/opt", "/srv"]. These entries are hidden
        // after hideDirectories.
        string? extraHideDirectories = Environment.GetEnvironmentVariable("DORVETEC_PYTHON_SANDBOX_ADDITIONAL_HIDE_DIRECTORIES");
        if (extraHideDirectories is not null && !string.IsNullOrWhiteSpace(extraHideDirectories))
        {
            shadowed = extraHideDirectories.Split(';')
                               .Select(x => x.Trim())
                               .Where(x => !string.IsNullOrWhiteSpace(x))
                               .ToArray();
        }
        
        // Next, setup all of the kernel command line arguments.
        List<string> cmdlineArgs = new(17)
        {
            "console=ttyS0", 
            "root=host_root", 
            "rootfstype=9p", 
            "rootflags=trans=virtio,version=9p2000.L,ro,nosuid,cache=mmap", 
            $"init={hostInitPath}", 
            "panic=-1", 
            "net.ifnames=0", 
            "biosdevname=0", 
            "mitigations=off",
            "apparmor=0",
            "audit=0",
            "ima=off",
            "cryptomgr.notests",
            "nokaslr", 
            "random.trust_cpu=on",
            "rcupdate.rcu_expedited=1", 
            "raid=noautodetect"
        };

        // When boot output is not wanted, "quiet" is put at the front of the kernel command line.
        if (!showBootSequence)
        {
            cmdlineArgs.Insert(0, "quiet");
        }

        // The share tagged host_root is what root=host_root in the kernel command line mounts. All
        // kernel arguments travel inside one quoted -append value. -serial stdio carries the
        // console=ttyS0 output to the host process. comm.sock is the control channel, seen in the
        // guest as port sandbox.data. server=on,wait=off lets QEMU listen on it without waiting
        // for a client before booting.
        string command =
            $"-kernel {kernelImagePath} " + 
            "-cpu Nehalem,tsc-frequency=2000000000 " + 
            "-virtfs local,path=/,mount_tag=host_root,security_model=none,readonly=on " + 
            $"-append \"{string.Join(" ", cmdlineArgs)}\" " + 
            "-no-reboot -machine q35 " + 
            "-accel kvm -accel tcg,thread=multi,tb-size=1024 -smp 4 -m 2G " + 
            "-nographic -nodefaults -vga none -display none -serial stdio " + 
            "-device virtio-rng-pci " + 
            "-device virtio-serial-pci " + 
            $"-chardev socket,path={hostControlSocketPath},server=on,wait=off,id=app_comm -device virtserialport,chardev=app_comm,name=sandbox.data " + 
            "-netdev user,id=net0 -device virtio-net-pci,netdev=net0,romfile= ";
        
        List<GuestSocket> sockets = [];
        // One random token is shared by all backing-store socket names in this launch.
        string token = RandomIdGenerator.GenerateToken(4);
        for (int i = 0; i < numberOfBackingStores; i++)
        {
            // For example, i=2 gives comm2<token>.sock on the host and port sandbox2.data in the
            // guest. The script's '^sandbox.*\.data$' pattern matches these as well as the control
            // port.
            string fname = Path.Combine(initDir.FolderPath, $"comm{i}{token}.sock");
            string guestDevName = $"sandbox{i}.data";
            command += 
                $"-chardev socket,path={fname},server=on,wait=off,id=app_comm{i} " + 
                $"-device virtserialport,chardev=app_comm{i},name={guestDevName} ";
            sockets.Add(new GuestSocket(fname, guestDevName));
        }
        
        // Extra shares get tags host_dir_0, host_dir_1 and so on by position. Read-write shares
        // use the mapped-file security model; read-only ones use none with readonly=on.
        for (int i = 0; i < directories.Length; i++)
        {
            command += 
                $"-virtfs local,path={directories[i].GetDirectoryName()},mount_tag={MountTag(i)}," + 
                $"{(directories[i].GetReadWrite() ? "security_model=mapped-file" : "security_model=none,readonly=on")} ";
        }
        
        // Create the host side init script for this microVM
        string internetBlock = allowedNetworks ? "" : @"# Block standard home/corporate subnets
ip route add blackhole 192.168.0.0/16
ip route add blackhole 172.16.0.0/12

# Block the rest of the 10.x.x.x network
ip route add blackhole 10.0.0.0/8";

        // With set -e, any failing command ends init. Init is PID 1, so the kernel then panics;
        // panic=-1 together with -no-reboot makes QEMU exit instead of rebooting. The resolv.conf
        // bind mount relies on /tmp already being a fresh tmpfs. The serial-port loop hands every
        // sandbox port to UID 65534 so the application can use it after privileges drop. The
        // generated lines below are appended after this block.
        string output = $@"#!/bin/bash
# ==============================================================================
# MicroVM Init & Sandbox Configuration (PID 1)
# ==============================================================================
set -e
echo ""--- Booting MicroVM Sandbox ---""

# Mount Core Kernel Filesystems
# Since we have no initrd, the host root doesn't have these active for the guest.
mount -t devtmpfs devtmpfs /dev 2>/dev/null || true
mount -t proc proc /proc
mount -t sysfs sysfs /sys

# The Blackout Zone (Shadowing)
# We mount RAM-backed tmpfs over sensitive host directories. 
# This completely hides the host files from the guest.
echo ""Initializing shadow mounts...""
mount -t tmpfs tmpfs /home -o mode=0755
mount -t tmpfs tmpfs /root -o mode=0700
mount -t tmpfs tmpfs /var/log -o mode=0755
mount -t tmpfs tmpfs /run -o mode=0755
mount -t tmpfs tmpfs /tmp -o mode=1777

# Configure Networking & Firewall
echo ""Configuring network...""
ip link set lo up
ip link set eth0 up
ip addr add 10.0.2.15/24 dev eth0
ip route add default via 10.0.2.2

# Dynamically shadow the host's broken DNS config with QEMU's DNS
echo ""nameserver 10.0.2.3"" > /tmp/resolv.conf
mount --bind /tmp/resolv.conf /etc/resolv.conf

# Block cloud metadata endpoints (Optional, but good for security)
ip route add blackhole 169.254.169.254

{internetBlock}

# Environment Setup
# Force .NET to run without the massive libicu dependency
export DOTNET_SYSTEM_GLOBALIZATION_INVARIANT=1
export DOTNET_SKIP_FIRST_TIME_EXPERIENCE=1
export DOTNET_CLI_TELEMETRY_OPTOUT=1

# Process Limit: Make sure we have enough to spawn more .NET processes, but not too many
ulimit -u 8192

# File descriptor Limit
ulimit -n 4096

# File Size Limit: Prevent them from writing a 100GB log file to the 9p share
# (Limit to ~100MB)
ulimit -f 102400

# ---------------------------------------------------------
# Virtio Serial Permission Fix
# ---------------------------------------------------------
# Find the dynamically assigned virtio port and grant access to UID 65534
for syspath in /sys/class/virtio-ports/*; do
    # Use grep to match: starts with 'sandbox' (^), anything in between (.*), ends with '.data' ($)
    if [ -f ""$syspath/name"" ] && grep -q '^sandbox.*\.data$' ""$syspath/name""; then
        VPORT=""/dev/$(basename ""$syspath"")""
        
        echo ""Found sandbox communications pipe at $VPORT""
        
        # Transfer ownership to the unprivileged user (UID 65534)
        chown 65534:65534 ""$VPORT""
        
        # Optional: Lock it down so ONLY the unprivileged user can read it
        chmod 600 ""$VPORT""
    fi
done
# ---------------------------------------------------------
";
        
        // The guest's bash would treat a trailing carriage return as part of each command. So the
        // writer's newline is set to LF and CRLF inside the literals is rewritten.
        using (StreamWriter sw = new StreamWriter(hostInitPath))
        {
            // Enforces LF just in case host system is Windows and CRLF is used.
            sw.NewLine = "\n";
            
            sw.Write(output.Replace("\r\n", "\n"));

            // Values pass through EscapeForDoubleQuotes. Keys are written as given.
            if (environmentVariables is not null)
            {
                sw.WriteLine("echo \"[Init Command] Setting environment variables...\"");
                foreach (var kvp in environmentVariables)
                {
                    sw.WriteLine($"export {kvp.Key}=\"{EscapeForDoubleQuotes(kvp.Value)}\"");
                }

            }
            
            sw.WriteLine("echo \"[Init Command] Mounting additional directories...\"");
            // Each share is created as a mount point and then mounted with the same tag it was
            // given on the QEMU command line. Read-write shares are mounted with access=any and
            // chowned to 65534, so the unprivileged application can write to them.
            for (var i = 0; i < directories.Length; i++)
            {
                sw.WriteLine($"echo \"[Init Command] Mounting {directories[i].GetDirectoryName()}...\"");
                sw.WriteLine($"mkdir -p \"{directories[i].GetDirectoryName()}\"");
                sw.WriteLine($"mount -n -t 9p -o trans=virtio,version=9p2000.L,{(directories[i].GetReadWrite() ? "rw,access=any" : "ro")} {MountTag(i)} \"{directories[i].GetDirectoryName()}\"");
                if (directories[i].GetReadWrite())
                {
                    sw.WriteLine($"chown 65534:65534 \"{directories[i].GetDirectoryName()}\"");
                }
            }
            
            if (hideDirectories.Length != 0 || shadowed.Length != 0)
            {
                sw.WriteLine("echo \"[Init Command] Hiding additional directories...\"");
            
                // Each entry is covered by a read-only 1M tmpfs, but only if the path exists
                // inside the guest. Missing paths are logged and skipped, so set -e is not
                // tripped.
                foreach (string hideDir in hideDirectories.Concat(shadowed))
                {
                    string hideScript = $@"
echo ""[Init Command] Hiding {hideDir}...""

if [ -d ""{hideDir}"" ]; then
    echo "" -> Masking existing directory: {hideDir}""
    mount -t tmpfs -o ro,size=1M tmpfs ""{hideDir}""
else
    echo "" -> Skipping {hideDir} (Does not exist on host)""
fi
";
                    sw.Write(hideScript.Replace("\r\n", "\n"));
                }
            }

            // A zero umask gives files the application creates on read-write shares full
            // permissions.
            sw.WriteLine("umask 0000");
            sw.WriteLine($"echo \"[Init Command] Dropping privileges and starting '{application}'...\"");
            // exec replaces the init shell, so the application itself becomes PID 1 under UID/GID
            // 65534 with no new privileges. When it exits, the panic path above ends the VM.
            // application and arguments are inserted unquoted, so the shell splits them into
            // words.
            sw.WriteLine($"exec setpriv --reuid=65534 --regid=65534 --clear-groups --no-new-privs {application} {arguments}");
        }
        
        // Make it executable
        // The kernel executes init.sh directly, so it needs execute bits.
        UnixFilePermissions.Add(hostInitPath, "ugo+x");
        
        // Generate results
        HostProcess request = new HostProcess(1, 
            qemuPath,
            command, 
            false,
            HostProcess.ProcessMode.VirtualMachine, 
            logger, 
            null, 
            true, 
            false);
        
        // The session receives the same socket list whose ports were added to the command, in
        // index order.
        return new MicroVmLauncher.VmSession(request, hostControlSocketPath, sockets, initDir);
    }

    /// <summary>
    /// Backslashes are escaped first so the backslashes added by the later replacements are not
    /// doubled. For example, a"$b becomes a\"\$b. A null value yields null, which interpolates as
    /// an empty string, giving export K="".
    /// </summary>
    private static string EscapeForDoubleQuotes(string value) =>
        value?.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("$", "\\$").Replace("`", "\\`");

    /// <summary>
    /// Pairs a host Unix socket path with the guest port name QEMU exposes for it. Equality
    /// compares both strings ordinally through the default comparer.
    /// </summary>
    public readonly struct GuestSocket : IEquatable<MicroVmLauncher.GuestSocket>
    {
        private readonly string _socketPath;
        private readonly string _guestId;

        public GuestSocket(string socketPath, string guestId)
        {
            _socketPath = socketPath;
            _guestId = guestId;
        }

        public string SocketPath
        {
            get => _socketPath;
            init => _socketPath = value;
        }

        public string GuestId
        {
            get => _guestId;
            init => _guestId = value;
        }

        /// <summary>
        /// Produces text such as "SocketToInternalId { socketPath = /tmp/x/comm0t.sock, guestId =
        /// sandbox0.data }".
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("SocketToInternalId");
            stringBuilder.Append(" { ");
            if (PrintMembers(stringBuilder))
            {
                stringBuilder.Append(' ');
            }
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        private bool PrintMembers(StringBuilder builder)
        {
            builder.Append("socketPath = ");
            builder.Append(SocketPath);
            builder.Append(", guestId = ");
            builder.Append(GuestId);
            return true;
        }

        public static bool operator !=(MicroVmLauncher.GuestSocket left, MicroVmLauncher.GuestSocket right) => !(left == right);

        public static bool operator ==(MicroVmLauncher.GuestSocket left, MicroVmLauncher.GuestSocket right) => left.Equals(right);

        public override int GetHashCode()
        {
            // Combines both hashes with a constant multiplier. In the default unchecked context,
            // overflow simply wraps.
            return EqualityComparer<string>.Default.GetHashCode(_socketPath) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_guestId);
        }

        public override bool Equals(object? obj)
        {
            return obj is MicroVmLauncher.GuestSocket && Equals((MicroVmLauncher.GuestSocket)obj);
        }

        public bool Equals(MicroVmLauncher.GuestSocket other)
        {
            return EqualityComparer<string>.Default.Equals(_socketPath, other._socketPath) && EqualityComparer<string>.Default.Equals(_guestId, other._guestId);
        }

        public void Deconstruct(out string socketPath, out string guestId)
        {
            socketPath = SocketPath;
            guestId = GuestId;
        }
    }

    /// <summary>
    /// Tags depend only on position, so index 0 is always host_dir_0 for both the QEMU share and
    /// the guest mount.
    /// </summary>
    private static string MountTag(int index) => $"host_dir_{index}";

    /// <summary>
    /// Holds the running VM process, the socket paths clients connect to, and the temporary scope
    /// that keeps those files on disk.
    /// </summary>
    public class VmSession : IDisposable
    {
        private HostProcess _process;
        // The path to a unix socket file where the C# process can send messages to the guest
        private string _controlSocketPath;
        private List<MicroVmLauncher.GuestSocket> _dataSockets;
        private IDisposable _directory;
        
        public VmSession(HostProcess process, string controlSocketPath, 
            List<MicroVmLauncher.GuestSocket> dataSockets, IDisposable dir)
        {
            _process = process;
            _controlSocketPath = controlSocketPath;
            _dataSockets = dataSockets;
            _directory = dir;
        }

        public string GetControlSocketPath() => _controlSocketPath;

        /// <summary>
        /// Returns the stored list itself, so changes made by callers are seen by the session.
        /// </summary>
        public List<MicroVmLauncher.GuestSocket> GetSockets() => _dataSockets;
        
        public void Stop() => _process?.Kill();

        /// <summary>
        /// Reports false when there is no process, as well as when the timeout passes first.
        /// </summary>
        public bool WaitForExit(TimeSpan timeout) => _process?.WaitForExit(timeout) ?? false;

        /// <summary>
        /// The process is disposed before the scope, so its init script and sockets are deleted
        /// last.
        /// </summary>
        public void Dispose()
        {
            _process?.Dispose();
            _directory.Dispose();
        }
    }
}
