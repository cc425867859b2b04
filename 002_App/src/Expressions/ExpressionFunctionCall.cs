/*
 * Evaluates a user-defined expression function against the object element on top of the value
 * stack and replaces that element with the result. The element must be an ObjectRunSpace; a null
 * element or one of any other kind falls through to a null reference error. The run's stream
 * object picks the unit mode. In one mode the target unit is passed into the function's own
 * evaluation; in the other the function is evaluated without units and converted afterwards only
 * when it declares a unit type. A function with no parsed expression yields 0.0.
 */
using System;
using Calendars;
using Expressions2;
using Hosting;
using Localization;
using ModelHelpers;
using Properties;
using Properties2;
using Storage;
using ExecutionContext = Calendars.ExecutionContext;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Expressions
{
    internal class ExpressionFunctionCall : Operation
    {
        private readonly ExpressionFunction function;
        private readonly string functionName;

        public ExpressionFunctionCall(ExpressionFunction function, string functionName, int level)
        {
            this.SetArgumentCount(10 * level + 9);
            this.SetResultCount(0);
            this.function = function;
            this.functionName = functionName;
        }

        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace entityRunSpace, LogExpressions.ElementRunSpace callerRunSpace, ref int stackSize, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType targetUnitType, int targetUnit, UnitConversions unitConversions, bool evaluationFlag, IErrorReporter errorReporter)
        {
            int top = stackSize - 1;
            ElementRunSpace element = valueStack[top].GetElement();
            if (element != null)
            {
                ObjectRunSpace objectElement = element as ObjectRunSpace;
                if (objectElement != null)
                {
                    if (this.function.GetParsedExpression() != null)
                    {
                        var exec = RandomStreamLocator.GetRandomStream(objectRunSpace, context);

                        // When the run evaluates expression functions in the expression's unit
                        // types, the target units go directly into the evaluation and
                        // numbers are converted again; otherwise evaluation uses no units and
                        // converts only if the function declares a unit type.
                        if (exec != null && exec.EvaluateExpressionFunctionsInExpressionsUsingUnitTypesOfExpression())
                        {
                            // In this mode the target unit type and unit are given to the foreign
                            // evaluation, and a numeric result is then converted from base units
                            // once more.
                            var returnValue = this.function.GetParsedExpression().GetForeignExpressionValue(context, objectElement, entityRunSpace, callerRunSpace, targetUnitType, targetUnit, unitConversions, evaluationFlag, errorReporter);
                            if (returnValue.ResultType == Dorvetec.ExpressionResultType.Number)
                            {
                                valueStack[top] = ComponentExtensions.UnitConversions.FromBaseUnits(targetUnitType, targetUnit, unitConversions, returnValue.GetNumber());
                            }
                            else
                            {
                                valueStack[top] = returnValue;
                            }
                        }
                        else
                        {
                            // Evaluated with UnitType.None and unit 0, so the number stays in base
                            // units until the check below.
                            ExpressionValue unconvertedValue = this.function.GetParsedExpression().GetForeignExpressionValue(context, objectElement, entityRunSpace, callerRunSpace, Dorvetec.DorvetecEnums.UnitType.None, 0, unitConversions, evaluationFlag, errorReporter);
                            // Conversion needs both a numeric result and a declared unit type; a
                            // unitless function's number is stored as computed.
                            if (unconvertedValue.ResultType == Dorvetec.ExpressionResultType.Number && this.function.GetUnitType() != Dorvetec.DorvetecEnums.UnitType.None)
                            {
                                valueStack[top] = ComponentExtensions.UnitConversions.FromBaseUnits(targetUnitType, targetUnit, unitConversions, unconvertedValue.GetNumber());
                            }
                            else
                            {
                                valueStack[top] = unconvertedValue;
                            }
                        }
                    }
                    else
                    {
                        // A function without a parsed expression puts 0.0 in place of the element
                        // instead of reporting an error.
                        valueStack[top] = 0.0;
                    }
                    // Returning here skips the error report below, which is reached only for a
                    // null element or one that is not an ObjectRunSpace.
                    return Token2.Zero;
                }
            }
            errorReporter.ReportError(ResourceStrings.ErrorRuntimeReferenceNullElementReferenceException(), context, objectRunSpace, callerRunSpace);
            return Token2.Zero;
        }

        public override string ToInfixString(Func<string> popFunc, Operation operation)
        {
            return this.JoinNames(popFunc, () => this.function.Name);
        }

        public override bool MakesExpressionFunctionReference(ExpressionFunction otherFunction)
        {
            // This is an identity comparison: only the same function instance counts, and
            // otherwise the base class decides.
            if (this.function == otherFunction)
            {
                return true;
            }
            return base.MakesExpressionFunctionReference(otherFunction);
        }
    }
}
