/*
 * Implements the error reporter as a no-op: reported errors are dropped, and the
 * ExpressionEvaluator property returns null.
 */
using Calendars;
using Expressions2;
using LogExpressions;
using Properties;
using Storage;
using ExecutionContext = Calendars.ExecutionContext;

namespace Experimentation
{
    internal class NullEvaluationReporter : IErrorReporter
    {
        public void ReportError(string message, ExecutionContext context, ObjectRunSpace runSpace, ElementRunSpace element)
        {
        }

        public IExpressionNode ExpressionEvaluator => null;
    }
}
