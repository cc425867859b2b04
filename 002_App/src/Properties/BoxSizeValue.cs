/*
 * Holds a box size as a run-time state value and keeps the object run space told of each change.
 * Each setter compares the new values with the stored size and announces them through
 * NotifySizeChanging before writing them. It then raises a change of kind None, which the override
 * turns into NotifySizeChanged ahead of the base notification. The table value is the volume, and
 * setting it recomputes only the height.
 */
using Dorvetec;
using System.Diagnostics.CodeAnalysis;

namespace Properties
{
	internal class BoxSizeValue : AllocationModel.ExpressionParameterBase<BoxSize, BoxSizeConverter>
	{
		public BoxSizeValue(Bindings.StateVariable2 variable, LogExpressions.ElementRunSpace runSpace) : base(variable, runSpace)
		{
			this.InitializeValue();
		}

		/// <summary>
		/// The size starts as the length, width and height the state variable gives, so it holds
		/// before the state is first initialized.
		/// </summary>
		private void InitializeValue()
		{
			// The owner serves as the run space when it is an object run space; otherwise its
			// parent run space is passed.
			this.StoredValue = DefaultElement.GetInitialValue(this, (this.Owner as Storage.ObjectRunSpace) ?? this.Owner.ParentRunSpace);
		}

		/// <summary>
		/// The resize info's depth becomes the length.
		/// </summary>
		public void UpdateFrom(Schedules.ResizeInfo info)
		{
			this.SetSize(info.Depth, info.Width, info.Height);
		}

		public void SetSize(double length, double width, double height)
		{
			this.Owner.GetModelContext().CurrentHours();
			// Nothing is announced when all three dimensions already match, so an unchanged resize
			// raises no events.
			if (this.StoredValue.GetLength() != length || this.StoredValue.GetWidth() != width || this.StoredValue.GetHeight() != height)
			{
				// The run space hears the new size while the stored value still holds the old one.
				this.NotifySizeChanging(length, width, height);
				this.StoredValue.SetLength(length);
				this.StoredValue.SetWidth(width);
				this.StoredValue.SetHeight(height);
				this.NotifyChange(Bindings.StateInstance.ChangeKind.None, -1);
			}
		}

		public double Length()
		{
			return this.StoredValue.GetLength();
		}

		/// <summary>
		/// The single-dimension setters pass the current values of the other two dimensions, so the
		/// announced size is always the complete new box.
		/// </summary>
		public void SetLength(double value)
		{
			this.Owner.GetModelContext().CurrentHours();
			if (value != this.StoredValue.GetLength())
			{
				this.NotifySizeChanging(value, this.StoredValue.GetWidth(), this.StoredValue.GetHeight());
				this.StoredValue.SetLength(value);
				this.NotifyChange(Bindings.StateInstance.ChangeKind.None, -1);
			}
		}

		public double Width()
		{
			return this.StoredValue.GetWidth();
		}

		public void SetWidth(double value)
		{
			this.Owner.GetModelContext().CurrentHours();
			if (value != this.StoredValue.GetWidth())
			{
				this.NotifySizeChanging(this.StoredValue.GetLength(), value, this.StoredValue.GetHeight());
				this.StoredValue.SetWidth(value);
				this.NotifyChange(Bindings.StateInstance.ChangeKind.None, -1);
			}
		}

		public double Height()
		{
			return this.StoredValue.GetHeight();
		}

		public void SetHeight(double value)
		{
			this.Owner.GetModelContext().CurrentHours();
			if (value != this.StoredValue.GetHeight())
			{
				this.NotifySizeChanging(this.StoredValue.GetLength(), this.StoredValue.GetWidth(), value);
				this.StoredValue.SetHeight(value);
				this.NotifyChange(Bindings.StateInstance.ChangeKind.None, -1);
			}
		}

		public double Volume()
		{
			return this.StoredValue.GetVolume();
		}

		public override object TableValue(Descriptors.IStatisticsSettings settings)
		{
			return this.StoredValue.GetVolume();
		}

		/// <summary>
		/// Goes through BoxSize.SetVolume and raises no change notification here, unlike the
		/// setters above.
		/// </summary>
		public override void SetTableValue(object value, Descriptors.IStatisticsSettings settings)
		{
			this.StoredValue.SetVolume((double)value);
		}

		/// <summary>
		/// Does nothing when the run space is not an object run space.
		/// </summary>
		private void NotifySizeChanging(double length, double width, double height)
		{
			Storage.ObjectRunSpace runSpace = this.GetRunSpace() as Storage.ObjectRunSpace;
			if (runSpace != null)
			{
				runSpace.NotifySizeChanging(length, width, height);
			}
		}

		/// <summary>
		/// Only kind None, the kind the setters raise, triggers NotifySizeChanged. Every kind still
		/// reaches the base notification afterward.
		/// </summary>
		protected override void NotifyRunSpaceSubscribersOfChangeCore(Bindings.StateInstance.ChangeKind kind, int index, Bindings.StateInstance.NotificationScope scope)
		{
			if (kind == Bindings.StateInstance.ChangeKind.None)
			{
				(this.GetRunSpace() as Storage.ObjectRunSpace)?.NotifySizeChanged(this);
			}
			base.NotifyRunSpaceSubscribersOfChangeCore(kind, index, scope);
		}
	}
}
