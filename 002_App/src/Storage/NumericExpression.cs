using System;
using Bindings;
using Expressions2;
using LogExpressions;
using ModelElements;

namespace Storage
{
    /// <summary>
    /// Value of an expression property: the expression text with its unit, evaluated for a run
    /// through GetValueCore.
    /// </summary>
    internal class NumericExpression : UnitizedNumericProperty
    {
        public NumericExpression(ExpressionProperty definition, TableRow row) : base(definition, row)
        {
        }

        public ExpressionProperty GetExpressionDefinition() => (ExpressionProperty)BU();

        public string GetExpressionText() => StringValue;

        /// <summary>
        /// Evaluates the expression for the run space.
        /// </summary>
        public ExpressionValue Evaluate(Calendars.ExecutionContext context, ObjectRunSpace runSpace)
        {
            return GetValueCore(context, runSpace, null, null, true);
        }

        public ExpressionValue Evaluate(Calendars.ExecutionContext context, ObjectRunSpace runSpace, ElementRunSpace elementRunSpace)
        {
            return GetValueCore(context, runSpace, elementRunSpace, elementRunSpace, true);
        }

        public ExpressionValue A(Calendars.ExecutionContext context, ObjectRunSpace runSpace) => Evaluate(context, runSpace);

        /// <summary>
        /// Evaluates; when evaluateExpression is false the last compiled number is returned.
        /// </summary>
        public ExpressionValue A(Calendars.ExecutionContext context, ObjectRunSpace runSpace, bool evaluateExpression)
        {
            return GetValueCore(context, runSpace, null, null, evaluateExpression);
        }

        public double EvaluateAsDouble(Calendars.ExecutionContext context, ObjectRunSpace runSpace) => Evaluate(context, runSpace).GetNumber();

        public double EvaluateAsReal(Calendars.ExecutionContext context, ObjectRunSpace runSpace) => EvaluateAsDouble(context, runSpace);
    }
}
