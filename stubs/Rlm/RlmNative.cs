// Stand-in for the binding to the native licence-server library (a licence server that can't be had):
// always refuses. No server opens (the handle is zero), no licence checks out, activates or lists, and
// every status is an error whose text says so; the engine's licence check stays in force.
namespace Support
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Text;

    internal static class RlmNative
    {
        /// <summary>Status of every call that needs the licence library.</summary>
        internal const int Unavailable = -101;

        private static readonly Dictionary<string, IntPtr> messages = new Dictionary<string, IntPtr>(StringComparer.Ordinal);

        /// <summary>Called by the server on each heartbeat with the licence's status.</summary>
        internal delegate void HeartbeatCallback(IntPtr handle, IntPtr license, int status, IntPtr data);

        // Opening a server connection (licence folder or server list, program name, environment).

        internal static IntPtr A(string licensePath, string programName, string environment) => IntPtr.Zero;

        internal static int A(IntPtr serverHandle) => Unavailable;

        internal static int b(IntPtr serverHandle) => serverHandle == IntPtr.Zero ? 0 : Unavailable;

        /// <summary>Sets "NAME=value" in the environment the library reads; "NAME=" clears it.</summary>
        internal static int A(string environmentSetting)
        {
            int equals = environmentSetting?.IndexOf('=') ?? -1;
            if (equals <= 0)
            {
                return Unavailable;
            }
            string value = environmentSetting.Substring(equals + 1);
            Environment.SetEnvironmentVariable(environmentSetting.Substring(0, equals), value.Length == 0 ? null : value);
            return 0;
        }

        // Error text: written into the caller's buffer and returned as a NUL-terminated string.

        internal static IntPtr A(int status, byte[] buffer) => Message(StatusText(status), buffer);

        internal static IntPtr A(IntPtr activationHandle, IntPtr serverHandle, byte[] buffer) =>
            Message("Activation failed: no licence server can be reached.", buffer);

        internal static string aY(IntPtr text) => text == IntPtr.Zero ? null : Marshal.PtrToStringAnsi(text);

        // Server attributes (host name, host id, ...): none without a server.

        internal static IntPtr A(IntPtr serverHandle, int attribute, byte[] buffer)
        {
            if (buffer != null)
            {
                Array.Clear(buffer, 0, buffer.Length);
            }
            return IntPtr.Zero;
        }

        // Checking out, checking in and the state of a checked-out licence.

        internal static IntPtr A(IntPtr serverHandle, string product, string version, int count) => IntPtr.Zero;

        internal static int hzf(IntPtr licenseHandle) => Unavailable;

        internal static int B(IntPtr licenseHandle) => licenseHandle == IntPtr.Zero ? 0 : Unavailable;

        internal static int A(IntPtr serverHandle, int intervalSeconds, int enable, HeartbeatCallback callback) => Unavailable;

        internal static int t(IntPtr licenseHandle) => 0;

        internal static int x(IntPtr licenseHandle) => 0;

        internal static int s(IntPtr licenseHandle) => 0;

        internal static int m(IntPtr licenseHandle) => 0;

        internal static IntPtr K(IntPtr licenseHandle) => IntPtr.Zero;

        internal static IntPtr T(IntPtr licenseHandle) => IntPtr.Zero;

        internal static IntPtr S(IntPtr licenseHandle) => IntPtr.Zero;

        internal static IntPtr H(IntPtr licenseHandle) => IntPtr.Zero;

        internal static IntPtr R(IntPtr licenseHandle) => IntPtr.Zero;

        internal static IntPtr V(IntPtr licenseHandle) => IntPtr.Zero;

        internal static IntPtr h(IntPtr licenseHandle) => IntPtr.Zero;

        internal static IntPtr Y(IntPtr licenseHandle) => IntPtr.Zero;

        // Temporary licences: no request can be made, none can be returned.

        internal static IntPtr aw(IntPtr serverHandle) => IntPtr.Zero;

        internal static int hzf(IntPtr requestHandle, int attribute, IntPtr value) => Unavailable;

        internal static int A(IntPtr serverHandle, IntPtr requestHandle) => Unavailable;

        internal static int aX(IntPtr requestHandle) => 0;

        internal static int ax(IntPtr licenseHandle) => Unavailable;

        // Activation with a key: refused, nothing is written to the licence buffer.

        internal static int A(IntPtr serverHandle, string activationUrl, string key, int count, byte[] license, IntPtr extra)
        {
            if (license != null)
            {
                Array.Clear(license, 0, license.Length);
            }
            return Unavailable;
        }

        // The list of licences the server offers: always empty.

        internal static IntPtr hzf(IntPtr serverHandle, string product, string version) => IntPtr.Zero;

        internal static int Z(IntPtr products) => Unavailable;

        internal static int z(IntPtr products) => Unavailable;

        internal static int y(IntPtr products) => 0;

        internal static IntPtr aA(IntPtr products) => IntPtr.Zero;

        internal static IntPtr aC(IntPtr products) => IntPtr.Zero;

        internal static IntPtr ab(IntPtr products) => IntPtr.Zero;

        internal static IntPtr aG(IntPtr products) => IntPtr.Zero;

        internal static IntPtr aO(IntPtr products) => IntPtr.Zero;

        internal static IntPtr ac(IntPtr products) => IntPtr.Zero;

        internal static IntPtr aB(IntPtr products) => IntPtr.Zero;

        internal static int aD(IntPtr products) => 0;

        internal static int aE(IntPtr products) => 0;

        internal static int aR(IntPtr products) => 0;

        internal static int ar(IntPtr products) => 0;

        internal static int aq(IntPtr products) => 0;

        internal static int aQ(IntPtr products) => 0;

        internal static int an(IntPtr products) => 0;

        private static string StatusText(int status)
        {
            if (status == Unavailable)
            {
                return "The licence library is not available: no licence server can be opened and no licence can be checked out.";
            }
            return "Licensing error " + status + ": no licence server can be opened.";
        }

        /// <summary>
        /// Writes the text into the buffer, NUL-terminated, and returns it as unmanaged text that
        /// aY reads; each distinct text is allocated once and kept.
        /// </summary>
        private static IntPtr Message(string text, byte[] buffer)
        {
            if (buffer != null && buffer.Length > 0)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(text);
                int length = Math.Min(bytes.Length, buffer.Length - 1);
                Array.Clear(buffer, 0, buffer.Length);
                Array.Copy(bytes, buffer, length);
            }
            lock (messages)
            {
                if (!messages.TryGetValue(text, out IntPtr pointer))
                {
                    pointer = Marshal.StringToHGlobalAnsi(text);
                    messages.Add(text, pointer);
                }
                return pointer;
            }
        }
    }
}
