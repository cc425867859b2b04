/*
 * Unary minus. Evaluate replaces the top stack value with its negation without moving stackTop,
 * and ToInfixString prefixes the single popped operand with "-".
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
    internal class NegateInstruction : Operation
    {
        public NegateInstruction(int entryNum)
        {
            base.SetArgumentCount(10 * entryNum + 8);
            // Result count 0 because the one operand is overwritten in place and stackTop is not
            // changed.
            base.SetResultCount(0);
        }
        /// \brief Perform the Negate Run Operation
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext executionContext, ElementRunSpace currObject, ElementRunSpace viewerObject, ref int stackTop, ExpressionValue[] valueStack, UnitType defaultTimeConstant, int defaultPrecision, UnitConversions unitConversions, bool checkPrecision, IErrorReporter errorReporter)
        {
            // Relies on ExpressionValue's unary minus operator; a top value of 4 becomes -4.
            valueStack[stackTop - 1] = -valueStack[stackTop - 1];
            return Token2.Zero;
        }
        /// \brief Perform the InfixString expression translation
        public override string ToInfixString(Func<string> popFunc, Operation operation)
        {
            // Only one pop, since the instruction takes a single operand; for operand x the text
            // is "-x".
            return string.Format("-{0}", popFunc.Invoke());
        }

        public override ModelHelpers.InstructionClassification Classification
        {
            get
            {
                return InstructionClassification.Constant2;
            }
        }

        /// <summary>
        /// Marks the one-operand shape, matching the single pop in ToInfixString.
        /// </summary>
        public override bool IsUnary => true;

    }
    #endregion
}
