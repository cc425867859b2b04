using System;
using System.IO;

namespace Xml
{
    /// <summary>
    /// What the process runs on, as the script host and the containers need it. The values are
    /// read once; Refresh reads them again.
    /// </summary>
    internal static class PlatformInfo
    {
        private static bool? isWindows;
        private static bool? isLinux;
        private static bool? isNetCore;
        private static bool? isAppContainerSupported;

        /// <summary>
        /// True on Windows.
        /// </summary>
        public static bool IsWindows
        {
            get
            {
                if (isWindows == null)
                {
                    PlatformID platform = Environment.OSVersion.Platform;
                    isWindows = platform == PlatformID.Win32NT || platform == PlatformID.Win32Windows || platform == PlatformID.Win32S || platform == PlatformID.WinCE;
                }
                return isWindows.Value;
            }
        }

        /// <summary>
        /// True on Linux (Unix that is not macOS).
        /// </summary>
        public static bool IsLinux
        {
            get
            {
                if (isLinux == null)
                {
                    PlatformID platform = Environment.OSVersion.Platform;
                    // Mono reports macOS as Unix too; only macOS has this system folder.
                    isLinux = (platform == PlatformID.Unix || (int)platform == 128) && !Directory.Exists("/System/Library/CoreServices");
                }
                return isLinux.Value;
            }
        }

        /// <summary>
        /// True when the runtime is .NET Core or .NET 5 and later rather than .NET Framework or
        /// Mono.
        /// </summary>
        public static bool IsNetCore
        {
            get
            {
                if (isNetCore == null)
                {
                    string location = typeof(object).Assembly.Location ?? string.Empty;
                    isNetCore = Type.GetType("Mono.Runtime") == null && location.IndexOf("Microsoft.NETCore.App", StringComparison.OrdinalIgnoreCase) >= 0;
                }
                return isNetCore.Value;
            }
        }

        /// <summary>
        /// True where paths need the long path prefix (\\?\): .NET Framework on Windows.
        /// </summary>
        public static bool IsUncPath
        {
            get { return IsWindows && !IsNetCore && Type.GetType("Mono.Runtime") == null; }
        }

        /// <summary>
        /// True on Windows 8 (6.2) and later, which have AppContainer sandboxes.
        /// </summary>
        public static bool IsWindowsAppContainerSupported
        {
            get
            {
                if (isAppContainerSupported == null)
                {
                    isAppContainerSupported = IsWindows && Environment.OSVersion.Version >= new Version(6, 2);
                }
                return isAppContainerSupported.Value;
            }
        }

        /// <summary>
        /// Forgets what was read, so the next use reads it again.
        /// </summary>
        public static void Refresh()
        {
            isWindows = null;
            isLinux = null;
            isNetCore = null;
            isAppContainerSupported = null;
        }

        /// <summary>
        /// Throws PlatformNotSupportedException unless running on Windows.
        /// </summary>
        public static void ThrowIfNotWindows()
        {
            if (!IsWindows)
            {
                throw new PlatformNotSupportedException("This operation is only supported on Windows.");
            }
        }
    }
}
