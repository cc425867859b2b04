namespace ValueProviders;

using System;
using Calendars;
using Expressions2;
using Hosting;
using ModelHelpers;
using Properties;
using Storage;

/// <summary>
/// A constant Nothing instruction.
/// </summary>
internal class NothingLiteral : Operation {
    /// <summary>
    /// The original string of the constant Nothing.
    /// </summary>
    private readonly String text;

    /// <summary>
    /// Creates a Nothing object instance.
    /// </summary>
    /// <param name="strValue">The instruction string.</param>
    /// <param name="precedence">The expression precedence.</param>
    public NothingLiteral(String strValue, Int32 precedence)
    {
        // The text as written is kept so that a localized spelling can be shown back unchanged.
        text = strValue;
        SetArgumentCount(10 * precedence);
        SetResultCount(1);
    }

    /// <summary>
    /// Executes the expression and places the result in the value stack.
    /// </summary>
    /// <param name="objectRunSpace">The RunSpace of the executing object.</param>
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
        // The shared Nothing value is pushed, so no new instance is made on each evaluation.
        valueStack[valueStackIndex++] = ExpressionValue.NothingValue;
		return Token2.Zero;
    }

    /// <summary>
    /// Displays current instruction as infix string.
    /// </summary>
    /// <returns>The Nothing string.</returns>
    public override String ToInfixString(Func<String> popFunc, Operation childNodeInfix)
    {
        // When no text was given, the display falls back to the keyword "Nothing".
        return text ?? "Nothing";
    }

	public override ModelHelpers.InstructionClassification Classification
	{
		get
		{
			// A Nothing literal is classed as a constant, the same as the other literals.
			return InstructionClassification.Constant2;
		}
	}
}
