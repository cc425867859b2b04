/*
 * Lets a logical AND skip its right operand. Evaluate peeks at the top value without popping it
 * and, when that value is 0, returns a jump offset instead of Token2.Zero. The offset is the
 * distance from jumpCounter to the entry where the paired AndInstruction sits, which
 * AndInstruction passes in through SetArgumentCount.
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
    /// \brief Class to store instructions in the Run Mode
    internal class AndShortCircuitInstruction : Operation
    {
        public AndShortCircuitInstruction(int entryNum, int jmpCounter)
        {
            base.SetArgumentCount(10 * entryNum + 2);
            // Result count 0 because Evaluate only reads the top slot and neither pops nor pushes.
            base.SetResultCount(0);
            jumpCounter = jmpCounter;
        }
        internal void SetArgumentCount(int entryNum)
        {
            // Called from AndInstruction.NotifyAddedToInstructionStackAt; with jumpCounter 4 and
            // the And at entry 9, the offset is 5. Until this call, jumpOffset keeps its default
            // of 0.
            jumpOffset = entryNum - jumpCounter;
        }
        /// \brief Perform the Run Operation
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext executionContext, ElementRunSpace currObject, ElementRunSpace viewerObject, ref int stackTop, ExpressionValue[] valueStack, UnitType defaultTimeConstant, int defaultPrecision, UnitConversions unitConversions, bool checkPrecision, IErrorReporter errorReporter)
        {
            ModelRun modelRun = RandomStreamLocator.GetRandomStream(objectRunSpace, executionContext);
            // With no ModelRun, or one that ignores short-circuiting, no jump is returned and both
            // operands are evaluated for AndInstruction to combine.
            if (modelRun != null && !modelRun.IgnoreShortCircuitEvaluationInExpressions())
            {
                int num = stackTop - 1;
                // A 0 left in place is already the value AndInstruction would produce, so nothing
                // is rewritten before the jump.
                if (valueStack[num] == 0)
                {
                    return new Token2(jumpOffset);
                }
            }
            return Token2.Zero;
        }
        /// \brief Perform the InfixString expression translation
        public override string ToInfixString(Func<string> popFunc, Operation operation)
        {
            // Adds no text of its own; the popped operand is handed back unchanged.
            return popFunc.Invoke();
        }

        private readonly int jumpCounter;
        private int jumpOffset;

    }
    #endregion
}
