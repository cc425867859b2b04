/*
 * Converts between expression values and plain doubles for double states: values are cast
 * directly, formatting uses the state's unit type, and the initial value comes from
 * StateVariable2.EvaluateValue.
 */
using System.Collections.Generic;

using Bindings;
using Descriptors;
using Expressions2;
using Storage;

namespace Properties {
    internal class DoubleValueOperations : IExpressionValueConverter<double>, IEqualityComparer<double> {
        public double FromExpressionResult(double previous, ExpressionValue value, int index, StateInstance state) {
            return (double)value;
        }
        public ExpressionValue ToExpressionResult(double value, int index, StateInstance state) {
            return value;
        }
        public string FormattedValue(IStatisticsSettings settings, double value, int index, StateInstance state) {
            return UnitTypeHelper.FormatValue(value, settings, state.GetStateVariable().GetUnitType());
        }
        public double GetInitialValue(StateInstance state, ObjectRunSpace runSpace) {
            return (double)(state.GetStateVariable().EvaluateValue(runSpace));
        }
        public bool Equals(double x, double y) {
            // With ==, NaN never equals NaN, and 0.0 equals -0.0.
            return x == y;
        }
        public int GetHashCode(double value) {
            return value.GetHashCode();
        }
    }
}
