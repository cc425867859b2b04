/*
 * Adds the two topmost stack values in place. Evaluate pops the right operand and overwrites the
 * left operand's slot with either a numeric sum or a string concatenation, chosen from the two
 * result types. ToInfixString rebuilds the source text from the two operand strings. An Any
 * operand takes the type of the other side, and two concrete types that differ are reported
 * through errorReporter.
 */
#region Using statements
using System;
using ModelHelpers;
using Expressions2;
using Storage;
using Localization;
using PeriodicStatistics;
using App.Experiments;
using LogExpressions;
using Calendars;
using Properties;
using Descriptors;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Dorvetec.Engine;
using Dorvetec.Engine.Expressions.Instructions;
using ExecutionContext = Calendars.ExecutionContext;
#endregion

namespace Expressions
{
    #region Run instruction
    internal class AddInstruction : Operation
    {
        public AddInstruction(int entryNum)
        {
            base.SetArgumentCount(10 * entryNum + 5);
            // A result count of -1 matches Evaluate, which consumes two operands and leaves one,
            // so the stack shrinks by one slot.
            base.SetResultCount(-1);
        }
        /// \brief Perform the Add Run Operation
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext executionContext, ElementRunSpace currObject, ElementRunSpace viewerObject, ref int stackTop, ExpressionValue[] valueStack, UnitType defaultTimeConstant, int defaultPrecision, UnitConversions unitConversions, bool checkPrecision, IErrorReporter errorReporter)
        {
            // After the decrement, stackTop indexes the right operand and stackTop - 1 the left;
            // with stackTop 5 the operands are in slots 3 and 4 and the result lands in slot 3.
            stackTop = stackTop - 1;
            ExpressionValue leftValue = valueStack[stackTop - 1];
            ExpressionValue rightValue = valueStack[stackTop];
            // Equal types, or a concrete left with an Any right, let the left type decide; two Any
            // values take the string path because Any is not Number.
            if (leftValue.ResultType == rightValue.ResultType || (leftValue.ResultType != Dorvetec.ExpressionResultType.Any && rightValue.ResultType == Dorvetec.ExpressionResultType.Any))
            {
                if (leftValue.ResultType == Dorvetec.ExpressionResultType.Number)
                {
                    valueStack[stackTop - 1] = leftValue.GetNumber() + rightValue.GetNumber();
                }
                else
                {
                    valueStack[stackTop - 1] = new ExpressionValue(leftValue.GetString() + rightValue.GetString());
                }
            }
            else if (leftValue.ResultType == Dorvetec.ExpressionResultType.Any && rightValue.ResultType != Dorvetec.ExpressionResultType.Any)
            {
                // Here the right type decides, so Any + 2 is summed as numbers while Any + "x" is
                // concatenated.
                if (rightValue.ResultType == Dorvetec.ExpressionResultType.Number)
                {
                    valueStack[stackTop - 1] = leftValue.GetNumber() + rightValue.GetNumber();
                }
                else
                {
                    valueStack[stackTop - 1] = new ExpressionValue(leftValue.GetString() + rightValue.GetString());
                }
            }
            else
            {
                // Two concrete types that differ, such as Number and string, reach this branch and
                // no result is written.
                errorReporter.ReportError(ResourceStrings.ErrorInvalidTypes(), executionContext, objectRunSpace, viewerObject);
            }
            return Token2.Zero;
        }
        /// \brief Perform the InfixString expression translation
        public override string ToInfixString(Func<string> popFunc, Operation operation)
        {
            string text = popFunc.Invoke();
            string text2 = popFunc.Invoke();
            // The first pop yields the right operand from the top of the stack, so text2 is
            // printed first to give "a + b".
            return string.Format("{0} + {1}", text2, text);
        }

        public override ModelHelpers.InstructionClassification Classification => InstructionClassification.Constant2;
    }
    #endregion
}
