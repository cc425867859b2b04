using System;

namespace Scheduling {
    /// <summary>
    /// Receives progress and error messages from loaders, script hosts and file helpers.
    /// </summary>
    public interface ILogSink {
        void LogMessage(String message);
        /// <summary>Formats the message with the arguments before logging it.</summary>
        void LogMessage(String format, params Object[] objs);
        void LogErrorMessage(String message);
    }
}
