namespace ValueProviders;

using System;
using ModelHelpers;

/// <summary>
/// Parent class for named expressions without parameters.
/// </summary>
internal abstract class NamedNode : Operation {

    /// <summary>
    /// Creates the expression.
    /// </summary>
    public NamedNode()
    {
    }

    /// <summary>
    /// Displays current instruction as infix string.
    /// </summary>
    /// <param name="_childNodeInfix">Expression for the first child node.</param>
    /// <returns>Expression infix string.</returns>
    public override string ToInfixString(Func<string> popFunc, Operation _childNodeInfix)
    {
        // A named node has no parameters, so nothing is popped and the bare name is the whole
        // infix text.
        return InfixText;
    }
}
