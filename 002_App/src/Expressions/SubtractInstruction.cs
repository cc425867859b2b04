/*
 * Subtracts the top stack value from the one beneath it, in place, and prints the pair as "a - b".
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
    internal class SubtractInstruction : Operation
    {
        public SubtractInstruction(int entryNum)
        {
            base.SetArgumentCount(10 * entryNum + 5);
            // -1 for the one-slot shrink: two operands in, one difference out.
            base.SetResultCount(-1);
        }
        /// \brief Perform the Subtract Run Operation
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext executionContext, ElementRunSpace currObject, ElementRunSpace viewerObject, ref int stackTop, ExpressionValue[] valueStack, UnitType defaultTimeConstant, int defaultPrecision, UnitConversions unitConversions, bool checkPrecision, IErrorReporter errorReporter)
        {
            // After the decrement, the right operand is at stackTop and the left at stackTop - 1;
            // swapping them would flip the sign of the result.
            stackTop = stackTop - 1;
            int num = stackTop - 1;
            // The ref aliases the left slot. With 7 in slot 3 and 2 in slot 4, slot 3 becomes 5
            // and stackTop ends at 4.
            ref ExpressionValue reference = ref valueStack[num];
            reference = (ExpressionValue)((double)reference - (double)valueStack[stackTop]);
            return Token2.Zero;
        }
        /// \brief Perform the InfixString expression translation
        public override string ToInfixString(Func<string> popFunc, Operation operation)
        {
            string text = popFunc.Invoke();
            string text2 = popFunc.Invoke();
            // The first pop is the subtrahend, so text2 leads to read "a - b".
            return string.Format("{0} - {1}", text2, text);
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
