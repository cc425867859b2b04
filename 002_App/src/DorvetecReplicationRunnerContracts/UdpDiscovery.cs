using System;

namespace DorvetecReplicationRunnerContracts
{
    /// <summary>
    /// Reads the replies runner nodes send to the UDP discovery broadcast. A reply is the
    /// node's net.tcp address as text.
    /// </summary>
    public static class UdpDiscovery
    {
        /// <summary>
        /// True when the payload is an absolute net.tcp address. Anything else, such as the
        /// broadcast itself echoed back, gives false and a null uri.
        /// </summary>
        public static bool TryParseReplicationRunnerUriPayload(string payload, out Uri uri)
        {
            uri = null;
            if (string.IsNullOrWhiteSpace(payload))
            {
                return false;
            }
            if (!Uri.TryCreate(payload.Trim().TrimEnd('\0'), UriKind.Absolute, out Uri parsed) || parsed.Scheme != Uri.UriSchemeNetTcp)
            {
                return false;
            }
            uri = parsed;
            return true;
        }
    }
}
