/*
 * This operation indexes a changeover matrix stored in an object's property. It takes an object
 * and two state IDs from the stack and resolves the object's property group for the matrix
 * property. It then finds the matrix element for the resolved row and replaces the three values
 * with the looked-up cell, converted into the requested units. Argument counting and infix text
 * work as in ChangeoverMatrixFunction, with the property name and matrix keyword in place of a
 * matrix name. Each failure is reported through the error reporter and leaves the stack as it was.
 */
namespace Expressions;

using System;
using Localization;
using ModelHelpers;
using ComponentExtensions;
using Recording;
using LogExpressions;
using Expressions2;
using System.Linq;
using Dorvetec.DorvetecEnums;
using Calendars;
using Properties;
using Storage;
using Properties2;
using UnitConversions = Calendars.UnitConversions;

internal class PropertyFunction : Operation, IParameterCountable, IParameterMessageSource
{
    private readonly ChangeoverMatrixPropertyDefinition matrixProperty;
    private int parameterCount;

    public PropertyFunction(ChangeoverMatrixPropertyDefinition property, int columnNum)
    {
        matrixProperty = property;
        SetArgumentCount(10 * columnNum + 9);
        // Result count -2 reflects three values consumed and one left.
        SetResultCount(-2);
    }

    public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, ElementRunSpace previousState, ElementRunSpace currentState, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitBase, int unitSubType, UnitConversions unitConversions, bool linkedRunSpacesSave, IErrorReporter errorReporter)
    {
        // Assumes top three items in stack are:
        //  Object
        //  FromState ID
        //  ToState ID
        int indicesAreTopOfStack = stackIndex - 1;
        // With stackIndex 6, the object is in slot 3 and the from and to IDs are in slots 4 and 5.
        // Both IDs are truncated to int.
        ExpressionValue objectIDItem = valueStack[indicesAreTopOfStack - 2];
        int fromStateID = (int)valueStack[indicesAreTopOfStack - 1].GetNumber();
        int toStateID = (int)valueStack[indicesAreTopOfStack].GetNumber();

        using ArgumentScope objectValueAndRunSpace = objectIDItem.ResolveRowRun(tokenRunSpace, objectRunSpace, previousState, matrixProperty.PropertyIndex, errorReporter);
        // Both the property group and its parent run space are needed for FindElement. If either
        // is missing, the error path runs and the stack is not modified.
        if (objectValueAndRunSpace.PropertyGroup != null && objectValueAndRunSpace.PropertyParentRunSpace != null)
        {
            // The property slot is cast to ChangeoverMatrixDefinition, so a property of another
            // type at that index throws InvalidCastException.
            ChangeoverMatrix state = ((ChangeoverMatrixDefinition)objectValueAndRunSpace.PropertyGroup[matrixProperty.PropertyIndex]).FindElement(tokenRunSpace, objectValueAndRunSpace.PropertyParentRunSpace, objectValueAndRunSpace.RGRowIndex);

            if (state != null)
            {
                // The result overwrites the object slot, and the decrement by two makes it the
                // top. For example, stackIndex 6 becomes 4 with the value in slot 3.
                valueStack[stackIndex - (NumberRequiredParameters + 1)] = ComponentExtensions.UnitConversions.FromBaseUnits(unitBase, unitSubType, (ICurrencyAware)unitConversions, state.GetValueWithLog(tokenRunSpace, fromStateID, toStateID));
                stackIndex -= NumberRequiredParameters;
            }
            else
            {
                // A missing matrix element for the row is reported with the same null-element
                // error as an unresolved object.
                errorReporter.ReportError(ResourceStrings.ErrorRuntimeReferenceNullElementReferenceException(), tokenRunSpace, objectRunSpace, currentState);
            }
        }
        else
        {
            errorReporter.ReportError(ResourceStrings.ErrorRuntimeReferenceNullElementReferenceException(), tokenRunSpace, objectRunSpace, currentState);
        }

        return Token2.Zero;
    }

    public override bool MakesPropertyReference(PropertyDefinition property)
    {
        return matrixProperty == property;
    }

    public override bool RequiresRunSpaceToEvaluate()
    {
        return true;
    }

    public int ParameterCount => parameterCount;

    public int NumberRequiredParameters => 2;

    public string TooFewParametersMessage => string.Format(ResourceStrings.ErrorInvalidNumberOfParameters(), matrixProperty.Name + "." + ReferenceNames.MatrixKeyword);

    public string IncrementParameterCount()
    {
        parameterCount++;
        if (parameterCount > NumberRequiredParameters)
        {
            return string.Format(ResourceStrings.ErrorInvalidNumberOfParameters(), matrixProperty.Name + "." + ReferenceNames.MatrixKeyword);
        }

        return null;
    }

    public override string ToInfixString(Func<string> popFunc, Operation nextToken)
    {
        // Only ParameterCount values are popped here for the bracketed IDs, which print in source
        // order after the property name and matrix keyword.
        return this.JoinNames(popFunc, () => $"{matrixProperty.Name}.{ReferenceNames.MatrixKeyword}[{string.Join(",", Enumerable.Reverse(CollectionHelper.Generate(() => popFunc(), ParameterCount)))}]");
    }
}
