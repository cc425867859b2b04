/*
 * Wraps one changeover-time expression with the run space and instance number it resolves against,
 * so a table can keep several rules per key. Evaluate turns the expression into a number, reports
 * a negative result against the owning context, and still returns that number.
 */
using AllocationModel;
using Calendars;
using Localization;
using LogExpressions;
using Properties;
using Storage;
using UnitType = Dorvetec.DorvetecEnums.UnitType;
using ExecutionContext = Calendars.ExecutionContext;

namespace Constraints;

internal struct ChangeoverRule
{
    private readonly ElementHandle<NumericExpression> expression;

    private readonly int instanceNumber;

    private readonly ObjectRunSpace currentValueAccessor;

    public ChangeoverRule(ElementHandle<NumericExpression> expressionPropertyInstance, int instanceNumber, ObjectRunSpace currentValueAccessor)
    {
        expression = expressionPropertyInstance;
        this.instanceNumber = instanceNumber;
        this.currentValueAccessor = currentValueAccessor;
    }

    public double Evaluate(ExecutionContext entity, bool withValues, ExecutionContext expressionOwner)
    {
        // Resolved in the caller's context, but always with the accessor and instance number fixed
        // at construction.
        double num = expression.Resolve(entity, currentValueAccessor, null, withValues, instanceNumber).GetNumber();
        // A negative time is only reported, never clamped. The message shows the value in display
        // time units, the unit name and the expression's hierarchical name, and the negative value
        // is still returned.
        if (num < 0.0)
        {
            ErrorReporter.ReportErrorInContext(expressionOwner, string.Format(ResourceStrings.ErrorNegativeValueException(), ((ElementRunSpace)currentValueAccessor).GetRunContext().ScaleToDisplayUnits(num, UnitType.Time).ToString(), ((ElementRunSpace)currentValueAccessor).GetRunContext().GetDisplayUnitName(UnitType.Time) + " ", expression.GetTarget().GetHierarchicalName()));
        }

        return num;
    }

    public static ChangeoverRule Empty()
    {
        return EmptyRule;
    }

    /// <summary>
    /// A single shared instance with an empty handle, instance -1 and no accessor; Empty returns
    /// this same value every time.
    /// </summary>
    private static readonly ChangeoverRule EmptyRule = new ChangeoverRule(ElementHandle<NumericExpression>.Empty, -1, null);
}
