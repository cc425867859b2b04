/*
 * Presents the state variables of one element run space as a GalteZa.IStates collection of typed
 * state wrappers. Each lookup reads ElementDefinition.States, asks a StateVariable2 for its
 * StateInstance in this run space, and hands that instance to WrapState. WrapState picks an
 * adapter from the instance's runtime type: a text, a date-time or a numeric expression adapter.
 * Name lookup, index lookup and enumeration first check that the row still has a parent run space.
 * The adapters read and write through the underlying column or expression value, and several of
 * their accessors first call EnsureAccess on the model context with a cross-thread exception type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace App.Collections {
    internal class StateCollection : GalteZa.IStates {
        private LogExpressions.ElementRunSpace runSpace;
        internal LogExpressions.ElementRunSpace GetRow() { return this.runSpace; }
        public StateCollection(LogExpressions.ElementRunSpace runSpace) {
            this.runSpace = runSpace;
        }
        /// <summary>
        /// Chooses the adapter by testing the instance's type in a fixed order. StringTableColumn
        /// gives a TextStateAdapter, NullableDateTimeColumn gives a DateStateAdapter and
        /// NullableDoubleColumn gives a DateTimeStateAdapter. Anything else, including a null
        /// instance because every as-cast then yields null, becomes an ExpressionStateAdapter. A
        /// new adapter is created on every call.
        /// </summary>
        internal GalteZa.IState WrapState(Bindings.StateInstance state) {
            Descriptors.StringTableColumn stringColumn = state as Descriptors.StringTableColumn;
            if (stringColumn != null) {
                return new StateCollection.TextStateAdapter(stringColumn);
            }
            Properties.NullableDateTimeColumn dateTimeColumn = state as Properties.NullableDateTimeColumn;
            if (dateTimeColumn != null) {
                return new StateCollection.DateStateAdapter(dateTimeColumn);
            }
            Properties.NullableDoubleColumn doubleColumn = state as Properties.NullableDoubleColumn;
            if (doubleColumn != null) {
                return new StateCollection.DateTimeStateAdapter(doubleColumn);
            }
            return new StateCollection.ExpressionStateAdapter(state);
        }
        /// <summary>
        /// Throws when the run space has been detached, that is when its ParentRunSpace is null.
        /// The is test is false for a null runSpace, so a null run space passes this check instead
        /// of throwing here.
        /// </summary>
        private void EnsureRowAttached() {
            if (this.runSpace is LogExpressions.ElementRunSpace && this.runSpace.ParentRunSpace == null) {
                throw new InvalidOperationException("This row is no longer part of a table");
            }
        }
        /// <summary>
        /// Null or empty names throw. After the attachment check, the first state variable in
        /// definition order whose name IsSameIgnoreCaseAlt accepts is wrapped, and no match returns
        /// null.
        /// </summary>
        public GalteZa.IState this[string name] {
            get {
                if (name == null) {
                    throw new ArgumentNullException("name");
                }
                if (name.Length == 0) {
                    throw new ArgumentException(global::Xml.NameValidator.EmptyNameMessage, "name");
                }

                // The check runs before the scan, so a detached row throws even for a name that
                // would not match.
                this.EnsureRowAttached();

                foreach (Bindings.StateVariable2 stateVariable in this.runSpace.ElementDefinition.States) {
                    if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(stateVariable.Definition.Name, name)) {
                        return this.WrapState(stateVariable.GetStateInstance(this.runSpace));
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Count reads the definition's list directly without the attachment check, so it still
        /// answers for a detached row.
        /// </summary>
        public int Count {
            get {
                return this.runSpace.ElementDefinition.States.Count;
            }
        }
        public GalteZa.IState this[int i] {
            get {
                this.EnsureRowAttached();

                Bindings.StateVariable2 stateVariable = this.runSpace.ElementDefinition.States[i];
                return this.WrapState(stateVariable.GetStateInstance(this.runSpace));
            }
        }
        /// <summary>
        /// The attachment check runs once, when the enumerator is requested, not on each MoveNext,
        /// so a row detached during enumeration is not detected here.
        /// </summary>
        public IEnumerator<GalteZa.IState> GetEnumerator() {
            this.EnsureRowAttached();
            return new StateEnumerator(this, this.runSpace);
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            this.EnsureRowAttached();
            return new StateEnumerator(this, this.runSpace);
        }

        /// <summary>
        /// Numeric adapter for any state that is not one of the column types. Each Set*Value method
        /// first checks that the state variable's unit type matches the unit family given and
        /// throws InvalidOperationException otherwise. It then converts the input to base units
        /// with the run context's unit conversions and stores the result through Value.
        /// </summary>
        private class ExpressionStateAdapter : GalteZa.IRealState {
            private Bindings.StateInstance state;
            internal ExpressionStateAdapter(Bindings.StateInstance state) {
                this.state = state;
            }
            /// <summary>
            /// Converts to and from the instance's ExpressionValue. Unlike StateValue, it makes no
            /// EnsureAccess call before reading or writing.
            /// </summary>
            public double Value {
                get {
                    return state.ExpressionValue.GetNumber();
                }
                set {
                    state.ExpressionValue = (Expressions2.ExpressionValue)value;
                }
            }
            [ObsoleteAttribute("Use SetTimeValue")]
            public void SetValue(double value, GalteZa.TimeUnit units) {
                SetTimeValue(value, units);
            }
            public void SetTimeValue(double value, GalteZa.TimeUnit units) {
                if (state.GetStateVariable().GetUnitType() != Dorvetec.DorvetecEnums.UnitType.Time) {
                    throw new System.InvalidOperationException();
                }
                // The unit enum is cast to its integer id, which ToBaseUnits interprets together
                // with UnitType.Time.
                this.Value = ComponentExtensions.UnitConversions.ToBaseUnits(Dorvetec.DorvetecEnums.UnitType.Time, (int)units,  (ComponentExtensions.ICurrencyAware)state.GetRunSpace().GetRunContext().UnitConversions(), value);
            }
            [ObsoleteAttribute("Use SetLengthValue")]
            public void SetValue(double value, GalteZa.LengthUnit units) {
                SetLengthValue(value, units);
            }
            public void SetLengthValue(double value, GalteZa.LengthUnit units) {
                if (state.GetStateVariable().GetUnitType() != Dorvetec.DorvetecEnums.UnitType.Length) {
                    throw new System.InvalidOperationException();
                }
                this.Value = ComponentExtensions.UnitConversions.ToBaseUnits(Dorvetec.DorvetecEnums.UnitType.Length, (int)units, (ComponentExtensions.ICurrencyAware)state.GetRunSpace().GetRunContext().UnitConversions(), value);
            }
            /// <summary>
            /// This overload does its own unit-type check and conversion instead of forwarding,
            /// because SetTravelRateValue takes a separate length unit and time unit rather than a
            /// single TravelRateUnit.
            /// </summary>
            [ObsoleteAttribute("Use SetTravelRateValue")]
            public void SetValue(double value, GalteZa.TravelRateUnit units) {
                if (state.GetStateVariable().GetUnitType() != Dorvetec.DorvetecEnums.UnitType.TravelRate) {
                    throw new System.InvalidOperationException();
                }
                this.Value = ComponentExtensions.UnitConversions.ToBaseUnits(Dorvetec.DorvetecEnums.UnitType.TravelRate, (int)units, (ComponentExtensions.ICurrencyAware)state.GetRunSpace().GetRunContext().UnitConversions(), value);
            }
            /// <summary>
            /// Maps the length and time unit pair to one TravelRateUnit with TryGetTravelRate and
            /// converts lengthValue with it. A pair with no TravelRateUnit throws
            /// InvalidOperationException, after the unit-type check has already passed.
            /// </summary>
            public void SetTravelRateValue(double lengthValue, GalteZa.LengthUnit lengthUnits, GalteZa.TimeUnit timeUnits) {
                if (state.GetStateVariable().GetUnitType() != Dorvetec.DorvetecEnums.UnitType.TravelRate) {
                    throw new System.InvalidOperationException();
                }
                GalteZa.TravelRateUnit rateUnits;
                if (!ComponentExtensions.UnitConversions.TryGetTravelRate(lengthUnits, timeUnits, out rateUnits)) {
                    throw new System.InvalidOperationException("Not a supported combination of LengthUnit and TimeUnit");
                }
                this.Value = ComponentExtensions.UnitConversions.ToBaseUnits(Dorvetec.DorvetecEnums.UnitType.TravelRate, (int)rateUnits, (ComponentExtensions.ICurrencyAware)state.GetRunSpace().GetRunContext().UnitConversions(), lengthValue);
            }
            /// <summary>
            /// No combined unit enum is used for acceleration, so the length and time unit ids are
            /// packed into one id with PackUnitIds and passed to ToBaseUnits. The same packing is
            /// used for the volume flow and mass flow setters below.
            /// </summary>
            public void SetTravelAccelerationValue(double lengthValue, GalteZa.LengthUnit lengthUnits, GalteZa.TimeUnit timeUnits) {
                if (state.GetStateVariable().GetUnitType() != Dorvetec.DorvetecEnums.UnitType.TravelAcceleration) {
                    throw new System.InvalidOperationException();
                }
                this.Value = ComponentExtensions.UnitConversions.ToBaseUnits(Dorvetec.DorvetecEnums.UnitType.TravelAcceleration, ComponentExtensions.UnitConversions.PackUnitIds((int)lengthUnits, (int)timeUnits),  (ComponentExtensions.ICurrencyAware)state.GetRunSpace().GetRunContext().UnitConversions(), lengthValue);
            }
            [ObsoleteAttribute("Use SetVolumeValue")]
            public void SetValue(double value, GalteZa.VolumeUnit units) {
                SetVolumeValue(value, units);
            }
            public void SetVolumeValue(double value, GalteZa.VolumeUnit units) {
                if (state.GetStateVariable().GetUnitType() != Dorvetec.DorvetecEnums.UnitType.Volume) {
                    throw new System.InvalidOperationException();
                }
                this.Value = ComponentExtensions.UnitConversions.ToBaseUnits(Dorvetec.DorvetecEnums.UnitType.Volume, (int)units,  (ComponentExtensions.ICurrencyAware)state.GetRunSpace().GetRunContext().UnitConversions(), value);
            }
            [ObsoleteAttribute("Use SetVolumeRateValue")]
            public void SetValue(double value, GalteZa.VolumeUnit volumeUnits, GalteZa.TimeUnit timeUnits) {
                SetVolumeRateValue(value, volumeUnits, timeUnits);
            }
            public void SetVolumeRateValue(double value, GalteZa.VolumeUnit volumeUnits, GalteZa.TimeUnit timeUnits) {
                if (state.GetStateVariable().GetUnitType() != Dorvetec.DorvetecEnums.UnitType.VolumeFlowRate) {
                    throw new System.InvalidOperationException();
                }
                this.Value = ComponentExtensions.UnitConversions.ToBaseUnits(Dorvetec.DorvetecEnums.UnitType.VolumeFlowRate, ComponentExtensions.UnitConversions.PackUnitIds((int)volumeUnits, (int)timeUnits),  (ComponentExtensions.ICurrencyAware)state.GetRunSpace().GetRunContext().UnitConversions(), value);
            }
            [ObsoleteAttribute("Use SetMassValue")]
            public void SetValue(double value, GalteZa.MassUnit units) {
                SetMassValue(value, units);
            }
            public void SetMassValue(double value, GalteZa.MassUnit units) {
                if (state.GetStateVariable().GetUnitType() != Dorvetec.DorvetecEnums.UnitType.Mass) {
                    throw new System.InvalidOperationException();
                }
                this.Value = ComponentExtensions.UnitConversions.ToBaseUnits(Dorvetec.DorvetecEnums.UnitType.Mass, (int)units,  (ComponentExtensions.ICurrencyAware)state.GetRunSpace().GetRunContext().UnitConversions(), value);
            }
            [ObsoleteAttribute("Use SetMassRateValue")]
            public void SetValue(double value, GalteZa.MassUnit massUnits, GalteZa.TimeUnit timeUnits) {
                SetMassRateValue(value, massUnits, timeUnits);
            }
            public void SetMassRateValue(double value, GalteZa.MassUnit massUnits, GalteZa.TimeUnit timeUnits) {
                if (state.GetStateVariable().GetUnitType() != Dorvetec.DorvetecEnums.UnitType.MassFlowRate) {
                    throw new System.InvalidOperationException();
                }
                this.Value = ComponentExtensions.UnitConversions.ToBaseUnits(Dorvetec.DorvetecEnums.UnitType.MassFlowRate, ComponentExtensions.UnitConversions.PackUnitIds((int)massUnits, (int)timeUnits),  (ComponentExtensions.ICurrencyAware)state.GetRunSpace().GetRunContext().UnitConversions(), value);
            }
            public string Name {
                get {
                    return state.Name;
                }
            }
            /// <summary>
            /// Checks thread access on the model context before each read or write, then converts
            /// between double and ExpressionValue with explicit casts.
            /// </summary>
            public double StateValue {
                get {
                    state.GetRunSpace().GetModelContext().EnsureAccess<GalteZa.DorvetecCrossThreadException>();
                    return (double)state.ExpressionValue;
                }
                set {
                    state.GetRunSpace().GetModelContext().EnsureAccess<GalteZa.DorvetecCrossThreadException>();
                    state.ExpressionValue = (Expressions2.ExpressionValue)value;
                }
            }
        }
        /// <summary>
        /// Text state over a string column. Value passes the string through unchanged, while
        /// StateValue gives a numeric view of the same text.
        /// </summary>
        private class TextStateAdapter : GalteZa.IStringState {
            private Descriptors.StringTableColumn column;
            internal TextStateAdapter(Descriptors.StringTableColumn column) {
                this.column = column;
            }
            public string Value {
                get {
                    this.column.GetRunSpace().GetModelContext().EnsureAccess<GalteZa.DorvetecCrossThreadException>();
                    return this.column.GetCurrentValue();
                }
                set {
                    this.column.GetRunSpace().GetModelContext().EnsureAccess<GalteZa.DorvetecCrossThreadException>();
                    this.column.SetCurrentValue(value);
                }
            }
            public string Name {
                get {
                    return this.column.Name;
                }
            }
            /// <summary>
            /// Parses the current text with NumberStyles.Any and the invariant culture, so "12.5"
            /// gives 12.5 and "1,000" gives 1000. Text that does not parse, such as "abc", gives
            /// NaN, and so does a null value.
            /// </summary>
            public double StateValue {
                get {
                    this.column.GetRunSpace().GetModelContext().EnsureAccess<GalteZa.DorvetecCrossThreadException>();

                    double valDouble = double.NaN;
                    if (double.TryParse(this.column.GetCurrentValue(), NumberStyles.Any, CultureInfo.InvariantCulture, out valDouble)) {
                        return valDouble;
                    }
                    return double.NaN;
                }
                // Stores the number as invariant-culture text, so 0.5 is written as "0.5" whatever
                // the current culture. NaN is written as the text "NaN" rather than clearing the
                // value.
                set {
                    this.column.GetRunSpace().GetModelContext().EnsureAccess<GalteZa.DorvetecCrossThreadException>();
                    this.column.SetCurrentValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }
        }
        /// <summary>
        /// Date-time state over a nullable date-time column. Value maps a missing date to
        /// DateTime.MinValue, NullableValue exposes the null directly, and StateValue expresses the
        /// date as hours from the run clock's start time.
        /// </summary>
        private class DateStateAdapter : GalteZa.IDateTimeState {
            private Properties.NullableDateTimeColumn column;
            internal DateStateAdapter(Properties.NullableDateTimeColumn state) {
                this.column = state;
            }
            public DateTime Value {
                get {
                    this.column.GetRunSpace().GetModelContext().EnsureAccess<GalteZa.DorvetecCrossThreadException>();
                    Nullable<DateTime> value = this.column.GetValue();
                    if (value.HasValue) {
                        return value.Value;
                    }
                    return DateTime.MinValue;
                }
                set {
                    this.column.GetRunSpace().GetModelContext().EnsureAccess<GalteZa.DorvetecCrossThreadException>();
                    this.column.SetValue(value);
                }
            }
            /// <summary>
            /// Reads and writes the column without the EnsureAccess call that Value and StateValue
            /// make.
            /// </summary>
            public DateTime? NullableValue {
                get {
                    return this.column.GetValue();
                }
                set {
                    this.column.SetValue(value);
                }
            }
            public string Name {
                get {
                    return this.column.Name;
                }
            }
            /// <summary>
            /// Subtracts the clock's StartTime from the stored date and returns TotalHours. With a
            /// start of 08:00 and a stored 14:30 on the same day, the result is 6.5. A date before
            /// the start gives a negative number, and a missing date gives NaN.
            /// </summary>
            public double StateValue {
                get {
                    this.column.GetRunSpace().GetModelContext().EnsureAccess<GalteZa.DorvetecCrossThreadException>();

                    if (column.GetValue().HasValue) {
                        return (column.GetValue().Value - this.column.GetRunSpace().GetRunContext().Clock().StartTime()).TotalHours;
                    } else {
                        return double.NaN;
                    }
                }
                // Inverse of the getter: NaN clears the column to null, and any other number is
                // turned back into a date through the clock's HoursToDateTime.
                set {
                    this.column.GetRunSpace().GetModelContext().EnsureAccess<GalteZa.DorvetecCrossThreadException>();
                    if (double.IsNaN(value)) {
                        column.SetValue(null);
                    } else {
                        column.SetValue(column.GetRunSpace().GetRunContext().Clock().HoursToDateTime(value));
                    }

                }
            }
        }
        /// <summary>
        /// Same members and logic as DateStateAdapter, but over a NullableDoubleColumn. Its
        /// GetValue and SetValue are used with DateTime? values just as for the date column, and
        /// StateValue again counts hours from the clock start.
        /// </summary>
        private class DateTimeStateAdapter : GalteZa.IDateTimeState {
            private Properties.NullableDoubleColumn column;
            internal DateTimeStateAdapter(Properties.NullableDoubleColumn column) {
                this.column = column;
            }
            public DateTime Value {
                get {
                    this.column.GetRunSpace().GetModelContext().EnsureAccess<GalteZa.DorvetecCrossThreadException>();
                    Nullable<DateTime> value = this.column.GetValue();
                    if (value.HasValue) {
                        return value.Value;
                    }
                    return DateTime.MinValue;
                }
                set {
                    this.column.GetRunSpace().GetModelContext().EnsureAccess<GalteZa.DorvetecCrossThreadException>();
                    this.column.SetValue(value);
                }
            }
            public DateTime? NullableValue {
                get {
                    return this.column.GetValue();
                }
                set {
                    this.column.SetValue(value);
                }
            }
            public string Name {
                get {
                    return this.column.Name;
                }
            }
            public double StateValue {
                get {
                    this.column.GetRunSpace().GetModelContext().EnsureAccess<GalteZa.DorvetecCrossThreadException>();

                    if (column.GetValue().HasValue) {
                        return (column.GetValue().Value - this.column.GetRunSpace().GetRunContext().Clock().StartTime()).TotalHours;
                    } else {
                        return double.NaN;
                    }
                }
                set {
                    this.column.GetRunSpace().GetModelContext().EnsureAccess<GalteZa.DorvetecCrossThreadException>();
                    if (double.IsNaN(value)) {
                        column.SetValue(null);
                    } else {
                        column.SetValue(column.GetRunSpace().GetRunContext().Clock().HoursToDateTime(value));
                    }

                }
            }
        }

        /// <summary>
        /// Enumerates state variables through an inner enumerator taken from the definition's list
        /// at construction. Each variable is wrapped through the owning collection's WrapState only
        /// when Current is read, so every read of Current builds a fresh adapter. MoveNext, Reset
        /// and Dispose delegate to the inner enumerator.
        /// </summary>
        private class StateEnumerator : IEnumerator<GalteZa.IState>, System.Collections.IEnumerator, IDisposable {
            private StateCollection collection;
            private LogExpressions.ElementRunSpace runSpace;
            private IEnumerator<Bindings.StateVariable2> stateEnumerator;
            internal StateEnumerator(StateCollection collection, LogExpressions.ElementRunSpace runSpace) {
                this.collection = collection;
                this.runSpace = runSpace;

                this.stateEnumerator = this.runSpace.ElementDefinition.States.GetEnumerator();
            }
            public GalteZa.IState Current {
                get {
                    Bindings.StateVariable2 stateVariable = this.stateEnumerator.Current;
                    return this.collection.WrapState(stateVariable.GetStateInstance(this.runSpace));
                }
            }
            public void Dispose() {
                this.stateEnumerator.Dispose();
            }
            object System.Collections.IEnumerator.Current {
                get {
                    Bindings.StateVariable2 stateVariable = this.stateEnumerator.Current;
                    return this.collection.WrapState(stateVariable.GetStateInstance(this.runSpace));
                }
            }

            public bool MoveNext() {
                return this.stateEnumerator.MoveNext();
            }
            public void Reset() {
                this.stateEnumerator.Reset();
            }
        }
    }
}
