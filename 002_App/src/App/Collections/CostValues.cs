using Dorvetec.DorvetecEnums;
using AllocationModel;
using Bindings;
using Descriptors;
using LogExpressions;
using Properties;

namespace App.Collections
{
	internal class CostValues : ExpressionParameterBase<RampValue, RampValueOperations>
	{
		public CostValues(StateVariable2 definition, ElementRunSpace space)
			: base(definition, space)
		{
		}

		protected override bool InitializeParameters => false;

		public double Value
		{
			get
			{
				return StoredValue.ValueAt(Owner.GetModelContext().CurrentHours());
			}
			set
			{
				// Index -1 stands for the ramped value itself, as in GetStateSnapshot and
				// IsContinuous.
				StoredValue.Advance(value, Owner.GetModelContext().CurrentHours());
				NotifyChange(StateInstance.ChangeKind.None, -1);
			}
		}

		public double StartValue
		{
			get
			{
				return StoredValue.GetSlope();
			}
			set
			{
				// An equal value is skipped, so the segment is not shifted and no change notice
				// goes out.
				if (value != StoredValue.GetSlope())
				{
					StoredValue.ShiftSegment(value, Owner.GetModelContext().CurrentHours());
					NotifyChange(StateInstance.ChangeKind.None, 0);
				}
			}
		}

		public double Slope
		{
			get
			{
				return StoredValue.GetCurrentValue();
			}
		}

		public double StartTime
		{
			get
			{
				return StoredValue.GetInitialValue();
			}
		}

		public double EndTime
		{
			get
			{
				return StoredValue.GetThreshold();
			}
		}

		public double ChangeTime
		{
			get
			{
				return StoredValue.GetBaseValue();
			}
		}

		public double Rate
		{
			get
			{
				return StoredValue.AmountAtThreshold(Owner.GetModelContext().CurrentHours());
			}
		}

		public override double GetTimeUntilCross(int index, double threshold, CrossDirection direction)
		{
			if (index == -1)
			{
				// Only the ramped value at index -1 has a crossing time; every other index returns
				// -1.0.
				return StoredValue.TimeToCross(threshold, direction, Owner.GetModelContext().CurrentHours());
			}
			return -1.0;
		}

		public void ResetSegment(double y, double z)
		{
			// The new segment starts now, carrying the value reached at this moment and the old
			// slope.
			StoredValue = new RampValue(y, z, Owner.GetModelContext().CurrentHours(), StoredValue.ValueAt(Owner.GetModelContext().CurrentHours()), StoredValue.GetSlope());
			NotifyChange(StateInstance.ChangeKind.None, -1);
		}

		/// <summary>
		/// Same as the StartValue setter, but no change notice is sent.
		/// </summary>
		public void SetStartValueQuietly(double y)
		{
			if (y != StoredValue.GetSlope())
			{
				StoredValue.ShiftSegment(y, Owner.GetModelContext().CurrentHours());
			}
		}

		public void SetValueAtNow(double y)
		{
			var num = Owner.GetModelContext().CurrentHours();
			if (y != StoredValue.ValueAt(num))
			{
				StoredValue.Advance(y, num);
			}
		}

		/// <summary>
		/// Here y and z also stand in for the current value and slope.
		/// </summary>
		public void InitializeSegment(double y, double z) => StoredValue = new RampValue(y, z, Owner.GetModelContext().CurrentHours(), y, z);

		/// <summary>
		/// Rebuilds the store from its own fields; only the value is replaced by the one reached
		/// now.
		/// </summary>
		public void FreezeSegment() => StoredValue = new RampValue(StoredValue.GetBaseValue(), StoredValue.GetSlope(), StoredValue.GetThreshold(), StoredValue.ValueAt(Owner.GetModelContext().CurrentHours()), StoredValue.GetSlope());

		/// <summary>
		/// Same as ResetSegment, but no change notice is sent.
		/// </summary>
		public void SetSegment(double y, double z) => StoredValue = new RampValue(y, z, Owner.GetModelContext().CurrentHours(), StoredValue.ValueAt(Owner.GetModelContext().CurrentHours()), StoredValue.GetSlope());

		internal override ValueState GetStateSnapshot(int index)
		{
			switch (index)
			{
				case -1:
					return new ValueState(Owner.GetModelContext().CurrentHours(), StoredValue.ValueAt(Owner.GetModelContext().CurrentHours()), StoredValue.GetCurrentValue(), StoredValue.GetSlope(), 0.0, false);
				case 0:
					return new ValueState(Owner.GetModelContext().CurrentHours(), StoredValue.GetSlope(), StoredValue.GetSlope(), 0.0, 0.0, false);
			}

			return base.GetStateSnapshot(index);
		}

		public override object TableValue(IStatisticsSettings settings)
		{
			return StoredValue.ValueAt(Owner.GetModelContext().CurrentHours());
		}

		public override void SetTableValue(object value, IStatisticsSettings settings)
		{
			StoredValue.Advance((double)value, Owner.GetModelContext().CurrentHours());
		}

		public override bool IsContinuous(int index)
		{
			return index == -1;
		}

		public override bool IsRateParameter(int rateIndex, int parameter)
		{
			// Index -1 takes its rate from parameter 0, which GetRateValue reads through
			// StartValue.
			return rateIndex == -1 && parameter == 0;
		}

		public override double GetRateValue(int rateIndex)
		{
			if (rateIndex == -1)
			{
				return StartValue;
			}

			return base.GetRateValue(rateIndex);
		}

		// The cost and rate last passed on to the parent cost centers (see MarkPropagated).
		private double lastPropagatedCost;
		private double lastPropagatedCostRate;

		/// <summary>
		/// The cost now: the ramped value.
		/// </summary>
		public double GetCost() => Value;

		/// <summary>
		/// The cost rate: the slope of the ramp.
		/// </summary>
		public double GetCostRate() => StartValue;

		public double GetLastPropagatedCost() => lastPropagatedCost;

		public double GetLastPropagatedCostRate() => lastPropagatedCostRate;

		/// <summary>
		/// Takes the current cost and rate as the base of the next change passed on to the
		/// parent cost centers, so an amount is never passed on twice.
		/// </summary>
		public void MarkPropagated()
		{
			lastPropagatedCost = GetCost();
			lastPropagatedCostRate = GetCostRate();
		}

		/// <summary>
		/// Starts a new segment now with the given cost and rate; subscribers get a change notice.
		/// </summary>
		public void SetCostAndRate(double cost, double costRate) => ResetSegment(cost, costRate);

		/// <summary>
		/// Starts the store over with the given cost and rate, without a change notice; the caller
		/// passes the amounts on itself.
		/// </summary>
		public void InitializeCostAndRate(double cost, double costRate) => InitializeSegment(cost, costRate);

		internal override void ResetState()
		{
			// This goes through the Value setter, so the reset advances the store and sends a
			// notice.
			Value = GetStateVariable().EvaluateValue(Owner.DataSourceParent);
		}
	}
}
