using System;
using System.Globalization;
using Bindings;
using Expressions2;
using LogExpressions;
using ModelElements;

namespace Storage
{
    /// <summary>
    /// Value of an expression property: a number with its unit, or an expression compiled
    /// against the owning model and evaluated for each run space.
    /// </summary>
    internal class NumericExpression : UnitizedNumericProperty, Properties.IErrorReporter
    {
        private IExpressionNode compiled;

        public NumericExpression(ExpressionProperty definition, TableRow row) : base(definition, row)
        {
        }

        public ExpressionProperty GetExpressionDefinition() => (ExpressionProperty)GetDefinition();

        public string GetExpressionText() => StringValue;

        /// <summary>
        /// The compiled expression; null when the text is a plain number (or did not compile).
        /// </summary>
        public IExpressionNode ExpressionEvaluator => compiled;

        /// <summary>
        /// A plain number (or Infinity) is kept as a number; any other text is compiled as an
        /// expression of the owning model.
        /// </summary>
        public override string CompileValue()
        {
            compiled = null;
            var text = TrimEnumQualifier(StoredText);
            if (string.IsNullOrEmpty(text) || IsNumber(text))
                return base.CompileValue();
            ClearError();
            // Names in the text resolve against the owning model; a property of an element that
            // belongs to no model (a standalone template instance) has none to resolve them in.
            Storage.ObjectDefinition model = GetOwningModel();
            if (model == null)
                return Localization.ResourceStrings.ErrorTheSpecifiedNameWasNotFound();
            string error;
            compiled = ExpressionCompiler.Compile(text, model, this, true, true, true, out error);
            return compiled == null ? error : null;
        }

        private static bool IsNumber(string text)
        {
            double value;
            return string.Equals(text, "Infinity", StringComparison.OrdinalIgnoreCase)
                || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Evaluates the expression in the property's unit; a number is returned in base units.
        /// </summary>
        protected override ExpressionValue GetValueCore(Calendars.ExecutionContext context, ObjectRunSpace runSpace, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, bool evaluateExpression)
        {
            if (compiled == null)
                return base.GetValueCore(context, runSpace, elementRunSpace, callerRunSpace, evaluateExpression);
            Calendars.UnitConversions conversions = runSpace != null ? ((ElementRunSpace)runSpace).GetRunContext().UnitConversions() : null;
            return compiled.GetExpressionValue(context, runSpace, elementRunSpace, GetUnitType(), GetIntegerValue(), conversions, evaluateExpression, this);
        }

        /// <summary>1 when a value is given for the run space, 0 when it is blank (F evaluates it).</summary>
        public double HasValueFor(Calendars.ExecutionContext context, ObjectRunSpace runSpace) => IsEmpty(context, runSpace) ? 0.0 : 1.0;

        /// <summary>
        /// Evaluates; with evaluateExpression false the expression is not checked while evaluated.
        /// </summary>
        public ExpressionValue EvaluateValue(Calendars.ExecutionContext context, ObjectRunSpace runSpace, bool evaluateExpression)
        {
            return GetValueCore(context, runSpace, null, null, evaluateExpression);
        }

        public double EvaluateAsDouble(Calendars.ExecutionContext context, ObjectRunSpace runSpace) => Evaluate(context, runSpace).GetNumber();

        /// <summary>The text holds an expression (compiled), not a plain number.</summary>
        public bool HasExpression() => compiled != null;

        /// <summary>
        /// No value is given for the run space: the text (after following a reference to a parent
        /// property) is blank.
        /// </summary>
        public bool IsEmpty(Calendars.ExecutionContext context, ObjectRunSpace runSpace)
        {
            Properties2.PropertyInstance target = ResolveReference(runSpace) ?? this;
            return target.IsBlank();
        }

        /// <summary>
        /// The value is blank or the constant zero for the run space (an expression counts as
        /// non-zero without being evaluated).
        /// </summary>
        public bool IsZero(Calendars.ExecutionContext context, ObjectRunSpace runSpace)
        {
            Properties2.PropertyInstance target = ResolveReference(runSpace) ?? this;
            if (target.IsBlank())
                return true;
            NumericExpression expression = target as NumericExpression;
            return expression != null && !expression.HasExpression() && expression.GetStoredDouble() == 0.0;
        }

        public double EvaluateAsReal(Calendars.ExecutionContext context, ObjectRunSpace runSpace) => EvaluateAsDouble(context, runSpace);
    }
}
