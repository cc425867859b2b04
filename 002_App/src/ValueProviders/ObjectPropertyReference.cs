namespace ValueProviders;

using System;
using AllocationModel;
using Bindings;
using Calendars;
using Constraints;
using Expressions2;
using Hosting;
using ModelElements;
using ModelHelpers;
using Properties;
using Storage;
using Support;
using Xml;

/// <summary>
/// An expression that represents a list value referenced by a table row.
/// </summary>
internal class ObjectPropertyReference : Operation {
    /// <summary>
    /// The list calculation used with this node.
    /// </summary>
    public TableRow DefinitionReference;
    /// <summary>
    /// The object definition associated with this expression.
    /// </summary>
    private readonly Storage.ObjectDefinition owningDefinition;
    /// <summary>
    /// The lookup used to get the reference name of the owning definition.
    /// </summary>
    private readonly IDefinitionLookup definitionLookup;

    /// <summary>
    /// Creates a Self expression instance.
    /// </summary>
    /// <param name="qd">The object/list calculation associated with this object run space/reference name.</param>
    /// <param name="owningDefinition">
    /// Owning object for this expression., this is used as the first reference when looking for a table.
    /// </param>
    /// <param name="owningObject">
    /// Lookup used to find the reference name of the owning definition.
    /// </param>
    /// <param name="precedence">The precedence of the expression.</param>
    public ObjectPropertyReference(TableRow qd, Storage.ObjectDefinition owningDefinition, IDefinitionLookup owningObject, Int32 precedence)
    {
        SetArgumentCount(10 * precedence);
        SetResultCount(1);
        DefinitionReference = qd;
        this.owningDefinition = owningDefinition;
        definitionLookup = owningObject;
    }

    /// <summary>
    /// Executes the expression and places the value associated with this expression on the stack.
    /// </summary>
    /// <param name="objectRunSpace">The runtime space of the object to which the property is associated.</param>
    /// <param name="tokenRunSpace">The ObjectRunSpace for the owner of the index token.</param>
    /// <param name="tableElementRunSpace">The RunSpace for the table element (handles lookup tables in parent objects).</param>
    /// <param name="parentRunSpace">The RunSpace of the owning parent.</param>
    /// <param name="valueStackIndex">The pointer to the top element in the value stack.</param>
    /// <param name="valueStack">The stack of expression values.</param>
    /// <param name="defaultBaseUnitType">The base unit type used by default if no type is specified by the property.</param>
    /// <param name="defaultBaseDisplayType">The default base display type which defaults to default base unit type.</param>
	public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, LogExpressions.ElementRunSpace tableElementRunSpace, LogExpressions.ElementRunSpace parentRunSpace, ref Int32 valueStackIndex, ExpressionValue[] valueStack,
		Dorvetec.DorvetecEnums.UnitType defaultBaseUnitType, Int32 defaultBaseDisplayType,
		Calendars.UnitConversions facilityElement, Boolean requiresRunSpaceArgument, IErrorReporter errorReporter)
    {
        // The row's stored number is pushed directly, with no unit conversion and no use of the
        // run spaces.
        valueStack[valueStackIndex++] = (ExpressionValue)(Double)DefinitionReference.RowIndex;
		return Token2.Zero;
    }

    /// <summary>
    /// Tests if this instruction makes a reference to the list in a table.
    /// </summary>
    /// <param name="l">The list to test.</param>
    /// <returns>true if the expression references l, false otherwise.</returns>
    public override Boolean MakesListReference(ObjectList l)
    {
        // Each link in the chain is checked for null first, so a reference that has not been
        // filled in simply reports that it does not reference the list.
        if (DefinitionReference != null && DefinitionReference.ParentGroup != null && DefinitionReference.ParentGroup.OwningRow != null && DefinitionReference.ParentGroup.OwningRow.Parent == l)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Tests if the expression references the object definition.
    /// </summary>
    /// <param name="f">The object definition to test.</param>
    /// <returns> True if the definition is referenced, false otherwise.</returns>
    public override Boolean MakesObjectDefinitionReference(Storage.ObjectDefinition f)
    {
        // Every node built for one definition reports a reference to that definition; any other
        // definition is left to the base class.
        if (f == owningDefinition)
        {
            return true;
        }
        return base.MakesObjectDefinitionReference(f);
    }

    /// <summary>
    /// Displays the expression as an infix string.
    /// </summary>
    public override String ToInfixString(Func<String> popFunc, Operation childNodeInfix)
    {
        // Unlike MakesListReference, this line does no null checks, so it needs
        // DefinitionReference and its list chain to be set.
        var table = DefinitionReference.ParentGroup.OwningRow.Parent as ObjectList;
        var refName = DefinitionReference[0].RawValue;
        var needsEscape = String.Empty;
        // A name that does not pass the name check is wrapped in backticks so that it still parses
        // when read back.
        if (refName != null && !NameValidator.IsValidName(SpaceStripper.StripSpaces(refName), false, ref needsEscape, false))
            refName = StringExtensions.WrapInBackticks(refName);

        // The owning definition's reference name is added in front only when both the definition
        // and the lookup are present; otherwise the list keyword comes first.
        if (owningDefinition != null && definitionLookup != null)
            return string.Format("{0}.{1}.{2}.{3}", definitionLookup.GetReferenceNameForDefinition(owningDefinition), ReferenceNames.ListKeyword, table?.InstanceName, refName);
        else
            return string.Format("{0}.{1}.{2}", ReferenceNames.ListKeyword, table?.InstanceName, refName);
    }
}
