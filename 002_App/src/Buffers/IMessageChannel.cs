using System;
using System.Threading;

namespace Buffers
{
    /// <summary>
    /// A two-way channel of whole messages between this process and a script host or replication
    /// runner (a pipe, a socket or an in-memory queue pair).
    /// </summary>
    internal interface IMessageChannel
    {
        /// <summary>
        /// Connects as the client side.
        /// </summary>
        void Connect();

        /// <summary>
        /// Waits for the other side to connect, as the server side.
        /// </summary>
        void WaitForConnection();

        /// <summary>
        /// Reads the next message into the buffer and returns its length; blocks until one
        /// arrives or the token is cancelled.
        /// </summary>
        int GetMessage(Span<byte> buffer, CancellationToken cancellationToken);

        /// <summary>
        /// Sends one message.
        /// </summary>
        void PutMessage(ReadOnlySpan<byte> message);
    }
}
