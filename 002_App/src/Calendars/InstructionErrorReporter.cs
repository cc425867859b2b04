/*
 * Wraps another IErrorReporter so that the first error it receives is prefixed with the expression
 * text, in which the current instruction is highlighted, framed by two marker strings. Callers set
 * the current instruction before each step; errors after the first pass through unchanged.
 */
using Properties;
using ModelHelpers;
using Storage;
using Expressions2;
using LogExpressions;

namespace Calendars
{
    internal class InstructionErrorReporter : IErrorReporter
    {
        private readonly IErrorReporter inner;
        private readonly IExpressionNode expression;
        public const string InstructionFailureMarker = "__INSTRUCTION_FAILURE_INDICATOR__";
        private Operation currentInstruction;
        private bool hasReported;

        public InstructionErrorReporter(IErrorReporter inner, IExpressionNode expression)
        {
            this.inner = inner;
            this.expression = expression;
        }

        public Operation GetCurrentInstruction()
        {
            return currentInstruction;
        }

        public void SetCurrentInstruction(Operation instruction)
        {
            currentInstruction = instruction;
        }

        public void ReportError(string message, ExecutionContext context, ObjectRunSpace objectRunSpace, ElementRunSpace elementRunSpace)
        {
            // Only the first report gets the location block; each later one is forwarded as is.
            if (hasReported)
            {
                inner.ReportError(message, context, objectRunSpace, elementRunSpace);
                return;
            }

            hasReported = true;
            // When the inner reporter is another InstructionErrorReporter, it is handed the same
            // instruction before the call reaches it.
            if (inner is InstructionErrorReporter)
            {
                ((InstructionErrorReporter)inner).SetCurrentInstruction(GetCurrentInstruction());
            }

            string text = expression.ToStringWithHighlightedInstructions(GetCurrentInstruction());
            // The result is marker, "Location:" and a line break, the highlighted text, the marker
            // again, a blank line, then the original message.
            message = $"{InstructionFailureMarker}Location: \n{text}{InstructionFailureMarker}\n\n{message}";
            inner.ReportError(message, context, objectRunSpace, elementRunSpace);
        }

        public IExpressionNode ExpressionEvaluator => expression;
    }
}
