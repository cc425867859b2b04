/*
 * Carries messages through two shared in-memory queues: GetMessage takes from one and PutMessage
 * adds to the other, so no connection step is needed.
 */
using System.Collections.Concurrent;
using System.Threading;

using Buffers;

namespace Experimentation;

class QueueTransport : IMessageChannel
{

    private readonly ConcurrentQueue<byte[]> _toHub;
    private readonly ConcurrentQueue<byte[]> _fromHub;

    public QueueTransport(ConcurrentQueue<byte[]> toHub, ConcurrentQueue<byte[]> fromHub)
    {
        this._toHub = toHub;
        this._fromHub = fromHub;
    }

    public int GetMessage(Span<byte> buffer, CancellationToken ctk)
    {
        byte[]? bytes = null;
        // Spins without sleeping until a message is dequeued or cancellation is requested; if
        // cancelled with nothing queued, it returns 0.
        do
        {
            if (_toHub.TryDequeue(out bytes))
                break;

        } while (!ctk.IsCancellationRequested);

        if (bytes is not null)
            bytes.CopyTo(buffer);

        return bytes is null ? 0 : bytes.Length;
    }

    public void PutMessage(ReadOnlySpan<byte> bytes)
    {
        // Copied into a new array because a span cannot be stored in the queue.
        var b = new byte[bytes.Length];
        bytes.CopyTo(b);
        _fromHub.Enqueue(b);
    }

    public void Connect() { }
    public void WaitForConnection() { }
}
