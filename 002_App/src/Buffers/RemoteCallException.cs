namespace Buffers;

/// <summary>
/// An exception whose message is the text reported for a failed remote call.
/// </summary>
class RemoteCallException : Exception
{
    private readonly string _messageText;

    public RemoteCallException(string messageText)
    {
        _messageText = messageText;
    }

    public string GetMessageText()
    {
        return _messageText;
    }

    public override string Message => GetMessageText();
}
