/*
 * This operation replaces an object on top of the stack with the name of the changeover matrix
 * element held in that object's matrix property for the resolved row. It resolves the object the
 * way PropertyFunction does, but it takes no state IDs and yields a string instead of a converted
 * number. It prints as the property name followed by the matrix and name keywords.
 */
namespace Expressions;

using System;
using Expressions2;
using Localization;
using Properties;
using ModelHelpers;
using Calendars;
using LogExpressions;
using Storage;
using Properties2;
using Recording;

internal class PropertyValueOperation : Operation
{
    private readonly ChangeoverMatrixPropertyDefinition matrixProperty;

    public PropertyValueOperation(ChangeoverMatrixPropertyDefinition property, int columnNum)
    {
        matrixProperty = property;
        SetArgumentCount(10 * columnNum + 9);
        // Result count 0 because the top slot is overwritten in place and stackIndex never moves.
        SetResultCount(0);
    }

    public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, ElementRunSpace previousState, ElementRunSpace currentState, ref int stackIndex, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitBase, int unitSubType, UnitConversions unitConversions, bool linkedRunSpacesSave, IErrorReporter errorReporter)
    {
        // Note that we don't decrement the stackIndex pointer because we're actually replacing the top item in the stack.
        ExpressionValue objectAndIndex = valueStack[stackIndex - 1];
        using ArgumentScope objectValueAndRunSpace = objectAndIndex.ResolveRowRun(tokenRunSpace, objectRunSpace, previousState, matrixProperty.PropertyIndex, errorReporter);
        // Only the property group must be present. A missing parent run space falls back to the
        // evaluating object's run space, whereas PropertyFunction reports an error in that case.
        if (objectValueAndRunSpace.PropertyGroup != null)
        {
            // The property slot is cast to ChangeoverMatrixDefinition, so a property of another
            // type at that index throws InvalidCastException.
            ChangeoverMatrix state = ((ChangeoverMatrixDefinition)objectValueAndRunSpace.PropertyGroup[matrixProperty.PropertyIndex]).FindElement(
                tokenRunSpace,
                objectValueAndRunSpace.PropertyParentRunSpace ?? objectRunSpace,
                objectValueAndRunSpace.RGRowIndex);

            if (state != null)
            {
                // The element's Name becomes a string value in the same slot the object occupied.
                valueStack[stackIndex - 1] = new ExpressionValue(state.Name);
            }
            else
            {
                // When no element exists for the row, the error is reported and the original
                // object value stays on top.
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

    public override string ToInfixString(Func<string> popFunc, Operation nextToken)
    {
        return this.JoinNames(popFunc, this.FormatReferenceName);
    }

    private string FormatReferenceName()
    {
        return $"{matrixProperty.Name}.{ReferenceNames.MatrixKeyword}.{ReferenceNames.NameKeyword}";
    }
}
