namespace Buffers
{
    /// <summary>
    /// The kind of a message between the two sides of a remote listener; it is the first int of
    /// every message, so the numbers are part of the wire format.
    /// </summary>
    internal enum ResponseKind
    {
        MethodCall = 1,
        MethodCallReturn = 2,
        RemoteEvent = 3,
        RemoteEventReturn = 4,
        MethodCallException = 5,
        ReferenceDrop = 6
    }
}
