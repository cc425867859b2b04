/*
 * Records only whether any error was reported: each ReportError call sets a flag that HasErrors
 * exposes and nothing resets, and the call's arguments are ignored.
 */
using Properties;
using Expressions2;
using Storage;
using Calendars;
using LogExpressions;
using ExecutionContext = Calendars.ExecutionContext;

namespace App.Experiments
{
    internal class ErrorReporter : IErrorReporter
    {
        private bool hasErrors;

        public bool HasErrors => this.hasErrors;

        public void ReportError(string message, ExecutionContext context, ObjectRunSpace runSpace, ElementRunSpace foreignElementRunSpace)
        {
            this.hasErrors = true;
        }

        public IExpressionNode ExpressionEvaluator => (IExpressionNode)null;
    }
}
