namespace ValueProviders;

using System;
using Calendars;
using Expressions2;
using Hosting;
using ModelHelpers;
using Properties;
using Storage;

/// <summary>
/// A number that acts similiar to a constant.
/// </summary>
internal class NumberLiteral : Operation {
    /// <summary>
    /// The constant value computed at instantiation.
    /// </summary>
    private readonly double numericValue;
    /// <summary>
    /// The original string for the constant.
    /// </summary>
    private readonly string text;

    /// <summary>
    /// Creates a number object instance.
    /// </summary>
    /// <param name="numValue">The constant numeric value.</param>
    /// <param name="strValue">The instruction string.</param>
    /// <param name="precedence">The expression precedence.</param>
    public NumberLiteral(double numValue, string strValue, int precedence)
    {
        numericValue = numValue;
        text = strValue;
        // Literals take no arguments, so the count is just 10 * precedence: a precedence of 2
        // gives 20.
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
    public override Token2 Evaluate(
		ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, 
		LogExpressions.ElementRunSpace tableElementRunSpace, LogExpressions.ElementRunSpace parentRunSpace, ref Int32 valueStackIndex, ExpressionValue[] valueStack,
		Dorvetec.DorvetecEnums.UnitType defaultBaseUnitType, Int32 defaultBaseDisplayType,
		Calendars.UnitConversions facilityElement, Boolean requiresRunSpaceArgument, IErrorReporter errorReporter)
    {
        // This pushes one value and moves the index up by one, which matches the result count of
        // 1.
        valueStack[valueStackIndex++] = (ExpressionValue)numericValue;
		return Token2.Zero;
    }

    /// <summary>
    /// Gets the value of the constant.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public double GetValue() => numericValue;

    /// <summary>
    /// Displays current instruction as infix string.
    /// </summary>
    /// <returns>The number string.</returns>
    public override String ToInfixString(Func<String> popFunc, Operation childNodeInfix)
    {
        // The source text is preferred so the number shows as it was written. Without it, the
        // invariant culture makes 1.5 print as "1.5" and never "1,5".
        return text ?? numericValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

	public override ModelHelpers.InstructionClassification Classification
	{
		get
		{
			// Classed as a constant, since evaluating it never depends on the run state.
			return InstructionClassification.Constant2;
		}
	}
}
