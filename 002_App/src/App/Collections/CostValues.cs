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
				return StateStore.ValueAt(Owner.GetModelContext().GetCurrentTime());
			}
			set
			{
				// Index -1 stands for the ramped value itself, as in GetStateSnapshot and
				// IsContinuous.
				StateStore.Advance(value, Owner.GetModelContext().GetCurrentTime());
				NotifyChange(StateInstance.ChangeKind.None, -1);
			}
		}

		public double StartValue
		{
			get
			{
				return StateStore.GetSlope();
			}
			set
			{
				// An equal value is skipped, so the segment is not shifted and no change notice
				// goes out.
				if (value != StateStore.GetSlope())
				{
					StateStore.ShiftSegment(value, Owner.GetModelContext().GetCurrentTime());
					NotifyChange(StateInstance.ChangeKind.None, 0);
				}
			}
		}

		public double Slope
		{
			get
			{
				return StateStore.GetCurrentValue();
			}
		}

		public double StartTime
		{
			get
			{
				return StateStore.GetInitialValue();
			}
		}

		public double EndTime
		{
			get
			{
				return StateStore.GetThreshold();
			}
		}

		public double ChangeTime
		{
			get
			{
				return StateStore.GetBaseValue();
			}
		}

		public double Rate
		{
			get
			{
				return StateStore.AmountAtThreshold(Owner.GetModelContext().GetCurrentTime());
			}
		}

		public override double GetTimeUntilCross(int index, double threshold, CrossDirection direction)
		{
			if (index == -1)
			{
				// Only the ramped value at index -1 has a crossing time; every other index returns
				// -1.0.
				return StateStore.TimeToCross(threshold, direction, Owner.GetModelContext().GetCurrentTime());
			}
			return -1.0;
		}

		public void ResetSegment(double y, double z)
		{
			// The new segment starts now, carrying the value reached at this moment and the old
			// slope.
			StateStore = new RampValue(y, z, Owner.GetModelContext().GetCurrentTime(), StateStore.ValueAt(Owner.GetModelContext().GetCurrentTime()), StateStore.GetSlope());
			NotifyChange(StateInstance.ChangeKind.None, -1);
		}

		/// <summary>
		/// Same as the StartValue setter, but no change notice is sent.
		/// </summary>
		public void SetStartValueQuietly(double y)
		{
			if (y != StateStore.GetSlope())
			{
				StateStore.ShiftSegment(y, Owner.GetModelContext().GetCurrentTime());
			}
		}

		public void SetValueAtNow(double y)
		{
			var num = Owner.GetModelContext().GetCurrentTime();
			if (y != StateStore.ValueAt(num))
			{
				StateStore.Advance(y, num);
			}
		}

		/// <summary>
		/// Here y and z also stand in for the current value and slope.
		/// </summary>
		public void InitializeSegment(double y, double z) => StateStore = new RampValue(y, z, Owner.GetModelContext().GetCurrentTime(), y, z);

		/// <summary>
		/// Rebuilds the store from its own fields; only the value is replaced by the one reached
		/// now.
		/// </summary>
		public void FreezeSegment() => StateStore = new RampValue(StateStore.GetBaseValue(), StateStore.GetSlope(), StateStore.GetThreshold(), StateStore.ValueAt(Owner.GetModelContext().GetCurrentTime()), StateStore.GetSlope());

		/// <summary>
		/// Same as ResetSegment, but no change notice is sent.
		/// </summary>
		public void SetSegment(double y, double z) => StateStore = new RampValue(y, z, Owner.GetModelContext().GetCurrentTime(), StateStore.ValueAt(Owner.GetModelContext().GetCurrentTime()), StateStore.GetSlope());

		internal override ValueState GetStateSnapshot(int index)
		{
			switch (index)
			{
				case -1:
					return new ValueState(Owner.GetModelContext().GetCurrentTime(), StateStore.ValueAt(Owner.GetModelContext().GetCurrentTime()), StateStore.GetCurrentValue(), StateStore.GetSlope(), 0.0, false);
				case 0:
					return new ValueState(Owner.GetModelContext().GetCurrentTime(), StateStore.GetSlope(), StateStore.GetSlope(), 0.0, 0.0, false);
			}

			return base.GetStateSnapshot(index);
		}

		public override object TableValue(IStatisticsSettings settings)
		{
			return StateStore.ValueAt(Owner.GetModelContext().GetCurrentTime());
		}

		public override void SetTableValue(object value, IStatisticsSettings settings)
		{
			StateStore.Advance((double)value, Owner.GetModelContext().GetCurrentTime());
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

		internal override void ResetState()
		{
			// This goes through the Value setter, so the reset advances the store and sends a
			// notice.
			Value = GetStateVariable().EvaluateValue(Owner.DataSourceParent);
		}
	}
}
