namespace ValueProviders;

using System;
using System.Linq;
using ComponentExtensions;
using Localization;
using ModelHelpers;

/// <summary>
/// Parent class for expressions that need Parameters.
/// </summary>
internal abstract class ParameterizedNode : Operation, IParameterCountable
{
    /// <summary>
    /// For functions, the number of parameters the function accepts.
    /// </summary>
    protected int RequiredParameterCount;

    /// <summary>
    /// The number of parameters encountered in the expression string.
    /// </summary>
    protected int CurrentParameterCount;

    /// <summary>
    /// Constructs the object with the specified precedence.
    /// </summary>
    /// <param name="precedence">Operator precedence for the expression.</param>
    public ParameterizedNode(int precedence)
    {
        // The argument count packs the precedence with 9 added, so 10 * precedence + 9; a
        // precedence of 3 gives 39, which differs from the 10 * precedence used by literals.
        SetArgumentCount(10 * precedence + 9);
    }

    /// <summary>
    /// Counts another parameter of the function.
    /// </summary>
    /// <returns>An error message if there are too many parameters; otherwise null.</returns>
    public virtual string IncrementParameterCount() {
        CurrentParameterCount += 1;
        // The count is raised before the check, so the call that goes one past
        // RequiredParameterCount is the first to return the error message.
        return (CurrentParameterCount <= RequiredParameterCount) ? null : ResourceStrings.ErrorInvalidNumberOfParameters();
    }

    /// <summary>
    /// The number of function parameters encountered in the expression string.
    /// </summary>
    public int ParameterCount
    {
        get
        {
            return CurrentParameterCount;
        }
    }

    /// <summary>
    /// For functions, the number of expected parameters.
    /// </summary>
    public int NumberRequiredParameters
    {
        get
        {
            return RequiredParameterCount;
        }
    }

    /// <summary>
    /// Displays current instruction as infix string.
    /// </summary>
    /// <param name="popFunc">Function that pops the infix string of the next parameter.</param>
    /// <param name="_childNodeInfix">Expression for the first child node.</param>
    /// <returns>Expression infix string.</returns>
    public override string ToInfixString(Func<string> popFunc, Operation _childNodeInfix)
    {
        if (ParameterCount > 0)
        {
            // The popped infix strings arrive last parameter first, so they are reversed to put
            // them back in source order before joining with commas.
            return string.Format("{0}({1})", InfixText, string.Join(",", Enumerable.Reverse(CollectionHelper.Generate(popFunc, ParameterCount))));
        }
        else
        {
            // With no parameters counted, only the bare name is shown, with no empty parentheses.
            return InfixText;
        }
    }
}
