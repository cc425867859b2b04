namespace App.Experiments
{
    /// <summary>
    /// Text a node's export wrote for the output window.
    /// </summary>
    internal class OutputWindowMessage : ReplicationRunner.ReplicationMessage
    {
        public OutputWindowMessage(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
