/*
 * Both LogMessage overloads and LogErrorMessage end in the one abstract LogMessage(string) that
 * derived loggers implement.
 */
using System;

namespace Experimentation
{
	internal abstract class LoggerBase : Scheduling.ILogSink
	{
		public void LogMessage(String format, params Object[] objs) => LogMessage(String.Format(format, objs));
		public abstract void LogMessage(String message);
		public virtual void LogErrorMessage(String message) => LogMessage(message);
	}
}
