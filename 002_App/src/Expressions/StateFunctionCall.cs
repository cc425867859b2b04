/*
 * Calls a named function of a state variable on the element found on the value stack, with or
 * without arguments, and replaces the element and its arguments with the unit-converted result.
 * The constructor loads the function once from the state definition, setting one of two callbacks,
 * the argument count and the unit type. Evaluate picks its path by which callback is set, locates
 * the element through ResolveElement and takes the state instance at the definition's sort order
 * in the element's state run spaces. Argument counting during parsing, the stack result count and
 * the infix text all use the loaded argument count.
 */
using System;
using System.Linq;
using App.Collections;
using Bindings;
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
    internal class StateFunctionCall : Operation, IParameterCountable
    {
        private readonly StateVariableDefinition stateDefinition;

        private readonly string functionName;

        private int parameterCount;

        private QueryExpressionNoArgsCallback GetNoArgsFunction() => this.noArgsFunction;
        private QueryExpressionCallback GetArgsFunction() => this.argsFunction;
        private int GetArgumentCount() => this.argumentCount;

        /// <summary>
        /// Nothing is loaded for a null state definition, so both callbacks stay null and Evaluate
        /// reports an invalid state function. A null parameter-name array marks the no-argument
        /// form; otherwise the name count is the argument count.
        /// </summary>
        private void LoadFunction(string name)
        {
            if (this.stateDefinition != null)
            {
                FunctionInfo info = FunctionLookup.GetFunctionFromState(this.stateDefinition, name, null);
                string[] names = info.parameterNames;
                this.unitType = info.unitType;
                if (names == null)
                {
                    this.noArgsFunction = info.resultInfo;
                    this.argumentCount = 0;
                }
                else
                {
                    this.argsFunction = info.validator;
                    this.argumentCount = names.Length;
                }
            }
        }

        public StateFunctionCall(StateVariableDefinition stateDefinition, string functionName, int level)
        {
            this.stateDefinition = stateDefinition;
            this.functionName = functionName;

            this.SetArgumentCount(10 * level + 9);
            this.SetResultCount(0);
            this.LoadFunction(functionName);
            if (this.GetArgumentCount() > 0)
            {
                this.SetArgumentCount(10 * level + 9);
                // Minus the argument count, because Evaluate removes that many slots after writing
                // the result into the element slot.
                this.SetResultCount(0 - this.GetArgumentCount());
            }
        }

        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace entityRunSpace, LogExpressions.ElementRunSpace callerRunSpace, ref int stackSize, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType targetUnitType, int targetUnit, UnitConversions unitConversions, bool evaluationFlag, IErrorReporter errorReporter)
        {
            if (this.GetNoArgsFunction() == null && this.GetArgsFunction() == null)
            {
                // The report does not stop evaluation; with no callback, neither branch runs and
                // the stack is left as it was.
                errorReporter.ReportError(ResourceStrings.ErrorInvalidStateFunction(), context, objectRunSpace, callerRunSpace);
            }
            int top = stackSize - 1;
            if (this.GetNoArgsFunction() != null)
            {
                // The no-argument form resolves the element from the top slot and writes the
                // result back into it, leaving stackSize unchanged.
                ElementRunSpace element = valueStack[top].ResolveElement(context, objectRunSpace, entityRunSpace, errorReporter);
                if (element != null)
                {
                    StateInstance state = element.StateRunSpaces[this.stateDefinition.SortOrder];
                    ExpressionValue result = this.GetNoArgsFunction()(state);
                    if (result.ResultType == Dorvetec.ExpressionResultType.Number)
                    {
                        var exec = RandomStreamLocator.GetRandomStream(objectRunSpace, context);
                        // NaN is turned into 0 when there is no random stream, or when the run
                        // changes NaN to zero in expressions.
                        if (exec == null || exec.ChangeNaNToZeroInExpressions())
                        {
                            if (Double.IsNaN(result))
                            {
                                result = 0.0;
                            }
                        }
                    }
                    valueStack[top] = this.ConvertUnits(result, targetUnitType, targetUnit, unitConversions);
                }
                else
                {
                    errorReporter.ReportError(ResourceStrings.ErrorRuntimeReferenceNullElementReferenceException(), context, objectRunSpace, callerRunSpace);
                }
            }
            else if (this.GetArgsFunction() != null)
            {
                // The element is below the arguments: with stackSize 6 and three arguments it is
                // at index 2, and the arguments are at 3 to 5.
                ElementRunSpace element = valueStack[top - this.GetArgumentCount()].ResolveElement(context, objectRunSpace, entityRunSpace, errorReporter);
                if (element != null)
                {
                    StateInstance state = element.StateRunSpaces[this.stateDefinition.SortOrder];
                    int firstArgument = stackSize - this.GetArgumentCount();

                    var exec = RandomStreamLocator.GetRandomStream(objectRunSpace, context);
                    // Rented from the run's stream object when one exists and returned right after
                    // the callback; otherwise a new array sized to the argument count is
                    // allocated.
                    ExpressionValue[] arguments = exec != null ? exec.RentValueArray(this.GetArgumentCount()) : new ExpressionValue[this.GetArgumentCount()];

                    for (int index = 0; index < this.GetArgumentCount(); ++index)
                    {
                        arguments[index] = valueStack[firstArgument + index];
                    }
                    // The result replaces the element slot, and stackSize then drops by the
                    // argument count, to 3 in the example above.
                    valueStack[firstArgument - 1] = this.ConvertUnits(this.GetArgsFunction()(state, arguments), targetUnitType, targetUnit, unitConversions);
                    if (exec != null) exec.ReturnValueArray(arguments);
                    stackSize -= this.GetArgumentCount();
                }
                else
                {
                    errorReporter.ReportError(ResourceStrings.ErrorRuntimeReferenceNullElementReferenceException(), context, objectRunSpace, callerRunSpace);
                }
            }
            return Token2.Zero;
        }

        private ExpressionValue ConvertUnits(ExpressionValue value, Dorvetec.DorvetecEnums.UnitType targetUnitType, int targetUnit, UnitConversions unitConversions)
        {
            // Conversion depends only on the function's declared unit type, not on the element's
            // units.
            if (this.unitType != Dorvetec.DorvetecEnums.UnitType.None)
            {
                value = ComponentExtensions.UnitConversions.FromBaseUnits(targetUnitType, targetUnit, unitConversions, value);
            }
            return value;
        }

        private QueryExpressionNoArgsCallback noArgsFunction;
        private QueryExpressionCallback argsFunction;
        private int argumentCount;
        private Dorvetec.DorvetecEnums.UnitType unitType;

        public override bool MakesStateReference(StateVariableDefinition state)
        {
            return this.stateDefinition == state;
        }

        public override bool RequiresRunSpaceToEvaluate()
        {
            return true;
        }

        public override string ToInfixString(Func<string> popFunc, Operation operation)
        {
            // No-argument functions render as State.fn, and others as State.fn(args), with the
            // popped arguments reversed back into source order, so pops "b" then "a" give
            // State.fn(a,b).
            return this.JoinNames(popFunc, () => (this.GetNoArgsFunction() != null ) ? string.Format("{0}.{1}", this.stateDefinition.Name, this.functionName) : string.Format("{0}.{1}({2})", this.stateDefinition.Name, this.functionName, string.Join(",", ComponentExtensions.CollectionHelper.Generate<string>(popFunc, this.GetArgumentCount()).Reverse())));
        }

        public string IncrementParameterCount()
        {
            this.parameterCount++;
            // Returns the error text once the count passes the argument count, and null otherwise;
            // a no-argument function fails on its first parameter.
            return this.parameterCount > this.NumberRequiredParameters ? ResourceStrings.ErrorInvalidNumberOfParameters() : null;
        }

        public int ParameterCount => this.parameterCount;
        public int NumberRequiredParameters => this.GetArgumentCount();
    }
}
