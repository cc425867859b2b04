/*
 * This operation pushes the current sample value of one input parameter onto the stack. An
 * exception while sampling is reported and the default value is used instead. The number is
 * converted from base units only when the parameter carries a non-default unit type.
 */
namespace Expressions;

using System;
using Properties2;
using ModelHelpers;
using Storage;
using Expressions2;
using LogExpressions;
using Properties;
using Calendars;
using ComponentExtensions;
using UnitConversions = Calendars.UnitConversions;


internal class PropertyReferenceOperation : Operation
{
    private readonly InputParameter referencedParameter;

    public PropertyReferenceOperation(InputParameter inputParameter, int columnNum)
    {
        SetArgumentCount(10 * columnNum + 9);
        // Result count 1 because the operation consumes nothing and pushes one value.
        SetResultCount(1);
        referencedParameter = inputParameter;
    }
    public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, ElementRunSpace previousState, ElementRunSpace currentState, ref int stackIndex, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitBase, int unitSubType, UnitConversions unitConversions, bool linkedRunSpacesSave, IErrorReporter errorReporter)
    {
        int evalIndex = stackIndex;
        // The slot is claimed before sampling, so a value is written to it even when sampling
        // throws.
        stackIndex++;

        // set the default value.
        ExpressionValue primitive = ExpressionValue.Any;

        // Cancellation is excluded from the catch so it propagates. Any other exception is
        // reported when a reporter is present, and evaluation continues with ExpressionValue.Any.
        try
        {
            primitive = referencedParameter.GetSampleValue(tokenRunSpace, objectRunSpace, previousState, currentState, linkedRunSpacesSave, unitConversions, errorReporter);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            if (errorReporter != null)
            {
                errorReporter.ReportError(ex.Message, tokenRunSpace, objectRunSpace, currentState);
            }
        }

        //Values of the inputparameters are not standardized, so use model units
        if (referencedParameter.UnitType == default(Dorvetec.DorvetecEnums.UnitType))
        {
            // Parameters with the default unit type are taken as plain numbers, with no
            // conversion.
            valueStack[evalIndex] = primitive.GetNumber();
        }
        else // Used for standardized types - Time, Length, Weight
        {
            // Other unit types are held in base units and converted into the caller's requested
            // unit and subtype.
            valueStack[evalIndex] = ComponentExtensions.UnitConversions.FromBaseUnits(unitBase, unitSubType, (ICurrencyAware)unitConversions, primitive.GetNumber());
        }

        return Token2.Zero;
    }

    public override bool MakesInputParameterReference(InputParameter parameter)
    {
        return referencedParameter == parameter;
    }

    public override bool RequiresRunSpaceToEvaluate()
    {
        return true;
    }

    public override string ToInfixString(Func<string> popFunc, Operation nextToken)
    {
        // The infix text is the parameter's name alone, and nothing is popped.
        return referencedParameter.Name;
    }
}
