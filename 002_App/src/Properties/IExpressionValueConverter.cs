/*
 * Declares runtime contracts: error reporting given the token and object run spaces, lookup of
 * rule properties, a four-int Dimensions struct, a typed converter between A and ExpressionValue,
 * and a visitor delegate.
 */
namespace Properties;

using Bindings;
using Calendars;
using Descriptors;
using Expressions2;
using LogExpressions;
using Properties2;
using Storage;

internal interface IErrorReporter
{
    void ReportError(string message, ExecutionContext tokenRunspace, ObjectRunSpace associatedObjectRunspace, ElementRunSpace associatedObject);
    IExpressionNode ExpressionEvaluator { get; }
}

internal interface IRulePropertySource
{
    ObjectInstance InnerRulePropertyBag { get; }
    string GetDefaultValueOverrideForRuleProperty(PropertyInstance property);
}

internal struct Dimensions
{
    public int Width;
    public int Height;
    public int Depth;
    public int Layer;
}

/// <summary>
/// Extends IEqualityComparer&lt;A&gt;, so implementers must also supply Equals and a GetHashCode
/// that agrees with it. FromExpressionResult receives the current value as initialValue along with
/// an index, so the result can depend on both.
/// </summary>
internal interface IExpressionValueConverter<A> : System.Collections.Generic.IEqualityComparer<A>
{
    A FromExpressionResult(A initialValue, ExpressionValue expressionValue, int index, StateInstance tokenRunspace);
    ExpressionValue ToExpressionResult(A value, int index, StateInstance tokenRunspace);

    string FormattedValue(IStatisticsSettings locale, A value, int index, StateInstance tokenRunspace);

    A GetInitialValue(StateInstance tokenRunspace, ObjectRunSpace associatedObjectRunspace);
}

internal delegate void RuleVisitor(StateInstance tokenRunspace);
