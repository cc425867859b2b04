/*
 * Gives states whose value can be handled as a single double a common path for table export, table
 * import and snapshots, all routed through CoreDoubleValue and SetCoreDoubleValue.
 */
using System;

using Bindings;
using Descriptors;
using LogExpressions;
using Tables;

namespace Properties {
    internal abstract class DoubleBackedStateBase<TValue, TOperations> : ExpressionStateBase<TValue, TOperations> where TOperations : IExpressionValueConverter<TValue>, new() {
        protected abstract double CoreDoubleValue { get; }
        protected abstract void SetCoreDoubleValue(double value);

        public DoubleBackedStateBase(StateVariable2 variable, ElementRunSpace runSpace)
            : base(variable, runSpace) {
        }

        public override object TableValue(IStatisticsSettings settings) {
            return CoreDoubleValue;
        }
        public override void SetTableValue(object value, IStatisticsSettings settings) {
            // A null table value is ignored, leaving the state as it was.
            if (value == null) {
                return;
            }
            double doubleValue = Convert.ToDouble(value);
            SetCoreDoubleValue(doubleValue);
        }
        protected override double GetStateSnapshotValue() {
            return CoreDoubleValue;
        }
    }
}
