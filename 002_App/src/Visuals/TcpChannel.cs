/*
 * Gives the message transport a loopback TCP stream in either the server or the client role,
 * chosen by the constructor. Without a tcpPort, the socket binds to loopback on localPort, where 0
 * lets the system pick a port that LocalPort then reports. WaitForConnection then accepts one
 * peer, sends a marker byte and wraps the accepted socket in a stream. With a tcpPort, Connect
 * retries for up to two minutes until it connects and reads that marker. Reads and writes share
 * one NetworkStream, which stays null until one of these steps succeeds.
 */
using System.Net;
using System.Net.Sockets;

namespace Visuals;

internal class TcpChannel : Experimentation.StreamMessageTransport, IDisposable
{
    /// <summary>
    /// The readiness byte the server sends first and the client must read before it treats the link
    /// as up.
    /// </summary>
    private const byte Initializer = 42;

    private Socket _socket;

    private NetworkStream? NetStream { get; set; }

    private readonly int? _tcpPort;

    private readonly TimeSpan _connectTimeout;

    private bool _disposed;

    public TcpChannel(int? tcpPort = null, int? localPort = null)
    {
        _connectTimeout = TimeSpan.FromMinutes(2);
        var s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        if (!tcpPort.HasValue)
        {
            var InAny = new IPEndPoint(IPAddress.Loopback, localPort.GetValueOrDefault());
            Console.WriteLine($"Server binding to endpoint: {InAny}");
            s.Bind(InAny);
            _socket = s;
        }
        else
        {
            _tcpPort = tcpPort;
            _socket = s;
        }
    }

    protected override Stream ReadStream => NetStream;

    protected override Stream WriteStream => NetStream;

    /// <summary>
    /// In the server role, this gives the port actually bound, which matters when localPort was 0.
    /// </summary>
    public int LocalPort => ((IPEndPoint)_socket.LocalEndPoint!).Port;

    public override void WaitForConnection()
    {
        Console.WriteLine("Server waiting on connection...");
        try
        {
            _socket.Listen(100);
            Console.WriteLine($"Server accepting...");
            var accepted = _socket.Accept();
            Console.WriteLine($"Server sending init payload...");
            accepted.Send([Initializer]);
            Console.WriteLine($"Server creating network stream...");
            // The ownsSocket argument is false, so closing the stream does not close the accepted
            // socket.
            NetStream = new NetworkStream(accepted, false);
            Console.WriteLine("Server connected.");
        }
        catch (Exception ex)
        {
            // Failures are only logged, and NetStream stays null.
            Console.WriteLine($"Got exception waiting for server connection. Exception: {ex}");
        }
    }

    public override void Connect()
    {
        if (!_tcpPort.HasValue)
        {
            throw new InvalidOperationException("Cannot connect from server side");
        }

        Console.WriteLine("Client connecting to tcp port...");
        var endpoint = new IPEndPoint(IPAddress.Loopback, _tcpPort.Value);
        var deadline = DateTime.UtcNow + _connectTimeout;
        while (DateTime.UtcNow < deadline)
        {
            try
            {
                _socket.Connect(endpoint);
                var initBuf = new byte[1];
                // The client waits two seconds for the marker, and the timeout is reset to 0,
                // meaning no timeout, once the marker arrives.
                _socket.ReceiveTimeout = (Int32)(TimeSpan.FromSeconds(2).TotalMilliseconds);
                if (_socket.Receive(initBuf, SocketFlags.None) > 0 && initBuf[0] == Initializer)
                {
                    Console.WriteLine("Server indicated readiness");
                    _socket.ReceiveTimeout = 0; // reset
                    break;
                }
            }
            catch (SocketException ex)
            {
                Console.WriteLine($"Guest not ready ({ex.SocketErrorCode}). Retrying...");
            }
            // A socket that failed or did not deliver the marker is replaced with a fresh one, and
            // the next attempt starts half a second later.
            _socket.Dispose();
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            System.Threading.Thread.Sleep(500);
        }

        // Reached both after a break and when the deadline passes; after a timeout the socket is a
        // fresh, unconnected one, so this throws.
        if (!_socket.Connected)
        {
            throw new InvalidOperationException("Could not connect via TCP to server process");
        }

        NetStream = new NetworkStream(_socket, false);
        Console.WriteLine("Client connected to tcp.");
    }

    protected override bool CanGetMessage => !_disposed;
    protected override bool CanPutMessage => !_disposed;

    public void Dispose()
    {
        // The flag is set first so that CanGetMessage and CanPutMessage report false from then on.
        _disposed = true;
        NetStream?.Close();
        NetStream?.Dispose();
        _socket.Dispose();
    }
}
