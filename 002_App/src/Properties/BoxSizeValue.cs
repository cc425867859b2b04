using Dorvetec;
using System.Diagnostics.CodeAnalysis;

namespace Properties
{
	/// <summary>
	/// Runtime size state. Each setter tells the run space the new size before storing it, then
	/// raises the change notification.
	/// </summary>
	internal class BoxSizeValue : AllocationModel.ExpressionParameterBase<BoxSize, BoxSizeConverter>
	{
		public BoxSizeValue(Bindings.StateVariable2 variable, LogExpressions.ElementRunSpace runSpace) : base(variable, runSpace)
		{
			this.InitializeValue();
		}

		public void UpdateFrom(Schedules.ResizeInfo info)
		{
			this.SetSize(info.Length, info.Width, info.Height);
		}

		public void SetSize(double length, double width, double height)
		{
			this.Owner.GetModelContext().CurrentHours();
			// Setting the same size is a no-op and raises no notifications.
			if (this.CurrentValue.GetLength() != length || this.CurrentValue.GetWidth() != width || this.CurrentValue.GetHeight() != height)
			{
				this.NotifySizeChanging(length, width, height);
				this.CurrentValue.SetLength(length);
				this.CurrentValue.SetWidth(width);
				this.CurrentValue.SetHeight(height);
				this.NotifyChange(Bindings.StateInstance.ChangeKind.None, -1);
			}
		}

		public double Length()
		{
			return this.CurrentValue.GetLength();
		}

		public void SetLength(double value)
		{
			this.Owner.GetModelContext().CurrentHours();
			if (value != this.CurrentValue.GetLength())
			{
				this.NotifySizeChanging(value, this.CurrentValue.GetWidth(), this.CurrentValue.GetHeight());
				this.CurrentValue.SetLength(value);
				this.NotifyChange(Bindings.StateInstance.ChangeKind.None, -1);
			}
		}

		public double Width()
		{
			return this.CurrentValue.GetWidth();
		}

		public void SetWidth(double value)
		{
			this.Owner.GetModelContext().CurrentHours();
			if (value != this.CurrentValue.GetWidth())
			{
				this.NotifySizeChanging(this.CurrentValue.GetLength(), value, this.CurrentValue.GetHeight());
				this.CurrentValue.SetWidth(value);
				this.NotifyChange(Bindings.StateInstance.ChangeKind.None, -1);
			}
		}

		public double Height()
		{
			return this.CurrentValue.GetHeight();
		}

		public void SetHeight(double value)
		{
			this.Owner.GetModelContext().CurrentHours();
			if (value != this.CurrentValue.GetHeight())
			{
				this.NotifySizeChanging(this.CurrentValue.GetLength(), this.CurrentValue.GetWidth(), value);
				this.CurrentValue.SetHeight(value);
				this.NotifyChange(Bindings.StateInstance.ChangeKind.None, -1);
			}
		}

		public double Volume()
		{
			return this.CurrentValue.GetVolume();
		}

		public override object TableValue(Descriptors.IStatisticsSettings settings)
		{
			return this.CurrentValue.GetVolume();
		}

		public override void SetTableValue(object value, Descriptors.IStatisticsSettings settings)
		{
			// A table value is taken as a volume and only height changes. This bypasses the change
			// notifications the other setters raise.
			this.CurrentValue.SetVolume((double)value);
		}

		private void NotifySizeChanging(double length, double width, double height)
		{
			Storage.ObjectRunSpace runSpace = this.GetRunSpace() as Storage.ObjectRunSpace;
			if (runSpace != null)
			{
				runSpace.NotifySizeChanging(length, width, height);
			}
		}

		/// <summary>
		/// A ChangeKind.None change, which is what the setters raise, also passes the new size to
		/// the run space.
		/// </summary>
		protected override void NotifyRunSpaceSubscribersOfChangeCore(Bindings.StateInstance.ChangeKind kind, int index, Bindings.StateInstance.NotificationScope scope)
		{
			if (kind == Bindings.StateInstance.ChangeKind.None)
			{
				(this.GetRunSpace() as Storage.ObjectRunSpace).NotifySizeChanged(this);
			}
			base.NotifyRunSpaceSubscribersOfChangeCore(kind, index, scope);
		}
	}
}
