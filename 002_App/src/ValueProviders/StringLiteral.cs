namespace ValueProviders;

using System;
using Calendars;
using Expressions2;
using Hosting;
using ModelHelpers;
using Properties;
using Storage;

/// <summary>
/// A constant string instruction.
/// </summary>
internal class StringLiteral : Operation {
    /// <summary>
    /// The string constant.
    /// </summary>
    private readonly String text;

    /// <summary>
    /// Creates a String object instance.
    /// </summary>
    /// <param name="strValue">The constant string value.</param>
    /// <param name="precedence">The expression precedence.</param>
    public StringLiteral(String strValue, Int32 precedence)
    {
        // As with the other literals, there are no arguments, so only 10 * precedence is stored.
        SetArgumentCount(10 * precedence);
        text = strValue;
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
    public override Token2 Evaluate(
		ObjectRunSpace objectRunSpace, 
		ExecutionContext tokenRunSpace, 
		LogExpressions.ElementRunSpace tableElementRunSpace, 
		LogExpressions.ElementRunSpace parentRunSpace, 
		ref Int32 valueStackIndex,
		ExpressionValue[] valueStack, 
		Dorvetec.DorvetecEnums.UnitType defaultBaseUnitType, Int32 defaultBaseDisplayType,
		Calendars.UnitConversions facilityElement, Boolean requiresRunSpaceArgument, IErrorReporter errorReporter)
    {
        // Each evaluation wraps the same stored text into a new value, so the result never depends
        // on the run spaces.
        valueStack[valueStackIndex++] = new ExpressionValue(text);
		return Token2.Zero;
    }

    /// <summary>
    /// Gets the value of the constant in the instruction.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public String GetText() => text;

    /// <summary>
    /// Displays current instruction as infix string.
    /// </summary>
    /// <returns>The string string.</returns>
    public override String ToInfixString(Func<String> popFunc, Operation childNodeInfix)
    {
        // Inner quotes are doubled so the output reads back the same way: the text a"b becomes
        // "a""b". A null text throws here.
        return String.Format("\"{0}\"", text.Replace("\"", "\"\""));
    }

	public override ModelHelpers.InstructionClassification Classification
	{
		get
		{
			// A string literal is classed as a constant, just like a number literal.
			return InstructionClassification.Constant2;
		}
	}
}
