/*
 * Implements an error reporter that throws a ReportFailedException carrying the message on every
 * reported error, so reporting always ends the caller's current work.
 */
using Properties;
using Storage;
using Expressions2;
using LogExpressions;

namespace Calendars {
	//-----------------------------------------------------------------------------------------------
	internal class ThrowingReporter : IErrorReporter {

		#region Public (Methods)
		public void ReportError(string message, ExecutionContext errorLevel, ObjectRunSpace element, ElementRunSpace foreignElementRunSpace) {
			throw new ReportFailedException(message);
		}
		#endregion
		#region Public (Properties)
		/// <summary>
		/// Always returns null, so callers get no expression evaluator from this reporter.
		/// </summary>
		public IExpressionNode ExpressionEvaluator {
			get { return null; }
		}
		#endregion


	} //class ThrowingReporter
} //namespace
