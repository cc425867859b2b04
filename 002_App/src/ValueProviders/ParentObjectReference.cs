namespace ValueProviders;

using System;
using Calendars;
using Constraints;
using Expressions2;
using Hosting;
using ModelHelpers;
using Properties;
using Storage;
using ElementRunSpace = LogExpressions.ElementRunSpace;

/// <summary>
/// Represents the "ParentObject" expression.
/// </summary>
internal class ParentObjectReference : Operation {
    /// <summary>
    /// The string "ParentObject" or it's localized version.
    /// </summary>
    private readonly String text;
    /// <summary>
    /// The services hosting this node, used to find the root definition.
    /// </summary>
    private readonly ServiceContainer services;

    /// <summary>
    /// Creates a ParentObject object instance.
    /// </summary>
    /// <param name="strValue">The localized instruction string representing this node.</param>
    /// <param name="rootParent">The services hosting this node.</param>
    /// <param name="precedence">The expression precedence.</param>
    public ParentObjectReference(String strValue, ServiceContainer rootParent, Int32 precedence)
    {
        text = strValue;
        services = rootParent;
        // This node takes no arguments and pushes exactly one result, the executing object itself.
        SetArgumentCount(10 * precedence);
        SetResultCount(1);
    }

    /// <summary>
    /// Executes the expression and places the result in the value stack.
    /// </summary>
    /// <param name="objectRunSpace">The RunSpace of the executing object (must be an object run space for this node).</param>
    /// <param name="tokenRunSpace">The ObjectRunSpace for the owner of the index token.</param>
    /// <param name="tableElementRunSpace">The parent RunSpace for the runspace that deals with tables.</param>
    /// <param name="parentRunSpace">The RunSpace of the owning parent.</param>
    /// <param name="valueStackIndex">The pointer to the top element in the value stack.</param>
    /// <param name="valueStack">The stack of expression values.</param>
    /// <param name="defaultBaseUnitType">The base unit type used by default if no type is specified by the property.</param>
    /// <param name="defaultBaseDisplayType">The default base display type which defaults to default base unit type.</param>
    public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, LogExpressions.ElementRunSpace tableElementRunSpace, LogExpressions.ElementRunSpace parentRunSpace, ref Int32 valueStackIndex, ExpressionValue[] valueStack,
		Dorvetec.DorvetecEnums.UnitType defaultBaseUnitType, Int32 defaultBaseDisplayType,
		Calendars.UnitConversions facilityElement, Boolean requiresRunSpaceArgument, IErrorReporter errorReporter)
    {
        // The object run space is pushed as an element. This assumes the caller passes the run
        // space of the executing object, which is why the parameter doc says it must be an object
        // run space.
        valueStack[valueStackIndex++] = new ExpressionValue((ElementRunSpace)objectRunSpace);
		return Token2.Zero;
    }

    /// <summary>
    /// Displays current instruction as infix string.
    /// </summary>
    /// <returns>The object string.</returns>
    public override String ToInfixString(Func<String> popFunc, Operation childNodeInfix)
    {
        // The localized keyword is shown when present; otherwise the fixed "ParentObject" is used.
        return text ?? "ParentObject";
    }

    /// <summary>
    /// The reference name of the object within an object type that represents the scope of this expression,
    /// or null if objects classification does not have a scope.
    /// </summary>
    public override Operand Scope
    {
        get
        {
            // The scope is looked up from the hosting services on every read; it is not cached.
            return Operand.FromSource((ElementDefinition)ObjectDefinition.GetDefinition(services));
        }
    }

	public override ModelHelpers.InstructionClassification Classification
	{
		get
		{
			// This is classed as a reference rather than a constant, because its value depends on
			// which object is executing.
			return InstructionClassification.Reference;
		}
	}
}
