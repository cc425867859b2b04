/*
 * Calls a function looked up by name on an element definition. The element reference, and any
 * arguments above it, are taken from the value stack, and the unit-converted result is written
 * back in place. LoadFunction runs once in the constructor and fills either the no-argument
 * callback or the argument callback, along with the argument count, unit type, unit-support flag
 * and an optional scope definition. Evaluate then picks its path by which callback is set. The
 * argument count also drives the stack result count, the parameter counting used while parsing and
 * the infix text.
 */
using System;
using System.Linq;
using System.Reflection;
using App.Collections;
using Calendars;
using Expressions2;
using Hosting;
using Localization;
using ModelHelpers;
using Properties;
using Storage;
using ExecutionContext = Calendars.ExecutionContext;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Expressions
{
    internal class ElementFunctionCall : Operation, IParameterCountable
    {
        /// <summary>
        /// Set from the function's type info when present; Scope uses it and otherwise falls back
        /// to the base scope.
        /// </summary>
        private ElementDefinition scopeDefinition;
        private readonly string functionName;
        private int parameterCount;
        private MethodInfo implementation;

        private ExpressionNoArgsCallback GetNoArgsFunction() => this.noArgsFunction;
        private ExpressionCallback GetArgsFunction() => this.argsFunction;
        private int GetArgumentCount() => this.argumentCount;

        /// <summary>
        /// A null parameter-name array marks a no-argument function; otherwise the name count
        /// becomes the argument count, so two names give argumentCount 2. Only one of the two
        /// callbacks is set, and if neither ends up set, Evaluate reports an invalid element
        /// function.
        /// </summary>
        private void LoadFunction(ElementDefinition definition, string name)
        {
            FunctionInfo info = FunctionLookup.GetFunction(definition, name);
            string[] names = info.parameterNames;
            this.unitType = info.unitType;
            this.supportsUnits = info.supportsUnits;
            this.scopeDefinition = info.typeInfo != null ? info.typeInfo.GetDataType() : null;
            this.implementation = info.implementation;
            if (names == null)
            {
                this.noArgsFunction = info.parameterInfo;
                this.argumentCount = 0;
            }
            else
            {
                this.argsFunction = info.helpInfo;
                this.argumentCount = names.Length;
            }
        }

        public ElementFunctionCall(ElementDefinition definition, string functionName, int level)
        {
            this.SetArgumentCount(10 * level + 9);
            this.SetResultCount(0);
            this.functionName = functionName;
            this.LoadFunction(definition, functionName);
            // The result count is minus the argument count, matching the argument slots Evaluate
            // removes when it folds the element and its arguments into one result.
            if (this.GetArgumentCount() > 0)
            {
                this.SetArgumentCount(10 * level + 9);
                this.SetResultCount(0 - this.GetArgumentCount());
            }
        }

        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace entityRunSpace, LogExpressions.ElementRunSpace callerRunSpace, ref int stackSize, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType targetUnitType, int targetUnit, UnitConversions unitConversions, bool evaluationFlag, IErrorReporter errorReporter)
        {
            // An unresolved function is reported, but evaluation goes on; with both callbacks
            // null, neither branch below runs and the stack is left as it was.
            if (this.GetNoArgsFunction() == null && this.GetArgsFunction() == null)
            {
                errorReporter.ReportError(ResourceStrings.ErrorInvalidElementFunction(), context, objectRunSpace, callerRunSpace);
            }
            int top = stackSize - 1;
            if (this.GetNoArgsFunction() != null)
            {
                // The no-argument form reads the element from the top slot and replaces it with
                // the result, so stackSize does not change.
                ElementRunSpace element = valueStack[top].GetElement();
                if (element != null)
                {
                    ExpressionValue result = this.GetNoArgsFunction()(element, context);
                    if (result.ResultType == Dorvetec.ExpressionResultType.Number)
                    {
                        var exec = RandomStreamLocator.GetRandomStream(objectRunSpace, context);
                        // NaN becomes 0 when there is no random stream or when the run changes NaN to zero, the
                        // same rule as for state functions.
                        if (exec == null || exec.ChangeNaNToZeroInExpressions())
                        {
                            if (Double.IsNaN(result))
                            {
                                result = 0.0;
                            }
                        }
                    }
                    valueStack[top] = this.ConvertUnits(element, result, targetUnitType, targetUnit, unitConversions);
                }
                else
                {
                    errorReporter.ReportError(ResourceStrings.ErrorRuntimeReferenceNullElementReferenceException(), context, objectRunSpace, callerRunSpace);
                }
            }
            else if (this.GetArgsFunction() != null)
            {
                // With arguments, the element sits below them: for stackSize 5 and two arguments,
                // the element is at index 2 and the arguments are at 3 and 4.
                ElementRunSpace element = valueStack[top - this.GetArgumentCount()].GetElement();
                if (element != null)
                {
                    int firstArgument = stackSize - this.GetArgumentCount();
                    var exec = RandomStreamLocator.GetRandomStream(objectRunSpace, context);
                    // The array is rented from the run's stream object when there is one and
                    // handed back after the callback returns; without a stream a fresh array of
                    // the argument count is allocated.
                    ExpressionValue[] arguments = exec != null ? exec.RentValueArray(this.GetArgumentCount()) : new ExpressionValue[this.GetArgumentCount()];
                    for (int index = 0; index < this.GetArgumentCount(); ++index)
                    {
                        arguments[index] = valueStack[firstArgument + index];
                    }
                    // The result overwrites the element slot and the argument slots are dropped;
                    // in the example above the result lands at index 2 and stackSize becomes 3.
                    valueStack[firstArgument - 1] = this.ConvertUnits(element, this.GetArgsFunction()(element, context, arguments), targetUnitType, targetUnit, unitConversions);
                    if (exec != null) exec.ReturnValueArray(arguments);
                    stackSize -= this.GetArgumentCount();
                }
                else
                {
                    // On a null element nothing is popped, even in the argument form.
                    errorReporter.ReportError(ResourceStrings.ErrorRuntimeReferenceNullElementReferenceException(), context, objectRunSpace, callerRunSpace);
                }
            }
            return Token2.Zero;
        }

        private bool UsesUnits(LogExpressions.ElementRunSpace element)
        {
            // Units apply when the function declares a unit type, or when it supports units and
            // the element carries dynamic units; unitType None with supportsUnits true on an
            // element whose DynamicUnits is None means no conversion.
            return this.unitType != Dorvetec.DorvetecEnums.UnitType.None || (this.supportsUnits && element.DynamicUnits != Dorvetec.DorvetecEnums.UnitType.None);
        }

        private ExpressionValue ConvertUnits(LogExpressions.ElementRunSpace element, ExpressionValue value, Dorvetec.DorvetecEnums.UnitType targetUnitType, int targetUnit, UnitConversions unitConversions)
        {
            // Only numeric results are converted from base units to the target unit; other result
            // types pass through unchanged.
            if (value.ResultType == Dorvetec.ExpressionResultType.Number && this.UsesUnits(element))
            {
                value = ComponentExtensions.UnitConversions.FromBaseUnits(targetUnitType, targetUnit, unitConversions, value);
            }
            return value;
        }

        private ExpressionNoArgsCallback noArgsFunction;
        private ExpressionCallback argsFunction;
        private int argumentCount;
        private Dorvetec.DorvetecEnums.UnitType unitType;
        private bool supportsUnits;

        public override bool RequiresRunSpaceToEvaluate()
        {
            return true;
        }

        public override Operand Scope
        {
            get
            {
                if (this.scopeDefinition != null)
                    return Operand.FromSource(this.scopeDefinition);
                return base.Scope;
            }
        }
        public override string ToInfixString(Func<string> popFunc, Operation operation)
        {
            // Arguments are popped last first, so the list is reversed: for f(a,b) the pops give
            // "b" then "a", which renders as "f(a,b)". A no-argument function renders as its bare
            // name.
            return JoinNames(popFunc, () => this.GetArgumentCount() > 0 ? string.Format("{0}({1})", this.functionName, string.Join(",", ComponentExtensions.CollectionHelper.Generate<string>(popFunc, this.GetArgumentCount()).Reverse())): this.functionName);
        }

        public override bool MakesElementFunctionReference(string name)
        {
            // Name matching ignores case, so a reference is found whatever casing the expression
            // used.
            if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(name, this.functionName))
            {
                return true;
            }
            return base.MakesElementFunctionReference(name);
        }

        public string IncrementParameterCount()
        {
            this.parameterCount++;
            // Returns an error text once the counted parameters exceed the argument count, and
            // null otherwise; with two required, the third call returns the error.
            return this.parameterCount > this.NumberRequiredParameters ? ResourceStrings.ErrorInvalidNumberOfParameters() : null;
        }

        public int ParameterCount => this.parameterCount;
        public int NumberRequiredParameters => this.GetArgumentCount();
    }
}
