/*
 * Moves messages over named pipes and supplies the read and write streams to the stream-based base
 * transport. The server creates two pipes and waits on them, while a client opens the same two
 * names with the directions crossed, so each side writes where the other reads. A client can
 * instead share one pipe for both directions. The role chosen in the constructor decides whether
 * WaitForConnection or Connect may be called, since each casts the pipes to its own stream type.
 */
namespace Visuals;

using System.IO.Pipes;

using Experimentation;

class PipeTransport : StreamMessageTransport, IDisposable
{
    public enum PipeRole
    {
        Server,
        Client
    }

    private readonly PipeStream _readPipe;
    private readonly PipeStream _writePipe;
    private bool _bDisposed = false;
    private readonly bool _bIgnoreReadPipe;
    private const int _timeout = 30 * 1000; // 30 seconds

    public PipeTransport(PipeRole serverOrClientMode, string prefix, bool bIgnoreReadPipe = false)
    {
        _bIgnoreReadPipe = bIgnoreReadPipe;

        if (serverOrClientMode == PipeRole.Server)
        {
            // The server reads on prefix plus "remote_in" and writes on prefix plus "remote_out";
            // the client below does the reverse.
            NamedPipeServerStream pipeOut = new(prefix + "remote_in", PipeDirection.InOut);
            _readPipe = pipeOut;

            NamedPipeServerStream pipeIn = new(prefix + "remote_out", PipeDirection.InOut);
            _writePipe = pipeIn;
        }
        else if (_bIgnoreReadPipe)
        {
            // In single-pipe client mode, the pipe named by the prefix alone serves as both the
            // read and the write stream.
            NamedPipeClientStream pipe = new(prefix);
            _readPipe = pipe;
            _writePipe = pipe;
        }
        else
        {
            NamedPipeClientStream pipeOut = new(prefix + "remote_out");
            _readPipe = pipeOut;

            NamedPipeClientStream pipeIn = new(prefix + "remote_in");
            _writePipe = pipeIn;
        }

    }

    /// <summary>
    /// Both return false once Dispose has run.
    /// </summary>
    protected override bool CanGetMessage => !_bDisposed;
    protected override bool CanPutMessage => !_bDisposed;

    public void Dispose()
    {
        _bDisposed = true;
        _readPipe?.Dispose();
        _writePipe?.Dispose();
    }

    public override void WaitForConnection()
    {
        Console.WriteLine("Server connecting to named pipes...");
        ((NamedPipeServerStream)_readPipe).WaitForConnection();
        ((NamedPipeServerStream)_writePipe).WaitForConnection();
        Console.WriteLine("Server connected to named pipes.");
    }

    public override void Connect()
    {
        // Connects the write pipe, remote_in, first, which matches the server waiting on that pipe
        // first; each Connect throws if it takes longer than 30 seconds.
        Console.WriteLine("Client connecting to named pipes...");
        ((NamedPipeClientStream)_writePipe!).Connect(_timeout);

        // It hangs when a client tries to connect twice,
        // so only connect the incoming pipe when it isn't the same pipe.
        if (_writePipe! != _readPipe!)
            ((NamedPipeClientStream)_readPipe!).Connect(_timeout);

        Console.WriteLine("Client connected to named pipes.");
    }

    protected override Stream ReadStream => _readPipe!;

    protected override Stream WriteStream => _writePipe!;
}
