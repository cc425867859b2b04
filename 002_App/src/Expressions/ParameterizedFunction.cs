/*
 * This is the base class for expression functions that act on a task taken from the evaluation
 * stack. Evaluate finds the task beneath the function's arguments and passes it, with the argument
 * nearest the top, to the subclass's GetValue. It then writes the result over the task's slot and
 * drops the arguments. Subclasses supply FunctionName, NumberRequiredParameters and GetValue.
 * IncrementParameterCount counts arguments during parsing, and ToInfixString uses that count to
 * print them.
 */
namespace Expressions;

using System;
using Localization;
using Properties;
using ModelHelpers;
using Calendars;
using Storage;
using Expressions2;
using AddInLoading;
using Dorvetec.DorvetecEnums;
using System.Linq;
using LogExpressions;
using ComponentExtensions;
using UnitConversions = Calendars.UnitConversions;

internal abstract class ParameterizedFunction : Operation, IParameterCountable
{
    private int parameterCount;

    public ParameterizedFunction(int columnNum)
    {
        SetArgumentCount(10 * columnNum + 9);
        // NumberRequiredParameters is virtual, so the subclass override runs here before the
        // subclass constructor body. Overrides must therefore return a value that does not rely on
        // instance fields.
        SetResultCount(-this.NumberRequiredParameters);
    }

    protected abstract string FunctionName { get; }

    public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, ElementRunSpace previousState, ElementRunSpace currentState, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitBase, int unitSubType, UnitConversions unitConversions, bool linkedRunSpacesSave, IErrorReporter errorReporter)
    {
        // The task sits one slot below the arguments. For example, with one parameter and
        // stackIndex 5, the task is in slot 3 and the argument in slot 4.
        TaskNode parent = valueStack[stackIndex - (this.NumberRequiredParameters + 1)].GetTask();

        if (parent != null)
        {
            ExpressionValue addinPrimitive = valueStack[stackIndex - this.NumberRequiredParameters];
            // The result replaces the task slot, and stackIndex drops by the argument count, for
            // example from 5 to 4, leaving the result on top. With zero parameters stackIndex is
            // unchanged.
            valueStack[stackIndex - (this.NumberRequiredParameters + 1)] = this.GetValue(parent, addinPrimitive, objectRunSpace, tokenRunSpace, unitBase, unitSubType, unitConversions, errorReporter);
            stackIndex -= this.NumberRequiredParameters;
        }
        else
        {
            // When there is no task, the error is reported and neither the stack nor stackIndex is
            // changed.
            errorReporter.ReportError(ResourceStrings.ErrorRuntimeReferenceNullTaskReferenceException(), tokenRunSpace, objectRunSpace, currentState);
        }

        return Token2.Zero;
    }

    public override bool RequiresRunSpaceToEvaluate()
    {
        return true;
    }

    public override string ToInfixString(Func<string> popFunc, Operation nextToken)
    {
        // Zero arguments print the bare function name. Otherwise the arguments are popped,
        // reversed back into source order and joined with commas, for example
        // SeizedResources.ItemAtIndex(2).
        return this.JoinNames(popFunc, () => this.ParameterCount == 0 ? this.FunctionName : $"{this.FunctionName}({string.Join(",", Enumerable.Reverse(CollectionHelper.Generate(() => popFunc(), this.ParameterCount)))})");
    }

    public override ModelHelpers.InstructionClassification Classification => InstructionClassification.Constant2;

    protected abstract ExpressionValue GetValue(TaskNode taskNode, ExpressionValue parentData, ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, UnitType unitBase, int unitSubType, UnitConversions unitConversions, IErrorReporter errorReporter);

    public string IncrementParameterCount()
    {
        int newTotalParameterCount = this.ParameterCount + 1;
        this.ParameterCount = newTotalParameterCount;
        // Once the count exceeds NumberRequiredParameters an error message is returned, for
        // example on the second argument to a one-parameter function. Otherwise null signals
        // success.
        if (this.ParameterCount > this.NumberRequiredParameters)
        {
            return ResourceStrings.ErrorInvalidNumberOfParameters();
        }

        return null;
    }

    public abstract int NumberRequiredParameters { get; }

    public int ParameterCount
    {
        get
        {
            return this.parameterCount;
        }

        private set
        {
            this.parameterCount = value;
        }
    }
}
