/*
 * Measures how far the statistic's evaluated expression has moved since the last MarkPrevious.
 * Reset clears the mark to NaN and stores the model clock as RecordedValue. MarkPrevious stores
 * the current expression result, and ChangeSinceLast subtracts it from a fresh evaluation.
 */
using App.Inventory;


namespace Steps2
{
	internal class TimeSinceLastRecord
	{
		public TimeSinceLastRecord(OutputStatisticRunSpace statistic)
		{
			this.statistic = statistic;
		}

		internal void Reset()
		{
			this.SetPreviousValue(double.NaN);
			this.SetRecordedValue(this.ClockTime());
		}

		public double RecordedValue()
		{
			return this.recordedValue;
		}

		private void SetRecordedValue(double value)
		{
			this.recordedValue = value;
		}

		internal void MarkPrevious()
		{
			this.SetPreviousValue(this.statistic.EvaluateExpression());
		}

		public double PreviousValue()
		{
			return this.previousValue;
		}

		private void SetPreviousValue(double value)
		{
			this.previousValue = value;
		}

		public double CurrentTime()
		{
			return this.statistic.EvaluateExpression();
		}

		/// <summary>
		/// NaN until MarkPrevious runs after a Reset.
		/// </summary>
		public double ChangeSinceLast()
		{
			return this.CurrentTime() - this.PreviousValue();
		}

		private double ClockTime()
		{
			return this.statistic.GetModelContext().CurrentHours();
		}

		private readonly OutputStatisticRunSpace statistic;

		private double recordedValue;

		private double previousValue;
	}

}
