/*
 * Event arguments holding one message string, set once in the constructor and read-only
 * afterwards.
 */
using System;
namespace ReplicationRunner
{
    internal class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}
