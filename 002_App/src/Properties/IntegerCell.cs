/*
 * Holds an integer that may also be infinite and exposes it through the double-based base class.
 * Reads turn infinity into positive infinity, writes truncate doubles to int, and every store
 * calls NotifyChange with ChangeKind.None and -1.
 */
using System;

namespace Properties
{
    class IntegerCell : DoubleBackedStateBase<IntegerWithInfinity, IntegerWithInfinityOperations>
    {
        public IntegerCell(Bindings.StateVariable2 process, LogExpressions.ElementRunSpace keyName) : base(process, keyName) { }
        protected override double CoreDoubleValue
        {
            get { return Operations(); }
        }
        protected override void SetCoreDoubleValue(double value)
        {
            SetDoubleValue(value);
        }
        /// <summary>
        /// Infinity reads as Int32.MaxValue, the same as a stored Int32.MaxValue.
        /// </summary>
        public int ReadIntegerValue() { if (StoredValue.IsInfinite) { return Int32.MaxValue; } return StoredValue.Integer; }
        public void SetIntegerValue(int value) { StoredValue = new IntegerWithInfinity(value); NotifyChange(Bindings.StateInstance.ChangeKind.None, -1); }
        public double Operations() { if (StoredValue.IsInfinite) { return Double.PositiveInfinity; } return ReadIntegerValue(); }
        public void SetDoubleValue(double value)
        {
            int bag = (int)value;
            // The cast truncates, so 3.7 stores 3; only values where Double.IsInfinity holds,
            // positive or negative, store Infinity.
            if ((bag != value) && Double.IsInfinity(value)) { StoredValue = IntegerWithInfinity.Infinity; NotifyChange(Bindings.StateInstance.ChangeKind.None, -1); }
            else { SetIntegerValue(bag); }
        }

        public void SetDoubleIfChanged(double value) // This is just like Set, but checks if the value is changed first and returns
        {                           //  without doing anything if it hasn't
            // Compares the double view, so 3.7 against a stored 3 still rewrites 3 and notifies.
            if (Operations() == value) return;
            SetDoubleValue(value);
        }

        public override object TableValue(Descriptors.IStatisticsSettings associatedEntity) { return (int)((double)base.TableValue(associatedEntity)); }
        /// <summary>
        /// The value must be a boxed int, or the cast throws.
        /// </summary>
        public override void SetTableValue(object value, Descriptors.IStatisticsSettings associatedEntity) { base.SetTableValue((int)value, associatedEntity); }
    }
}
