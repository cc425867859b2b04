/*
 * Writes each logged message as a line on standard output.
 */
namespace Visuals
{
    using System;

    using Experimentation;

    internal class ConsoleLogger : LoggerBase
    {
        public override void LogMessage(string message)
        {
            Console.WriteLine(message);
        }
    }
}
