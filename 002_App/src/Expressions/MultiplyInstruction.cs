/*
 * Multiplies the two topmost stack values in place. Evaluate pops the right operand and writes the
 * product into the left operand's slot as a double, and ToInfixString prints "a * b".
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
    internal class MultiplyInstruction : Operation
    {
        public MultiplyInstruction(int entryNum)
        {
            base.SetArgumentCount(10 * entryNum + 6);
            // -1 matches the one-slot shrink: two values in, one out.
            base.SetResultCount(-1);
        }
        /// \brief Perform the Multiply Run Operation
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext executionContext, ElementRunSpace currObject, ElementRunSpace viewerObject, ref int stackTop, ExpressionValue[] valueStack, UnitType defaultTimeConstant, int defaultPrecision, UnitConversions unitConversions, bool checkPrecision, IErrorReporter errorReporter)
        {
            stackTop = stackTop - 1;
            int num = stackTop - 1;
            // The ref aliases the left slot, so assigning to reference writes the stack directly.
            // With stackTop 5 and slots 3 and 4 holding 6 and 7, slot 3 becomes 42 and stackTop
            // ends at 4.
            ref ExpressionValue reference = ref valueStack[num];
            // Both operands go through the explicit double conversion, so overflow yields Infinity
            // rather than an exception.
            reference = (ExpressionValue)((double)reference * (double)valueStack[stackTop]);
            return Token2.Zero;
        }
        /// \brief Perform the InfixString expression translation
        public override string ToInfixString(Func<string> popFunc, Operation operation)
        {
            string text = popFunc.Invoke();
            string text2 = popFunc.Invoke();
            // text is the right operand, popped first; text2 leads to keep source order.
            return string.Format("{0} * {1}", text2, text);
        }

        public override ModelHelpers.InstructionClassification Classification
        {
            get
            {
                return InstructionClassification.Constant2;
            }
        }
    }
    #endregion
}
