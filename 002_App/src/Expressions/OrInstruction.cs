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
    /// <summary>
    /// Logical or on two stack values; it is paired with an OrShortCircuitInstruction that can skip
    /// the right operand.
    /// </summary>
    internal class OrInstruction : Operation
    {
        private OrShortCircuitInstruction shortCircuit;

        /// <summary>
        /// The paired short-circuit must be set before NotifyAddedToInstructionStackAt runs, or
        /// that call dereferences null.
        /// </summary>
        public OrShortCircuitInstruction GetShortCircuit()
        {
            return shortCircuit;
        }

        public void SetShortCircuit(OrShortCircuitInstruction value)
        {
            shortCircuit = value;
        }

        public OrInstruction(int entryNum)
        {
            // Operator code 1; for entry 4 this stores 41.
            base.SetArgumentCount(10 * entryNum + 1);
            base.SetResultCount(-1);
        }
        /// \brief Perform the Or Run Operation
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext executionContext, ElementRunSpace currObject, ElementRunSpace viewerObject, ref int stackTop, ExpressionValue[] valueStack, UnitType defaultTimeConstant, int defaultPrecision, UnitConversions unitConversions, bool checkPrecision, IErrorReporter errorReporter)
        {
            stackTop = stackTop - 1;
            int num = stackTop - 1;
            // Any nonzero value is true; the result is normalized to exactly 1 or 0.
            if (valueStack[num] != 0 || valueStack[stackTop] != 0)
            {
                valueStack[num] = 1;
            }
            else
            {
                valueStack[num] = 0;
            }
            return Token2.Zero;
        }
        /// \brief Perform the NotifyAddedToInstructionStack notification
        /// This is a notification that the instruction has been added to the instruction stack.  You can use this opportunity to store pointers
        /// to this instruction in reference instructions.  You can also notify any jump instructions of where this instruction stands.
        /// \param entryNum the instruction stack entry position.
        public override void NotifyAddedToInstructionStackAt(int entryNum)
        {
            // Once this instruction's position is known, the jump target is passed to the
            // short-circuit placed earlier.
            GetShortCircuit().SetArgumentCount(entryNum);
            base.NotifyAddedToInstructionStackAt(entryNum);
        }
        /// \brief Perform the InfixString expression translation
        public override string ToInfixString(Func<string> popFunc, Operation operation)
        {
            string text = popFunc.Invoke();
            string text2 = popFunc.Invoke();
            return string.Format("{0} || {1}", text2, text);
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
