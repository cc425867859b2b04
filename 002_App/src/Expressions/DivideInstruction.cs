/*
 * Divides the second stack value by the top one in place, reporting a zero divisor through
 * errorReporter before the quotient is formed. ToInfixString prints the operands as "a / b".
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
    internal class DivideInstruction : Operation
    {
        public DivideInstruction(int entryNum)
        {
            // With entryNum 2 this stores 26; MultiplyInstruction uses the same offset. The -1
            // result count matches the one-slot shrink in Evaluate.
            base.SetArgumentCount(10 * entryNum + 6);
            base.SetResultCount(-1);
        }
        /// \brief Perform the Divide Run Operation
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext executionContext, ElementRunSpace currObject, ElementRunSpace viewerObject, ref int stackTop, ExpressionValue[] valueStack, UnitType defaultTimeConstant, int defaultPrecision, UnitConversions unitConversions, bool checkPrecision, IErrorReporter errorReporter)
        {
            stackTop = stackTop - 1;
            // The divisor is the value at the new stackTop, just above the new top of the stack.
            if (valueStack[stackTop] == 0)
            {
                errorReporter.ReportError(ResourceStrings.ErrorDivisionByZeroError(), executionContext, objectRunSpace, viewerObject);
            }
            int num = stackTop - 1;
            // The ref aliases the left slot, so the quotient overwrites it directly. Both sides
            // convert to double, so 7 and 2 give 3.5. A zero divisor that reaches this line gives
            // Infinity, or NaN for 0 / 0, under IEEE rules.
            ref ExpressionValue reference = ref valueStack[num];
            reference = (ExpressionValue)((double)reference / (double)valueStack[stackTop]);
            return Token2.Zero;
        }
        /// \brief Perform the InfixString expression translation
        public override string ToInfixString(Func<string> popFunc, Operation operation)
        {
            // The first pop is the divisor, so text2 must come first.
            string text = popFunc.Invoke();
            string text2 = popFunc.Invoke();
            return string.Format("{0} / {1}", text2, text);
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
