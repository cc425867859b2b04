/*
 * Accumulates statistics for a QueueState's queue over a window that begins at Reset: minimum,
 * maximum and time-weighted average length, and minimum, maximum and average wait and cost per
 * departure, with time read in model hours. Length is integrated piecewise, so each Record call
 * adds the length that held since the previous change times that interval. Callers must invoke the
 * Record methods after the queue itself has changed, as their Count adjustments assume.
 */
#nullable disable
using App.Experiments;
using Definitions;

namespace Routing
{
	internal class QueueStatistics<T> where T : class
	{
		private readonly QueueState<T> queueState;

		private double windowStart;

		private double minLength;

		private double maxLength;

		private double minWait;

		private double maxWait;

		private double minCost;

		private double maxCost;

		private double departures;

		private double lengthTimeIntegral;

		private double lastChangeTime;

		private double totalWait;

		private double totalCost;

		public QueueStatistics(QueueState<T> state)
		{
			queueState = state;
		}

		/// <summary>
		/// Min and max length start at the current length, while the wait and cost extremes stay
		/// NaN until the first departure.
		/// </summary>
		internal void Reset()
		{
			departures = 0d;
			SetMinLength(queueState.GetItemQueue().Count());
			SetMaxLength(queueState.GetItemQueue().Count());
			lengthTimeIntegral = 0d;
			lastChangeTime = Now();
			SetMinWait(double.NaN);
			SetMaxWait(double.NaN);
			totalWait = 0d;
			SetMinCost(double.NaN);
			SetMaxCost(double.NaN);
			totalCost = 0d;
			SetWindowStart(Now());
		}

		public double WindowStart()
		{
			return windowStart;
		}

		private void SetWindowStart(double value)
		{
			windowStart = value;
		}

		public double MinLength()
		{
			return minLength;
		}

		private void SetMinLength(double value)
		{
			minLength = value;
		}

		public double MaxLength()
		{
			return maxLength;
		}

		private void SetMaxLength(double value)
		{
			maxLength = value;
		}

		/// <summary>
		/// Adds the current length over the time since the last change. For example, a reset at 0
		/// with an empty queue, one arrival at 2 and a query at 5 give (0 + 1×3)/5 = 0.6.
		/// </summary>
		public double AverageLength()
		{
			double elapsed = Now() - WindowStart();
			// A window of zero length has no area yet, so the current length is returned.
			if (elapsed <= 0d)
			{
				return queueState.GetItemQueue().Count();
			}
			double sinceLastChange = Now() - lastChangeTime;
			return (lengthTimeIntegral + queueState.GetItemQueue().Count() * sinceLastChange) / elapsed;
		}

		public double MinWait()
		{
			return minWait;
		}

		private void SetMinWait(double value)
		{
			minWait = value;
		}

		public double MaxWait()
		{
			return maxWait;
		}

		private void SetMaxWait(double value)
		{
			maxWait = value;
		}

		public double AverageWait()
		{
			if (departures > 0d)
			{
				return totalWait / departures;
			}
			// 0.0/0.0 is NaN, which is returned while no departures have been counted.
			return 0.0 / 0.0;
		}

		public double MinCost()
		{
			return minCost;
		}

		private void SetMinCost(double value)
		{
			minCost = value;
		}

		public double MaxCost()
		{
			return maxCost;
		}

		private void SetMaxCost(double value)
		{
			maxCost = value;
		}

		public double AverageCost()
		{
			if (departures > 0d)
			{
				return totalCost / departures;
			}
			return 0.0 / 0.0;
		}

		/// <summary>
		/// Expects the new entry to be in the queue already, so the length before the change is
		/// Count-1; only the maximum can grow here.
		/// </summary>
		internal void RecordRemoval(QueueEntry<T> entry)
		{
			lengthTimeIntegral += (queueState.GetItemQueue().Count() - 1) * (Now() - lastChangeTime);
			lastChangeTime = Now();
			if (queueState.GetItemQueue().Count() > MaxLength())
			{
				SetMaxLength(queueState.GetItemQueue().Count());
			}
		}

		/// <summary>
		/// Expects the entry to be removed already, so the previous length is Count+1; the wait is
		/// the time since the entry's stored entry time.
		/// </summary>
		internal void RecordDeparture(QueueEntry<T> entry)
		{
			departures += 1d;
			lengthTimeIntegral += (queueState.GetItemQueue().Count() + 1) * (Now() - lastChangeTime);
			lastChangeTime = Now();
			if (queueState.GetItemQueue().Count() < MinLength())
			{
				SetMinLength(queueState.GetItemQueue().Count());
			}
			double wait = Now() - entry.GetEntryTime();
			totalWait += wait;
			double cost = entry.CostValue;
			totalCost += cost;
			// The first departure seeds all four extremes, because they start as NaN and
			// comparisons with NaN are always false.
			if (departures == 1d)
			{
				SetMinWait(wait);
				SetMaxWait(wait);
				SetMinCost(cost);
				SetMaxCost(cost);
			}
			else
			{
				if (MaxWait() < wait)
				{
					SetMaxWait(wait);
				}
				if (MinWait() > wait)
				{
					SetMinWait(wait);
				}
				if (MaxCost() < cost)
				{
					SetMaxCost(cost);
				}
				if (MinCost() > cost)
				{
					SetMinCost(cost);
				}
			}
		}

		/// <summary>
		/// Handles an item that passes straight through: the length over the past interval is
		/// unchanged, the maximum counts the momentary extra item, and the wait and cost are zero.
		/// </summary>
		internal void RecordImmediateDeparture()
		{
			departures += 1d;
			lengthTimeIntegral += queueState.GetItemQueue().Count() * (Now() - lastChangeTime);
			lastChangeTime = Now();
			if (queueState.GetItemQueue().Count() + 1 > MaxLength())
			{
				SetMaxLength(queueState.GetItemQueue().Count() + 1);
			}
			if (departures == 1d)
			{
				SetMinWait(0d);
				SetMaxWait(0d);
				SetMinCost(0d);
				SetMaxCost(0d);
			}
			else
			{
				if (MinWait() > 0d)
				{
					SetMinWait(0d);
				}
				if (MinCost() > 0d)
				{
					SetMinCost(0d);
				}
			}
		}

		private double Now()
		{
			return queueState.GetRunSpace().GetModelContext().CurrentHours();
		}
	}
}
