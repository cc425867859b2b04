/*
 * This operation looks up a cell of one fixed ChangeoverMatrix using two numeric IDs from the
 * stack, from-state below to-state. It leaves the looked-up value, converted from base units into
 * the requested unit, as the new top. The parser calls IncrementParameterCount once per argument
 * to count and check them. ToInfixString then uses that count to rebuild the text form.
 */
namespace Expressions;

using System;
using Localization;
using ModelHelpers;
using ComponentExtensions;
using Recording;
using LogExpressions;
using System.Linq;
using Dorvetec.DorvetecEnums;
using Calendars;
using Properties;
using Storage;
using Expressions2;
using UnitConversions = Calendars.UnitConversions;

internal class ChangeoverMatrixFunction : Operation, IParameterCountable, IParameterMessageSource
{
    private readonly ChangeoverMatrix changeoverMatrix;
    /// <summary>
    /// This is the number of arguments seen so far. This class only ever increases it and never
    /// resets it.
    /// </summary>
    private int parameterCount;

    public ChangeoverMatrixFunction(ChangeoverMatrix changeoverState, int columnNum)
    {
        changeoverMatrix = changeoverState;
        // The argument count is derived from the column; for example, column 3 gives 39. Result
        // count -1 records that two values are consumed and one is left.
        SetArgumentCount(10 * columnNum + 9);
        SetResultCount(-1);
    }

    public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, ElementRunSpace previousState, ElementRunSpace currentState, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitBase, int unitSubType, UnitConversions unitConversions, bool linkedRunSpacesSave, IErrorReporter errorReporter)
    {
        // assumes top two items in stack are the changeoverID fromState and toState ID's.
        int indicesAreTopOfStack = stackIndex - 1;
        // The IDs are cast from numbers with truncation, so 2.9 becomes state 2.
        int fromStateID = (int)valueStack[indicesAreTopOfStack - 1].GetNumber();
        int toStateID = (int)valueStack[indicesAreTopOfStack].GetNumber();
        // Writing at stackIndex minus 2 overwrites the from-state slot, and the decrement below
        // makes that slot the top. For example, stackIndex 5 reads slots 3 and 4, writes slot 3
        // and leaves stackIndex at 4.
        valueStack[stackIndex - NumberRequiredParameters] = ComponentExtensions.UnitConversions.FromBaseUnits(unitBase, unitSubType, (ICurrencyAware)unitConversions, changeoverMatrix.GetValueWithLog(tokenRunSpace, fromStateID, toStateID));

        stackIndex -= 1;

        return Token2.Zero;
    }

    public override bool MakesChangeoverMatrixReference(ChangeoverMatrix state)
    {
        return changeoverMatrix == state;
    }

    public int ParameterCount => parameterCount;

    public int NumberRequiredParameters => 2;

    public string TooFewParametersMessage => string.Format(ResourceStrings.ErrorInvalidNumberOfParameters(), changeoverMatrix.Name);

    public string IncrementParameterCount()
    {
        parameterCount++;
        // A third argument returns the formatted error naming the matrix. Returning null means the
        // argument is accepted.
        if (parameterCount > NumberRequiredParameters)
        {
            return string.Format(ResourceStrings.ErrorInvalidNumberOfParameters(), changeoverMatrix.Name);
        }

        return null;
    }

    public override string ToInfixString(Func<string> popFunc, Operation nextToken)
    {
        // Arguments are popped last-first, so they are reversed back into source order; for
        // example, the matrix name followed by [1,2].
        return $"{changeoverMatrix.Name}[{string.Join(",", Enumerable.Reverse(CollectionHelper.Generate(() => popFunc(), this.ParameterCount)))}]";
    }
}
