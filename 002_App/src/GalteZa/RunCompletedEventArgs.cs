using System;
using System.ComponentModel;

namespace GalteZa
{
    /// <summary>
    /// Raised when an experiment run completes, fails or is cancelled.
    /// </summary>
    public class RunCompletedEventArgs : AsyncCompletedEventArgs
    {
        public RunCompletedEventArgs(Exception error, bool cancelled, TimeSpan totalRunTime, string message) : base(error, cancelled, null)
        {
            TotalRunTime = totalRunTime;
            Message = message;
        }

        public TimeSpan TotalRunTime { get; private set; }
        public string Message { get; private set; }
    }
}
