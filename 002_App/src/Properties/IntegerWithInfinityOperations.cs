/*
 * Converts between expression values and IntegerWithInfinity for integer states. On assignment the
 * value must be integral: an infinity of either sign becomes Infinity, and any other fraction is
 * reported to the run space's runtime error handler, but the truncated value is still returned.
 * Reading back maps Infinity to positive infinity, and formatting uses the state's unit type.
 */
using System;
using System.Collections.Generic;

using Bindings;
using Calendars;
using Descriptors;
using Expressions2;
using Localization;
using Storage;

namespace Properties {
    internal class IntegerWithInfinityOperations : IExpressionValueConverter<IntegerWithInfinity>, IEqualityComparer<IntegerWithInfinity> {
        public IntegerWithInfinity FromExpressionResult(IntegerWithInfinity previous, ExpressionValue value, int index, StateInstance state) {
            double doubleValue = (double)value;
            // The cast truncates toward zero; for example, 2.7 gives 2, the comparison fails, and
            // 2 is returned after the error is reported.
            int integerValue = (int)doubleValue;
            if (integerValue != doubleValue) {
                // Both positive and negative infinity return Infinity without an error, and
                // ToExpressionResult gives both back as positive infinity.
                if (double.IsInfinity(doubleValue)) {
                    return IntegerWithInfinity.Infinity;
                }
                // The run space itself is passed as the execution context, and the message shows
                // the value in G17 form together with the state name; the conversion then goes on
                // to return the truncated value.
                state.GetRunSpace().runtimeErrorHandler(state.GetRunSpace().GetModelContext().CurrentHours(), (ExecutionContext)state.GetRunSpace(), state.GetRunSpace().ElementDefinition, null, string.Format(ResourceStrings.ErrorIntegerStateAssigningNonInteger(), doubleValue.ToString("G17"), state.Name), null);
            }
            return new IntegerWithInfinity(integerValue);
        }
        public ExpressionValue ToExpressionResult(IntegerWithInfinity value, int index, StateInstance state) {
            if (value.IsInfinite) {
                // Infinity is always read back as positive infinity.
                return double.PositiveInfinity;
            }
            return (double)value.Integer;
        }
        public string FormattedValue(IStatisticsSettings settings, IntegerWithInfinity value, int index, StateInstance state) {
            return UnitTypeHelper.FormatValue(value.IsInfinite ? double.PositiveInfinity : value.Integer, settings, state.GetStateVariable().GetUnitType());
        }
        public IntegerWithInfinity GetInitialValue(StateInstance state, ObjectRunSpace runSpace) {
            // The initial value is truncated without an error, and infinity here becomes
            // Infinity.
            double doubleValue = (double)(state.GetStateVariable().EvaluateValue(runSpace));
            if (double.IsInfinity(doubleValue)) {
                return IntegerWithInfinity.Infinity;
            }
            return new IntegerWithInfinity((int)doubleValue);
        }
        public bool Equals(IntegerWithInfinity x, IntegerWithInfinity y) {
            return x.Equals(y);
        }
        public int GetHashCode(IntegerWithInfinity value) {
            return value.GetHashCode();
        }
    }
}
