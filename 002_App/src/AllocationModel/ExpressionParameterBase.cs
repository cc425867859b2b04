/*
 * Gives an expression-backed state numeric parameter access. Every read, write and formatted
 * display goes through the T1 converter held as DefaultElement, which maps between the whole
 * StoredValue and the number at one parameter index. Writes funnel into AssignParameterCore. It
 * refuses read-only parameters and skips unchanged values, so only an actual store makes the
 * public setter raise a change notification. The variant without run-space notifications stores
 * silently.
 */
using Bindings;
using Descriptors;
using Expressions2;
using Hosting;
using Properties;
using Tables;

namespace AllocationModel
{
    abstract class ExpressionParameterBase<T, T1> : ExpressionStateBase<T, T1> where T1 : IExpressionValueConverter<T>, new()
    {
        public ExpressionParameterBase(StateVariable2 state, LogExpressions.ElementRunSpace runSpace) : base(state, runSpace) { }

        protected virtual bool InitializeParameters => true;

        protected virtual bool AssignParameterCore(int parameterIndex, double value)
        {
            // The read-only check needs a state variable. With none, every index is treated as
            // writable.
            if (GetStateVariable() != null && ((ModelElements.ParameterizedNumericDefinition)GetStateVariable().Definition).ParameterIsReadOnly(parameterIndex))
                return false;

            // The current value is read back through GetParameter, so writing 3.0 over a parameter
            // that already reads 3.0 returns false and leaves StoredValue untouched.
            if (GetParameter(parameterIndex).GetNumber() != value)
            {
                T parameterValue = DefaultElement.FromExpressionResult(StoredValue, (ExpressionValue)value, parameterIndex, this);
                StoredValue = parameterValue;
                return true;
            }
            return false;
        }

        void SetParameter(int parameterIndex, double value)
        {
            if (AssignParameterCore(parameterIndex, value))
                NotifyChange(StateInstance.ChangeKind.None, parameterIndex);
        }

        public override ExpressionValue GetParameter(int parameterIndex)
        {
            return DefaultElement.ToExpressionResult(StoredValue, parameterIndex, this);
        }

        public override void SetParameter(int parameterIndex, ExpressionValue value) => SetParameter(parameterIndex, value.GetNumber());

        public override void SetParameterWithoutRunSpaceNotifications(int parameterIndex, ExpressionValue value) => _ = AssignParameterCore(parameterIndex, (double)value);

        public override string FormattedParameterValue(IStatisticsSettings bump, int parameterIndex)
        {
            return DefaultElement.FormattedValue(bump, StoredValue, parameterIndex, this);
        }
    }
}
