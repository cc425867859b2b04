/*
 * Raises the second stack value to the power of the top one with Math.Pow, writes the result into
 * the left slot and shrinks the stack by one. ToInfixString prints "a ^ b".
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
    internal class PowerInstruction : Operation
    {
        public PowerInstruction(int entryNum)
        {
            base.SetArgumentCount(10 * entryNum + 7);
            // -1 matches Evaluate, which consumes the base and exponent and leaves one result.
            base.SetResultCount(-1);
        }
        /// \brief Perform the Power Run Operation
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext executionContext, ElementRunSpace currObject, ElementRunSpace viewerObject, ref int stackTop, ExpressionValue[] valueStack, UnitType defaultTimeConstant, int defaultPrecision, UnitConversions unitConversions, bool checkPrecision, IErrorReporter errorReporter)
        {
            stackTop = stackTop - 1;
            // Both values convert to double for Math.Pow, so 2 and 3 give 8. A negative base with
            // a fractional exponent gives NaN, and 0 raised to a negative power gives positive
            // infinity.
            valueStack[stackTop - 1] = Math.Pow(valueStack[stackTop - 1], valueStack[stackTop]);
            return Token2.Zero;
        }
        /// \brief Perform the InfixString expression translation
        public override string ToInfixString(Func<string> popFunc, Operation operation)
        {
            string text = popFunc.Invoke();
            string text2 = popFunc.Invoke();
            // The exponent pops first, so text2, the base, leads.
            return string.Format("{0} ^ {1}", text2, text);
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
