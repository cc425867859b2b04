using Dorvetec.Containers.Instructions;
using Dorvetec.Engine;
using Dorvetec.Engine.Materials.Storage;
using Dorvetec.DorvetecEnums;
using System;
using System.Linq;

namespace Recording
{
    /// <summary>
    /// Instruction for functions that either require a specific index, or accepts one or more arguments
    /// </summary>
    internal abstract class EntityArrayFunction : ModelHelpers.Operation, ModelHelpers.IParameterCountable
    {
        /// <summary>
        /// Gets the name of the function
        /// </summary>
        protected abstract string FunctionName { get; }

        /// <summary>
        /// Derived classes must override to return a value.
        /// </summary>
        /// <param name="requirement">source stock requirement</param>
        /// <param name="args">array of arguments</param>
        /// <param name="objectRunSpace">object run context</param>
        /// <param name="tokenRunSpace">Running context of the token</param>
        /// <param name="unitType">unit type</param>
        /// <param name="childIndex">the child index</param>
        /// <param name="unitConversions">Object that converts units</param>
        /// <param name="errorReporter">Object for reporting errors</param>
        /// <returns>returned value</returns>
        protected abstract Expressions2.ExpressionValue GetValue(Allocation.StockRequirement requirement, Expressions2.ExpressionValue[] args, Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext tokenRunSpace, UnitType unitType, int childIndex, Calendars.UnitConversions unitConversions, Properties.IErrorReporter errorReporter);

        /// <summary>
        /// Gets the number of required parameters for this instruction.
        /// </summary>
        public abstract int NumberRequiredParameters { get; }

        /// <summary>
        /// Constructs the instruction.
        /// </summary>
        public EntityArrayFunction(int numArgs)
        {
            // Same encoding as EntityFunction: ten times the argument count plus nine.
            SetArgumentCount(10 * numArgs + 9);

            // Pops the n arguments and reuses the requirement slot below them for the result.
            SetResultCount(-NumberRequiredParameters); // -n on entry (targ + n)
        }

        /// <summary>
        /// Performs the instruction.
        /// </summary>
        public override ModelHelpers.Token2 Evaluate(Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext context, LogExpressions.ElementRunSpace blockRunSpace, LogExpressions.ElementRunSpace callerRunSpace, ref int stackIndex, Expressions2.ExpressionValue[] valueStack, UnitType unitType, int childIndex, Calendars.UnitConversions unitConversions, bool reviewing, Properties.IErrorReporter errorReporter)
        {
            // The requirement sits just below its arguments; anything else is reported as a null
            // reference.
            var token = valueStack[stackIndex - (NumberRequiredParameters + 1)].GetStockRequirement() as Allocation.StockRequirement; // Token is below arguments.

            if (token != null)
            {
                // The argument array comes from the run context and is handed back after use, so
                // it must not be kept past GetValue.
                var args = ((LogExpressions.ElementRunSpace)objectRunSpace).GetRunContext().RentExpressionStack(NumberRequiredParameters, context, objectRunSpace, errorReporter);
                for (var i = 0; i < NumberRequiredParameters; i++)
                {
                    // Copied bottom to top, so args[0] is the first argument as written.
                    args[i] = valueStack[stackIndex - (NumberRequiredParameters - i)];
                }

                // the 0th prior instruction to numArg instructions back are the arguments, so set that value.
                valueStack[stackIndex - (NumberRequiredParameters + 1)] = GetValue(token, args, objectRunSpace, context, unitType, childIndex, unitConversions, errorReporter);
                // The requirement slot keeps the result once the arguments are dropped.
                stackIndex -= NumberRequiredParameters; // back up by argCount.

                ((LogExpressions.ElementRunSpace)objectRunSpace).GetRunContext().ReleaseExpressionStack(args);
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
                if (ParameterCount == 0)
                    return FunctionName; // no parentheses needed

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
            return ParameterCount <= NumberRequiredParameters ? null : Localization.ResourceStrings.ErrorInvalidNumberOfParameters();
        }

        /// <summary>
        /// Gets the number of parameters we have so far.
        /// </summary>
        public int ParameterCount { get; private set; }
    }
}
