/*
 * Logical not on the top stack value, done in place: 0 becomes 1 and any other value becomes 0.
 * ToInfixString prefixes the single operand with "!".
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
    internal class NotInstruction : Operation
    {
        public NotInstruction(int entryNum)
        {
            base.SetArgumentCount(10 * entryNum + 8);
            // Result count 0 because the operand slot is reused for the result and stackTop stays
            // put.
            base.SetResultCount(0);
        }
        /// \brief Perform the Not Run Operation
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext executionContext, ElementRunSpace currObject, ElementRunSpace viewerObject, ref int stackTop, ExpressionValue[] valueStack, UnitType defaultTimeConstant, int defaultPrecision, UnitConversions unitConversions, bool checkPrecision, IErrorReporter errorReporter)
        {
            int num = stackTop - 1;
            // Any nonzero value counts as true, so 5 and -0.5 both become 0; the stored result is
            // always 0 or 1.
            if (valueStack[num] == 0)
            {
                valueStack[num] = 1;
            }
            else
            {
                valueStack[num] = 0;
            }
            return Token2.Zero;
        }
        /// \brief Perform the InfixString expression translation
        public override string ToInfixString(Func<string> popFunc, Operation operation)
        {
            // A single pop, matching the one operand; x becomes "!x".
            return string.Format("!{0}", popFunc.Invoke());
        }

        public override ModelHelpers.InstructionClassification Classification
        {
            get
            {
                return InstructionClassification.Constant2;
            }
        }

        /// <summary>
        /// Marks the one-operand shape, as NegateInstruction does.
        /// </summary>
        public override bool IsUnary => true;

    }
    #endregion
}
