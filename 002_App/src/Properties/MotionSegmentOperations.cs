/*
 * Connects MotionSegment to the expression layer. IntendedResultType chooses the quantity read or
 * written: -1 is value, 0 is rate, 1 is acceleration and 2 is duration. The current time for each
 * call is the model context's hours, taken from the state instance's run space. MotionSegment is a
 * struct, so FromExpressionResult changes its own copy and callers must keep the returned segment.
 * GetInitialValue builds the first segment from the state's acceleration property bag, and
 * equality is handed to MotionSegment.
 */
using System;
using System.Collections.Generic;

namespace Properties
{
    /// <summary>
    /// Converts <see cref="MotionSegment"/> values to and from expression values, formats and compares them.
    /// <seealso cref="IExpressionValueConverter{T}">Base implementation definition.</seealso>
    /// </summary>
    class MotionSegmentOperations : IExpressionValueConverter<MotionSegment>, IEqualityComparer<MotionSegment>
    {
        /// <summary>
        /// Sets the variable's value from an expression result, depending on which type of result is expected.
        /// </summary>
        /// <param name="Variable"></param>
        /// <param name="ExpressionResult"></param>
        /// <param name="IntendedResultType"></param>
        /// <param name="AssignTo"></param>
        /// <returns></returns>
        public MotionSegment FromExpressionResult(MotionSegment Variable, Expressions2.ExpressionValue ExpressionResult, int IntendedResultType, Bindings.StateInstance AssignTo)
        {
            // -1 == Value
            // 0 == Rate
            // 1 == Acceleration
            // 2 == Acceleration Duration

            switch (IntendedResultType)
            {
                // Setting the value keeps the rate reached now. Setting the rate keeps the current
                // position.
                case -1:
                    Variable.ContinueFrom(ExpressionResult.GetNumber(), AssignTo.GetRunSpace().GetModelContext().CurrentHours());
                    break;
                case 0:
                    Variable.ContinueWithRate(ExpressionResult.GetNumber(), AssignTo.GetRunSpace().GetModelContext().CurrentHours());
                    break;
                // Acceleration and duration follow MotionSegment's window rules: a new
                // acceleration may reuse the old duration, and a zero duration stops acceleration
                // at once.
                case 1:
                    Variable.SetAcceleration(ExpressionResult.GetNumber(), AssignTo.GetRunSpace().GetModelContext().CurrentHours());
                    break;
                case 2:
                    Variable.SetDuration(ExpressionResult.GetNumber(), AssignTo.GetRunSpace().GetModelContext().CurrentHours());
                    break;
            }
            // Any other result type returns the segment unchanged.
            return Variable;
        }

        /// <summary>
        /// Value and rate are evaluated at the current time. Acceleration and duration are the
        /// stored fields, so acceleration is reported even after its window has ended.
        /// </summary>
        public Expressions2.ExpressionValue ToExpressionResult(MotionSegment Val, int IntendedResultType, Bindings.StateInstance AssignTo)
        {
            switch (IntendedResultType)
            {
                case -1:
                    return (Expressions2.ExpressionValue)Val.PositionAt(AssignTo.GetRunSpace().GetModelContext().CurrentHours());
                case 0:
                    return (Expressions2.ExpressionValue)Val.RateAt(AssignTo.GetRunSpace().GetModelContext().CurrentHours());
                case 1:
                    return (Expressions2.ExpressionValue)Val.Acceleration;
                case 2:
                    return (Expressions2.ExpressionValue)Val.Duration;
                default:
                    // Unknown result types yield the expression layer's Any value.
                    return Expressions2.ExpressionValue.Any;
            }
        }

        /// <summary>
        /// Each quantity is formatted in its own unit: the state's unit for the value, the mapped
        /// unit for the rate, the special unit for acceleration, and time for duration.
        /// </summary>
        public string FormattedValue(Descriptors.IStatisticsSettings Format, MotionSegment VariableValue, int IntendedResultType, Bindings.StateInstance AssignTo)
        {
            switch (IntendedResultType)
            {
                case -1:
                    return Descriptors.UnitTypeHelper.FormatValue(VariableValue.PositionAt(AssignTo.GetRunSpace().GetModelContext().CurrentHours()), Format, AssignTo.GetStateVariable().GetUnitType());
                case 0:
                    return Descriptors.UnitTypeHelper.FormatValue(VariableValue.RateAt(AssignTo.GetRunSpace().GetModelContext().CurrentHours()), Format, Descriptors.UnitTypeHelper.MapUnitType(AssignTo.GetStateVariable().GetUnitType()));
                case 1:
                    return Descriptors.UnitTypeHelper.FormatValue(VariableValue.Acceleration, Format, Descriptors.UnitTypeHelper.GetSpecialUnit(AssignTo.GetStateVariable().GetUnitType()));
                case 2:
                    return Descriptors.UnitTypeHelper.FormatValue(VariableValue.Duration, Format, Dorvetec.DorvetecEnums.UnitType.Time);
            }
            // Unknown result types give null rather than text.
            return null;
        }

        public MotionSegment GetInitialValue(Bindings.StateInstance AssignTo, Storage.ObjectRunSpace InputVariable)
        {
            // Requires the state variable's definition to be an acceleration property bag; the
            // cast throws for any other definition.
            var InitializeReq = (Textures.AccelerationPropertyBag)(object)AssignTo.GetStateVariable().Definition;
            // Without a run space, the segment starts at time 0.
            var T = InputVariable != null ? InputVariable.GetModelContext().CurrentHours() : 0.0;
            // The window ends at T + duration. The end value and end rate start equal to the
            // initial value and rate.
            return new MotionSegment(InitializeReq.Value, InitializeReq.RateValue, T, InitializeReq.AccelerationValue,
                InitializeReq.DurationValue, T + InitializeReq.DurationValue, InitializeReq.Value, InitializeReq.RateValue);
        }

        /// <summary>
        /// Both members defer to MotionSegment, so this comparer gives the same results as the
        /// struct's own equality.
        /// </summary>
        public bool Equals(MotionSegment x, MotionSegment y)
        {
            return x.Equals(y);
        }

        public int GetHashCode(MotionSegment obj)
        {
            return obj.GetHashCode();
        }
    }
}
