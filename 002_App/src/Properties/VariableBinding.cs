/*
 * Binds to one state instance, and optionally to one of its parameters or, for array states, to
 * one normalized array index. All reads and writes go through that binding and route the same way:
 * a scalar with parameter -1 uses the whole value, a scalar with a parameter index uses that
 * parameter, and an array uses the element at the stored index. The typed accessors check the
 * state's result type and return null, an empty list or Any on a mismatch, and their setters then
 * do nothing. Empty, like any binding whose state did not resolve, has a null state; members check
 * for it, falling back to empty, Any or NaN results and ignoring writes.
 */
using System;

using Dorvetec;

namespace Properties {
	internal struct VariableBinding {
		/// <summary>
		/// -1 selects the whole value; 0 or more selects that entry of the definition's Parameters.
		/// </summary>
		private readonly int _Parameter;
		private readonly Bindings.StateInstance _StateSpace;
		/// <summary>
		/// Array index of the bound element. It stays NotificationScope.Any for scalars and is
		/// passed as the subscription scope.
		/// </summary>
		private readonly Bindings.StateInstance.NotificationScope _RunSpaceTuple;

		/// <summary>
		/// Default struct with no state, so it reports ValueStatus.None.
		/// </summary>
		public static readonly VariableBinding Empty;

		/// <summary>
		/// Resolves the state from the connection argument. For an array state the index comes from
		/// the argument's index bindings, normalized by the state itself; otherwise it stays Any.
		/// </summary>
		public VariableBinding(ModelElements.ConnectionArgument model, Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace, int timeDimension, LogExpressions.ElementRunSpace searchModel) {
			this._Parameter = model.GetParameterIndex();

			Storage.ObjectRunSpace boundElement;
			this._StateSpace = model.ResolveState(context, runSpace, timeDimension, out boundElement, searchModel);

			this._RunSpaceTuple = Bindings.StateInstance.NotificationScope.Any;
			if (this._StateSpace != null && this._StateSpace.GetStateVariable().Definition.GetDimensionCount() != 0u) {
				ExpressionBinding[] array = model.GetIndexBindings();
				this._RunSpaceTuple = this._StateSpace.ComputeNormalizedArrayIndex(array, context, runSpace, this._StateSpace, model);
			}
		}

		
		/// <summary>
		/// Binds the whole value of a scalar state; an array state throws ArgumentException naming
		/// the variable.
		/// </summary>
		public VariableBinding(Bindings.StateInstance stateRunSpace) {
			if (stateRunSpace.GetStateVariable().Definition.GetDimensionCount() != 0u) {
				throw new ArgumentException(string.Format("{0} is not a scalar variable." , stateRunSpace.GetStateVariable().Definition.Name), "stateRunSpace");
			}
			this._Parameter=-1;
			this._StateSpace = stateRunSpace;
			this._RunSpaceTuple = Bindings.StateInstance.NotificationScope.Any;
		}

		/// <summary>
		/// A null state gives Any.
		/// </summary>
		public Expressions2.ExpressionValue Value {
			get {
				if (this._StateSpace == null) {
					return Expressions2.ExpressionValue.Any;
				} else if (this._StateSpace.GetStateVariable().Definition.GetDimensionCount() == 0u) {
					if (this._Parameter < 0) {
						return this._StateSpace.ExpressionValue;
					}
					return this._StateSpace.GetParameter(this._Parameter);
				} else {
					return this._StateSpace.GetValueAt(this._RunSpaceTuple, -1);
				}
			}
		}

		public void WriteValue(Expressions2.ExpressionValue value) {
			if (this._StateSpace != null) {
				if (this._StateSpace.GetStateVariable().Definition.GetDimensionCount() == 0u) {
					if (this._Parameter < 0) {
						this._StateSpace.ExpressionValue=value;
					} else {
						this._StateSpace.SetParameter(this._Parameter, value);
					}
				} else {
					this._StateSpace.SetValueAt(this._RunSpaceTuple, -1, value);
				}
			}
		}


		/// <summary>
		/// Same routing as WriteValue, but through the setters that skip run space notifications.
		/// </summary>
		public void WriteValueWithoutNotify(Expressions2.ExpressionValue value) {
			if (this._StateSpace != null) {
				if (this._StateSpace.GetStateVariable().Definition.GetDimensionCount() == 0u) {
					if (this._Parameter < 0) {
						this._StateSpace.SetExpressionValueWithoutRunSpaceNotifications(value);
					} else {
						this._StateSpace.SetParameterWithoutRunSpaceNotifications(this._Parameter, value);
					}
				} else {
					this._StateSpace.SetValueWithoutRunSpaceNotificationsAt(this._RunSpaceTuple, -1, value);
				}
			}
		}

		public double NumericValue {
			get {
				return this.Value.GetNumber();
			}
		}

		public void SetNumericValue(double value) {
			this.WriteValue((Expressions2.ExpressionValue)value);
		}

		/// <summary>
		/// An array binding whose index Value is -1 counts as Unresolved, while a scalar with a
		/// state is always Resolved.
		/// </summary>
		public ValueStatus GetStatus() {
			if (this._StateSpace == null) {
				return ValueStatus.None;
			}
			if (this._StateSpace.GetStateVariable().Definition.GetDimensionCount() != 0u && this._RunSpaceTuple.Value == -1) {
				return ValueStatus.Unresolved;
			}
			return ValueStatus.Resolved;
		}

		/// <summary>
		/// Builds the state name, plus ".parameter" for a scalar bound to a parameter or the
		/// formatted index for an array. For example, state "Tank" with parameter "Rate" gives
		/// "Tank.Rate"; with no state the result is an empty string.
		/// </summary>
		public string DescribeName(Calendars.ExecutionContext context) {
			string empty = string.Empty;
			if (this._StateSpace != null) {
				empty = this._StateSpace.Name;
				if (this._StateSpace.GetStateVariable().Definition.GetDimensionCount() == 0u) {
					if (this._Parameter >= 0) {
						empty = empty + "." + this._StateSpace.GetStateVariable().Definition.Parameters[this._Parameter].name;

					}
				} else {
					empty += this._StateSpace.GetStateVariable().Definition.FormatIndex(this._RunSpaceTuple, this._StateSpace);
				}
			}
			return empty;
		}

		/// <summary>
		/// The whole value takes the state variable's unit, and a parameter takes its own unit from
		/// the definition.
		/// </summary>
		public Dorvetec.DorvetecEnums.UnitType Unit {
			get {
				if (this._StateSpace == null) {
					return Dorvetec.DorvetecEnums.UnitType.Unspecified;
				}
				if (this._Parameter < 0) {
					return this._StateSpace.GetStateVariable().GetUnitType();
				}
				return this._StateSpace.GetStateVariable().Definition.GetUnitTypeForParameter(this._Parameter);
			}
		}

		public bool IsContinuous {
			get {
				return this._StateSpace != null && this._StateSpace.IsContinuous(this._Parameter);
			}
		}

		public Bindings.StateInstance Variable {
			get {
				return this._StateSpace;
			}
		}

		public Bindings.StateInstance.NotificationScope VariableIndexValue {
			get {
				return this._RunSpaceTuple;
			}
		}

		public int ParameterIndex {
			get {
				return this._Parameter;
			}
		}
		/// <summary>
		/// Passes the parameter index, so -1 asks for the rate of the whole value.
		/// </summary>
		public double RateValue {
			get {
				if (this._StateSpace == null) {
					return double.NaN;
				}
				return this._StateSpace.GetRateValue(this._Parameter);
			}
		}
		/// <summary>
		/// Passes the bound index as the subscription scope; RemoveSubscription below must get the
		/// same scope.
		/// </summary>
		public void Subscribe(RuleVisitor listenItem) {
			if (this._StateSpace != null) {
				this._StateSpace.AddSubscription(listenItem, this._RunSpaceTuple);
			}
		}
		public void Unsubscribe(RuleVisitor listenItem) {
			if (this._StateSpace != null) {
				this._StateSpace.RemoveSubscription(listenItem, this._RunSpaceTuple);
			}
		}
		public string VariableName => this._StateSpace?.Name ?? string.Empty;
		public Calendars.UnitConversions ModelBinding {
			get {
				return this._StateSpace?.GetRunSpace().GetRunContext().UnitConversions();
			}
		}

		/// <summary>
		/// Prefixes DescribeName with the run space's hierarchical name, so "Plant" and "Tank.Rate"
		/// give "Plant.Tank.Rate".
		/// </summary>
		public string QualifiedName(Calendars.ExecutionContext context) {
			if (this.Variable == null) {
				return string.Empty;
			}
			return this.Variable.GetRunSpace().HierarchicalName + "." + this.DescribeName(context);
		}
		public ExpressionResultType ResultType {
			get {
				return this._StateSpace?.ExpressionType ?? ExpressionResultType.Nothing;
			}
		}
		/// <summary>
		/// Reads through the typed accessor that matches the state's result type; any other type
		/// yields Any.
		/// </summary>
		public Expressions2.ExpressionValue TypedValue {
			get {
				switch (this.ResultType) {
					case Dorvetec.ExpressionResultType.Number:
						return new Expressions2.ExpressionValue(this.NumericValue);
					case Dorvetec.ExpressionResultType.String:
						return new Expressions2.ExpressionValue(this.StringValue);
					case Dorvetec.ExpressionResultType.ElementReference:
						return new Expressions2.ExpressionValue(this.ElementValue);
					case Dorvetec.ExpressionResultType.ListReference:
						return new Expressions2.ExpressionValue(this.ListValue);
					case Dorvetec.ExpressionResultType.StorageStockReservationReference:
						return new Expressions2.ExpressionValue(this.StockReservationValue);
					default:
						return Expressions2.ExpressionValue.Any;
				}
			}
		}

		/// <summary>
		/// Writes only for the five listed result types and ignores all others.
		/// </summary>
		public void SetTypedValue(Expressions2.ExpressionValue value) {
			switch (this.ResultType) {
				case Dorvetec.ExpressionResultType.Number:
					this.SetNumericValue(value.GetNumber());
					break;
				case Dorvetec.ExpressionResultType.String:
					this.SetStringValue(value.GetString());
					break;
				case Dorvetec.ExpressionResultType.ElementReference:
					this.SetElementValue(value.GetElement());
					break;
				case Dorvetec.ExpressionResultType.ListReference:
					this.SetListValue(value.GetList());
					break;
				case Dorvetec.ExpressionResultType.StorageStockReservationReference:
					this.SetStockReservationValue(value.GetStorageReservation());
					break;
			}
		}

		public bool IsNumber => this.ResultType == ExpressionResultType.Number;

		public bool IsSpecialVariable => this._StateSpace is Descriptors.StringTableColumn || this._StateSpace is Descriptors.StringArrayColumn;

		public string StringValue {
			get {
				Expressions2.ExpressionValue dataValue = this.Value;
				if (dataValue.ResultType == ExpressionResultType.String) {
					return dataValue.GetString();
				}
				return null;
			}
		}

		public void SetStringValue(string value) {
			if (this.ResultType == ExpressionResultType.String) {
				this.WriteValue(new Expressions2.ExpressionValue(value));
			}
		}

		/// <summary>
		/// True only for these four state kinds; SetDateTimeValue writes only for them.
		/// </summary>
		public bool IsTrackedVariable => this._StateSpace is NullableDoubleColumn || this._StateSpace is NullableDoubleArrayInitializer || this._StateSpace is NullableDateTimeColumn || this._StateSpace is NullableDateTimeArrayInitializer;

		/// <summary>
		/// The number is hours of model time. NaN gives null; any other value is converted to a
		/// date by the model context.
		/// </summary>
		public DateTime? DateTimeValue {
			get {
				Expressions2.ExpressionValue dataValue = this.Value;
				if (dataValue.ResultType == Dorvetec.ExpressionResultType.Number && this._StateSpace != null) {
					double sim = (double)dataValue;
					if (double.IsNaN(sim)) {
						return null;
					}
					return this._StateSpace.GetRunSpace().GetModelContext().HoursToDateTime(sim);
				}
				return null;
			}
		}

		/// <summary>
		/// Stores hours since the model start time, or NaN for null. For example, start 08:00 and
		/// value 09:30 the same day store 1.5.
		/// </summary>
		public void SetDateTimeValue(DateTime? value) {
			if (this.IsTrackedVariable && this._StateSpace != null) {
				this.WriteValue((Expressions2.ExpressionValue)(!value.HasValue ? double.NaN : (value.Value - this._StateSpace.GetRunSpace().GetModelContext().StartTime()).TotalHours));
			}
		}

		public PropertyGrid.ListReference2 ListValue {
			get {
				Expressions2.ExpressionValue dataValue = this.Value;
				if (dataValue.ResultType == Dorvetec.ExpressionResultType.ListReference) {
					return dataValue.GetList();
				}
				return PropertyGrid.ListReference2.Empty;
			}
		}

		public void SetListValue(PropertyGrid.ListReference2 value) {
			if (this.ResultType == Dorvetec.ExpressionResultType.ListReference) {
				this.WriteValue(new Expressions2.ExpressionValue(value));
			}
		}

		public bool IsResourceVariable => this._StateSpace is Experimentation.StockReservationState;

		public Allocation.StockReservation StockReservationValue {
			get {
				Expressions2.ExpressionValue dataValue = this.Value;
				if (dataValue.ResultType == Dorvetec.ExpressionResultType.StorageStockReservationReference) {
					return dataValue.GetStorageReservation();
				}
				return null;
			}
		}

		public void SetStockReservationValue(Allocation.StockReservation value) {
			if (this.ResultType == Dorvetec.ExpressionResultType.StorageStockReservationReference) {
				this.WriteValue(new Expressions2.ExpressionValue(value));
			}
		}

		public bool IsAssignableVariable => this._StateSpace is App.Collections.AssignableVariable;
		public LogExpressions.ElementRunSpace ElementValue {
			get {
				Expressions2.ExpressionValue dataValue = this.Value;
				if (dataValue.ResultType == Dorvetec.ExpressionResultType.ElementReference) {
					return dataValue.GetElement();
				}
				return null;
			}
		}

		public void SetElementValue(LogExpressions.ElementRunSpace value) {
			if (this.ResultType == Dorvetec.ExpressionResultType.ElementReference) {
				this.WriteValue(new Expressions2.ExpressionValue(value));
			}
		}

		/// <summary>
		/// Element type of the state's definition when that definition is an ElementTypeGridItem,
		/// otherwise null.
		/// </summary>
		public Hosting.ElementDefinition StateDefinition {
			get {
				if (this._StateSpace != null) {
					LogExpressions.ElementTypeGridItem lromInterface = this._StateSpace.GetStateVariable().Definition as LogExpressions.ElementTypeGridItem;
					if (lromInterface != null) {
						return lromInterface.ElementType();
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Only resolved numeric bindings give a snapshot. For an array, WithRange gets the current
		/// element's value for both arguments.
		/// </summary>
		public ValueState Snapshot() {
			if (this.GetStatus() != ValueStatus.Resolved || !this.IsNumber) {
				return ValueState.Empty;
			}

			ValueState output = this._StateSpace.GetStateSnapshot(this._Parameter);

			if (this._StateSpace.GetStateVariable().Definition.GetDimensionCount() != 0u) {
				output= output.WithRange(this.NumericValue, this.NumericValue);

			}
			return output;
		}

		/// <summary>
		/// Resolved is 0, so default(ValueStatus) reads as Resolved.
		/// </summary>
		public enum ValueStatus {
			Resolved = 0,
			None = 1,
			Unresolved = 2,
		}
	}
}
