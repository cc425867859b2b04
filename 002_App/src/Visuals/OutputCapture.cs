/*
 * Logger that keeps every message and error message in memory, passing each to an optional
 * ILogSink first, and exposes the collected lines as newline-joined text.
 */
namespace Visuals
{
    using System.Collections.Generic;

    using Experimentation;

    using Scheduling;

    internal class OutputCapture : LoggerBase
    {
        private ILogSink     sink;
        private List<string> messages;
        private List<string> errors;

        /// <summary>
        /// With no sink, messages are only captured.
        /// </summary>
        public OutputCapture(ILogSink sink = null)
        {
            this.sink     = sink;
            this.messages = new List<string>();
            this.errors   = new List<string>();
        }

        public override void LogMessage(string message)
        {
            if (this.sink != null)
            {
                this.sink.LogMessage(message);
            }

            this.messages.Add(message);
        }

        public override void LogErrorMessage(string message)
        {
            if (this.sink != null)
            {
                this.sink.LogErrorMessage(message);
            }

            this.errors.Add(message);
        }

        /// <summary>
        /// Lines are joined with "\n" whatever the platform, and the result is an empty string when
        /// nothing was logged.
        /// </summary>
        public string InfoText => string.Join("\n", this.messages);

        public string ErrorText => string.Join("\n", this.errors);
    }
}
