using Dorvetec.DorvetecEnums;
using System;
using System.Linq;

namespace Recording
{
    /// <summary>
    /// Encapsulates functionality relating to instructions that require the run space to evaluate a lot allocation.
    /// "GetValue" must be overridden by derived types.
    /// </summary>
    internal abstract class EntityFunction : ModelHelpers.Operation, ModelHelpers.IParameterCountable
    {
        /// <summary>
        /// Gets the name of the function
        /// </summary>
        protected abstract string FunctionName { get; }

        /// <summary>
        /// Derived classes must override to return a value.
        /// </summary>
        /// <param name="allocation">source lot allocation</param>
        /// <param name="argument">value on the stack above the allocation</param>
        /// <param name="objectRunSpace">object run context</param>
        /// <param name="tokenRunSpace">Running context of the token</param>
        /// <param name="unitType">unit type</param>
        /// <param name="childIndex">the child index</param>
        /// <param name="unitConversions">Object that converts units</param>
        /// <param name="errorReporter">Object for reporting errors</param>
        /// <returns>returned value</returns>
        protected abstract Expressions2.ExpressionValue GetValue(Allocation.LotAllocation allocation, Expressions2.ExpressionValue argument, Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext tokenRunSpace, UnitType unitType, int childIndex, Calendars.UnitConversions unitConversions, Properties.IErrorReporter errorReporter);

        /// <summary>
        /// Gets the number of required parameters for this instruction.
        /// </summary>
        public abstract int NumberRequiredParameters { get; }

        /// <summary>
        /// Constructs the instruction.
        /// </summary>
        public EntityFunction(int numArgs)
        {
            // The argument count is packed as ten times the argument count plus nine, the same
            // encoding used by the other functions.
            SetArgumentCount(10 * numArgs + 9);

            // Pops the n arguments; the allocation slot below them is reused for the result, so 0
            // arguments leave the depth unchanged.
            SetResultCount(-NumberRequiredParameters); // -n on entry (targ + n)
        }

        /// <summary>
        /// Performs the instruction using the execution context and objectRunSpace.
        /// </summary>
        /// <param name="objectRunSpace">Object providing the running context</param>
        /// <param name="context">execution context</param>
        /// <param name="blockRunSpace">block context</param>
        /// <param name="callerRunSpace">controller context</param>
        /// <param name="stackIndex">index to current instruction</param>
        /// <param name="valueStack">execution stack</param>
        /// <param name="unitType">unit type used to convert the legacy token based methods </param>
        /// <param name="childIndex">the child index</param>
        /// <param name="unitConversions">Object that converts units</param>
        /// <param name="reviewing">Whether the instruction is being review or executed</param>
        /// <param name="errorReporter">Object for reporting errors</param>
        /// <returns>
        /// Dorvetec instruction
        /// </returns>
        public override ModelHelpers.Token2 Evaluate(Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext context, LogExpressions.ElementRunSpace blockRunSpace, LogExpressions.ElementRunSpace callerRunSpace, ref int stackIndex, Expressions2.ExpressionValue[] valueStack, UnitType unitType, int childIndex, Calendars.UnitConversions unitConversions, bool reviewing, Properties.IErrorReporter errorReporter)
        {
            // The allocation sits just below its arguments; with 0 arguments it is the top of the
            // stack.
            var targToken = valueStack[stackIndex - (NumberRequiredParameters + 1)].GetStockOrder() as Allocation.LotAllocation; // targToken is below arguments.

            // A value that is not a lot allocation is reported as a null reference and left on the
            // stack unchanged.
            if (targToken != null)
            {
                // With 0 arguments this index is one past the top, so derived classes that take
                // none must not read it.
                var token = valueStack[stackIndex - NumberRequiredParameters];

                // the 0th prior instruction to numArg instructions back are the arguments, so set that value.
                valueStack[stackIndex - NumberRequiredParameters - 1] = GetValue(targToken, token, objectRunSpace, context, unitType, childIndex, unitConversions, errorReporter);
                // Only the arguments are dropped; the allocation slot now holds the result.
                stackIndex -= NumberRequiredParameters; // back up by argCount.
            }
            else
            {
                errorReporter.ReportError(Localization.ResourceStrings.ErrorRuntimeReferenceNullElementReferenceException(), context, objectRunSpace, callerRunSpace);
            }

            return ModelHelpers.Token2.Zero;
        }

        public override bool RequiresRunSpaceToEvaluate()
        {
            return true;
        }

        public override string ToInfixString(Func<string> popFunc, ModelHelpers.Operation parent)
        {
            return JoinNames(popFunc, () =>
            {
                // A function without arguments prints as a bare name, for example "Quantity".
                if (ParameterCount == 0)
                    return FunctionName; // no parentheses needed

                // Arguments are popped in reverse order and reversed back so they print in source
                // order.
                return string.Format("{0}({1})", FunctionName, string.Join(",", ComponentExtensions.CollectionHelper.Generate(() => popFunc(), ParameterCount).Reverse()));
            }
            );
        }

        /// <summary>
        /// Gets the classification for this instruction.
        /// </summary>
        public override ModelHelpers.InstructionClassification Classification
        {
            get
            {
                return ModelHelpers.InstructionClassification.Constant2;
            }
        }

        /// <summary>
        /// Increments the number as the child functions are processed.
        /// </summary>
        /// <returns>The results of this operation.</returns>
        public string IncrementParameterCount()
        {
            ParameterCount++;

            // More arguments than required is an error; fewer is not checked here.
            if (ParameterCount > NumberRequiredParameters)
            {
                return Localization.ResourceStrings.ErrorInvalidNumberOfParameters();
            }

            return null;
        }

        /// <summary>
        /// Gets the number of parameters we have so far.
        /// </summary>
        public int ParameterCount { get; private set; }
    }
}
