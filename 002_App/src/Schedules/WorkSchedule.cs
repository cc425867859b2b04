/*
 * Inverts a numeric function over a fixed interval and carries the schedule data and interval
 * types that surround it. InverseFunctionSolver first clamps the target to the interval ends. It
 * then looks the target up in a lazily built table of 102 sampled points to get an exact hit or a
 * narrow bracket. Only if there is no exact hit does it run a bracketed root search on f(x) -
 * target. ScheduleDataSet groups the schedule, day-pattern and exception collections and reads and
 * writes them as XML in a fixed order. OverlapResolver sorts generic intervals and splits or trims
 * them so that neighbours stop overlapping.
 */
namespace Schedules
{
	/// <summary>
	/// The cache lookup and the clamping in Solve both treat function values as rising with x, so
	/// the function is expected to be increasing between the bounds.
	/// </summary>
	internal class InverseFunctionSolver
	{
		private const int SampleCount = 100;

		private readonly System.Func<double, double> _function;

		private readonly double _lower;

		private readonly double _upper;

		private readonly double _tolerance;

		private readonly double _fLower;

		private readonly double _fUpper;

		/// <summary>
		/// Null until the first lookup. Entry 0 holds the lower bound, entry 101 holds the upper
		/// bound, and entries 1 to 100 hold the evenly spaced samples.
		/// </summary>
		private InverseFunctionSolver.CachePoint[] _fValues;

		public InverseFunctionSolver(System.Func<double, double> function, double lower, double upper, double tolerance = 1e-05)
		{
			_function = function;
			_lower = lower;
			_upper = upper;
			_tolerance = tolerance;
			// Both end values are evaluated once here, because Solve compares every target against
			// them before doing any other work.
			_fLower = _function.Invoke(_lower);
			_fUpper = _function.Invoke(_upper);
		}

		[System.Diagnostics.CodeAnalysis.MemberNotNull("_fValues")]
		private void BuildCache()
		{
			// The two extra slots beyond SampleCount hold the endpoints, so BinarySearch can
			// bracket any target that lies between _fLower and _fUpper.
			_fValues = new InverseFunctionSolver.CachePoint[102];

			double range;
			InverseFunctionSolver.CachePoint point = default(InverseFunctionSolver.CachePoint);
			point.X = _lower;
			point.FunctionValue = _fLower;
			_fValues[0] = point;
			point = default(InverseFunctionSolver.CachePoint);
			point.X = _upper;
			point.FunctionValue = _fUpper;
			_fValues[101] = point;
			range = _upper - _lower;
			for (int index = 1; index <= SampleCount; index++)
			{
				// For example, with bounds 0 and 10, index 1 gives x = 0.1 and index 100 gives x =
				// 10.
				double x = _lower + (double)index / SampleCount * range;
				double value = _function.Invoke(x);
				point = default(InverseFunctionSolver.CachePoint);
				point.X = x;
				point.FunctionValue = value;
				_fValues[index] = point;
			}
		}

		/// <summary>
		/// The bracket outputs default to the full interval, so the root search still has valid
		/// bounds if the insertion point falls at an array edge.
		/// </summary>
		private bool TryFindInCache(double target, out double lower, out double upper, out double exact)
		{
			upper = _upper;
			lower = _lower;
			exact = 0d;
			if (_fValues == null)
			{
				this.BuildCache();
			}
			// The probe point carries only a function value, because the comparer orders points by
			// FunctionValue alone.
			int position = System.Array.BinarySearch<InverseFunctionSolver.CachePoint>(_fValues, 0, _fValues.Length, new InverseFunctionSolver.CachePoint
			{
				FunctionValue = target
			}, new InverseFunctionSolver.FunctionValueComparer());
			if (position < 0)
			{
				// The complement of a negative BinarySearch result is the index of the first entry
				// with a larger value. If the target lies between the values at entries 3 and 4,
				// position becomes 4 and the bracket is [X3, X4].
				position = ~position;
				if (position < _fValues.Length)
				{
					upper = _fValues[position].X;
					if (position - 1 >= 0)
					{
						lower = _fValues[position - 1].X;

					}

				}

			}
			else
			{
				if (position >= 0)
				{
					// An exact match in the table means the sampled x is already the inverse, so
					// no root search is needed.
					exact = _fValues[position].X;
					return true;
				}
			}
			return false;
		}

		public double Solve(double value)
		{
			// The residual object captures the target, so FindRoot can search for a zero of f(x) -
			// target instead of a solution of f(x) = target.
			RootResidual residual = new InverseFunctionSolver.RootResidual();
			residual.Owner = this;
			residual.Target = value;

			// Targets at or beyond the end values are clamped to the bounds. This also ensures the
			// cache lookup below only sees targets strictly inside the sampled range.
			if (residual.Target >= _fUpper)
			{
				return _upper;
			}
			if (residual.Target <= _fLower)
			{
				return _lower;
			}
			double lower = _lower;
			double upper = _upper;
			double result = 0d;

			if (this.TryFindInCache(residual.Target, out lower, out upper, out result))
			{
				return result;
			}
			result = InverseFunctionSolver.FindRoot(new System.Func<double, double>(residual.Residual), lower, upper, _tolerance);

			return result;
		}

		/// <summary>
		/// Halves the bracket and keeps the half whose end has the opposite sign from fLow. It
		/// returns the midpoint once the bracket is narrower than tolerance, once the midpoint is
		/// exactly zero, or when maxIterations runs out.
		/// </summary>
		private static double Bisect(System.Func<double, double> function, double lower, double upper, double tolerance, int maxIterations)
		{
			double low = lower;
			double high = upper;

			if (!(low < high))
			{
				throw new System.Exception();
			}
			double fLow = function.Invoke(low);
			double fHigh = function.Invoke(high);

			// Either endpoint order of the sign change is accepted. Equal signs, or a zero at
			// either end, throw.
			if (!(fLow < 0d) || !(fHigh > 0d))
			{
				if (!(fLow > 0d) || !(fHigh < 0d))
				{
					throw new System.Exception();

				}
			}
			double middle = 0d;
			for (int iteration = 0; iteration < maxIterations; iteration++)
			{
				middle = (low + high) / 2d;
				double fMiddle = function.Invoke(middle);
				if (middle == 0d || high - low < tolerance)
				{
					return middle;
				}
				if (fLow * fMiddle >= 0d)
				{
					low = middle;
				}
				else
				{
					high = middle;
				}
			}
			return middle;
		}

		/// <summary>
		/// A Brent-style search. It tries inverse quadratic interpolation or a secant step and
		/// falls back to a midpoint step whenever the interpolated point is out of range or is not
		/// shrinking fast enough. best is always kept as the point with the smaller absolute
		/// residual.
		/// </summary>
		private static double FindRoot(System.Func<double, double> function, double lower, double upper, double tolerance)
		{
			double contrapoint = lower;
			double best = upper;
			double previous = 0d;

			// MaxValue marks the slot as unset. It is read only after an interpolation step, by
			// which time an earlier iteration has filled it.
			double beforePrevious = double.MaxValue;

			double fContrapoint = function.Invoke(contrapoint);
			double fBest = function.Invoke(best);
			double fPrevious = 0d;
			double candidate = 0d;

			double fCandidate = 0d;
			// With no sign change between the ends there is nothing to bracket, so the end with
			// the smaller signed residual is returned.
			if (fContrapoint * fBest >= 0d)
			{
				if (fContrapoint < fBest)
				{
					return contrapoint;
				}
				return best;
			}
			// The two ends are swapped so that best starts as the end with the smaller absolute
			// residual, which is the invariant the loop keeps.
			bool swapStart = System.Math.Abs(fContrapoint) < System.Math.Abs(fBest);
			if (swapStart)
			{
				double swapPoint = contrapoint;
				contrapoint = best;
				best = swapPoint;
				double swapValue = fContrapoint;
				fContrapoint = fBest;
				fBest = swapValue;
			}
			previous = contrapoint;
			fPrevious = fContrapoint;
			bool bisectedLast = true;
			int iterations = 0;
			// The loop stops on an exact zero or when the bracket is no wider than tolerance. The
			// counter below also stops it after 1001 passes.
			while (fBest != 0d && System.Math.Abs(contrapoint - best) > tolerance)
			{
				if (fContrapoint != fPrevious && fBest != fPrevious)
				{
					// This is the Lagrange form of inverse quadratic interpolation through the
					// three (f, x) pairs. It is only used when all three function values differ,
					// so no denominator is zero.
					candidate = contrapoint * fBest * fPrevious / (fContrapoint - fBest) / (fContrapoint - fPrevious) + best * fContrapoint * fPrevious / (fBest - fContrapoint) / (fBest - fPrevious) + previous * fContrapoint * fBest / (fPrevious - fContrapoint) / (fPrevious - fBest);
				}
				else
				{
					// With two equal function values a parabola through all three points is
					// impossible, so a secant step through contrapoint and best is used instead.
					candidate = best - fBest * (best - contrapoint) / (fBest - fContrapoint);
				}
				double quarterPoint = (3d * contrapoint + best) / 4d;
				// The candidate is rejected unless it lies strictly between the quarter point
				// (three quarters of the way from best toward contrapoint) and best, in whichever
				// direction those two are ordered.
				bool outsideRange = (!(candidate > quarterPoint) || !(candidate < best)) && (!(candidate < quarterPoint) || !(candidate > best));
				bool useBisection;
				if (outsideRange)
				{
					useBisection = true;
				}
				else
				{
					// Interpolation is also refused when its step is not below half of the
					// previous step after a bisection, or half of the step before that after an
					// interpolation. This forces the bracket to keep shrinking.
					useBisection = (bisectedLast && System.Math.Abs(candidate - best) >= System.Math.Abs(best - previous) / 2d);
					if (!useBisection)
					{
						useBisection = (!bisectedLast && System.Math.Abs(candidate - best) >= System.Math.Abs(previous - beforePrevious) / 2d);
					}
				}
				if (useBisection)
				{
					candidate = (contrapoint + best) / 2d;
					bisectedLast = true;
				}
				else
				{
					// If the step being compared is already below tolerance, interpolation can no
					// longer make useful progress, so a midpoint step is taken instead.
					bool lastStepTooSmall = bisectedLast && System.Math.Abs(best - previous) < tolerance;
					if (lastStepTooSmall)
					{
						candidate = (contrapoint + best) / 2d;
						bisectedLast = true;
					}
					else
					{
						bool earlierStepTooSmall = !bisectedLast && System.Math.Abs(previous - beforePrevious) < tolerance;
						if (earlierStepTooSmall)
						{
							candidate = (contrapoint + best) / 2d;
							bisectedLast = true;
						}
						else
						{
							bisectedLast = false;
						}
					}
				}
				fCandidate = function.Invoke(candidate);
				beforePrevious = previous;
				previous = best;
				fPrevious = fBest;
				// Whichever end keeps the opposite sign from fCandidate stays as a bound, so the
				// root always remains bracketed between contrapoint and best.
				bool signChange = fContrapoint * fCandidate < 0d;
				if (signChange)
				{
					best = candidate;
					fBest = fCandidate;
				}
				else
				{
					contrapoint = candidate;
					fContrapoint = fCandidate;
				}
				bool swapPoints = System.Math.Abs(fContrapoint) < System.Math.Abs(fBest);
				if (swapPoints)
				{
					double swapPoint = contrapoint;
					contrapoint = best;
					best = swapPoint;
					double swapValue = fContrapoint;
					fContrapoint = fBest;
					fBest = swapValue;
				}
				iterations++;
				bool tooManyIterations = iterations > 1000;
				if (tooManyIterations)
				{
					break;
				}
			}
			return best;
		}

		/// <summary>
		/// A sampled pair of an input x and its function value. It is a struct so the table is one
		/// contiguous array.
		/// </summary>
		private struct CachePoint
		{
			public double X;

			public double FunctionValue;

			public override string ToString()
			{
				return string.Format("X:{0},F(x):{1}", X, FunctionValue);
			}

		}

		private class FunctionValueComparer : System.Collections.Generic.IComparer<InverseFunctionSolver.CachePoint>
		{
			public int Compare(InverseFunctionSolver.CachePoint left, InverseFunctionSolver.CachePoint right)
			{
				return left.FunctionValue.CompareTo(right.FunctionValue);
			}

		}

		/// <summary>
		/// Binds the solver and a target, so its Residual method can be passed as a plain delegate
		/// to FindRoot.
		/// </summary>
		private sealed class RootResidual
		{
			public InverseFunctionSolver Owner;

			public double Target;

			internal double Residual(double x)
			{
				return Owner._function.Invoke(x) - Target;
			}

		}


	}
}
namespace Schedules
{
	internal partial class ScheduleDataSet
	{
		/// <summary>
		/// All three collections are built from the same definition in the constructor and are
		/// never replaced afterwards.
		/// </summary>
		private readonly Calendars.ScheduleCollection schedules;

		private readonly DayPatternList days;

		private readonly TableScheduleList exceptions;

		public ScheduleDataSet(Storage.ObjectDefinition definition)
		{
			schedules = new Calendars.ScheduleCollection(definition);
			days = new DayPatternList(definition, null);
			exceptions = new TableScheduleList(definition);
		}

		/// <summary>
		/// Calling this constructor always throws, so every instance has to come through the
		/// definition-based constructor.
		/// </summary>
		private ScheduleDataSet()
		{
			throw new System.InvalidOperationException();
		}

		public Calendars.ScheduleCollection GetSchedules()
		{
			return schedules;
		}

		public DayPatternList GetDays()
		{
			return days;
		}

		public TableScheduleList GetExceptions()
		{
			return exceptions;
		}

		internal void AddStandardSchedules()
		{
			// Builds a day pattern with two work periods, 8 to 12 and 13 to 17, each with the
			// value "1". The one-hour gap between them is left out of the pattern.
			Calendars.DayPattern2 standardDay = this.GetDays().AddNew();
			standardDay.Name = "StandardDay";
			standardDay.Description = "Standard 8-5 Work Day";
			Calendars.WorkPeriod morning = standardDay.WorkPeriods.AddNew();
			morning.EndTime = new System.DateTime(1, 1, 1, 12, 0, 0);
			morning.StartTime = new System.DateTime(1, 1, 1, 8, 0, 0);
			morning.Value = "1";
			Calendars.WorkPeriod afternoon = standardDay.WorkPeriods.AddNew();
			afternoon.EndTime = new System.DateTime(1, 1, 1, 17, 0, 0);
			afternoon.StartTime = new System.DateTime(1, 1, 1, 13, 0, 0);
			afternoon.Value = "1";
			Experimentation.WorkSchedule standardWeek = this.GetSchedules().AddNew();
			standardWeek.Name = "StandardWeek";
			standardWeek.Description = "Standard Work Week Schedule";
			standardWeek.StartDate = new System.DateTime(2011, 1, 3);
			// The cycle is seven days long, but only entries 0 to 4 are given the standard day.
			// Entries 5 and 6 keep whatever DayPatterns already held.
			standardWeek.Days = 7;
			for (int i = 0; i < 5; i++)
			{
				standardWeek.DayPatterns[i] = new DayPatternReference(standardDay.ParentDefinition, standardDay);
			}
		}

		internal void WriteXml(System.Xml.XmlWriter writer)
		{
			// The three collections are written in the same order in which ReadXml tries them.
			this.GetSchedules().WriteSchedules(writer);
			this.GetDays().WriteXml(writer);
			this.GetExceptions().WriteXml(writer);
		}

		/// <summary>
		/// Each collection tries to consume the current element in turn, and the first one that
		/// accepts it ends the chain. It returns false when none of them recognises the element.
		/// </summary>
		internal bool ReadXml(System.Xml.XmlReader reader, Xml.XmlReadContext context, Storage.ObjectDefinition definition)
		{
			if (this.GetSchedules().ReadSchedules(reader, context, definition))
			{
				return true;
			}
			if (this.GetDays().ReadXml(reader, context, definition))
			{
				return true;
			}
			if (exceptions.ReadXml(reader, context, definition))
			{
				return true;
			}
			return false;
		}

	}

	/// <summary>
	/// A dated span with a value at each end and a priority that defaults to 0.
	/// </summary>
	internal struct DateInterval
	{
		private readonly System.DateTime _start;

		private readonly System.DateTime _end;

		private readonly double _startValue;

		private readonly double _endValue;

		private readonly int _priority;

		public DateInterval(System.DateTime start, System.DateTime end, double startValue, double endValue, int priority = 0)
		{
			_start = start;
			_end = end;
			_startValue = startValue;
			_endValue = endValue;
			_priority = priority;
		}

		public readonly System.DateTime Start()
		{
			return _start;
		}

		public readonly System.DateTime End()
		{
			return _end;
		}

		public readonly double StartValue()
		{
			return _startValue;
		}

		public readonly double EndValue()
		{
			return _endValue;
		}

		public readonly int Priority()
		{
			return _priority;
		}

	}
	/// <summary>
	/// The same shape as DateInterval, but its bounds are offsets of type TimeSpan rather than
	/// dates.
	/// </summary>
	internal struct TimeInterval
	{
		private readonly System.TimeSpan _start;

		private readonly System.TimeSpan _end;

		private readonly double _startValue;

		private readonly double _endValue;

		private readonly int _priority;

		public TimeInterval(System.TimeSpan start, System.TimeSpan end, double startValue, double endValue, int priority = 0)
		{
			_start = start;
			_end = end;
			_startValue = startValue;
			_endValue = endValue;
			_priority = priority;
		}

		public readonly System.TimeSpan Start()
		{
			return _start;
		}

		public readonly System.TimeSpan End()
		{
			return _end;
		}

		public readonly double StartValue()
		{
			return _startValue;
		}

		public readonly double EndValue()
		{
			return _endValue;
		}

		public readonly int Priority()
		{
			return _priority;
		}

	}
}
namespace Calendars
{
	internal abstract class CalendarDefinition : Expressions2.IAutoCompleteProvider
	{
		public abstract string GetName();

		public abstract System.DateTime GetStartDate(ExecutionContext tokenRunSpace, Storage.ObjectRunSpace objectRunSpace);

		public abstract System.TimeSpan GetCycleLength(ExecutionContext tokenRunSpace, Storage.ObjectRunSpace objectRunSpace);

		public abstract System.Collections.Generic.IEnumerable<Schedules.DayPatternReference> GetDayPatternReferences();

		public abstract System.Collections.Generic.IEnumerable<WorkDayException> GetWorkDayExceptions(ExecutionContext tokenRunSpace, Storage.ObjectRunSpace objectRunSpace);

		public abstract System.Collections.Generic.IEnumerable<Schedules.IIntervalValue> GetWorkPeriodExceptions(ExecutionContext tokenRunSpace, Storage.ObjectRunSpace objectRunSpace);

		public abstract Schedules.DateInterval[] GetNonOverlappingWorkPeriods(ExecutionContext tokenRunSpace, Storage.ObjectRunSpace objectRunSpace);

		public abstract Schedules.TimeInterval[] GetNonOverlappingWorkCyclePeriods(ExecutionContext tokenRunSpace, Storage.ObjectRunSpace objectRunSpace);

		public abstract bool IsStatic
		{
			get;
		}

		public abstract Storage.ObjectDefinition Parent
		{
			get;
		}

		/// <summary>
		/// When table choices are requested nothing is added. Otherwise the eight schedule
		/// functions are offered with argument hints.
		/// </summary>
		public void GetAutoCompleteChoices(System.Collections.Generic.List<Expressions2.AutoCompleteChoice> choices, Expressions2.AutoCompleteOptions options, Storage.ObjectDefinition context)
		{
			if (!options.HasFlag(Expressions2.AutoCompleteOptions.IncludeTables))
			{
				AddFunctionChoice(choices, Expressions2.ReferenceNames.NameKeyword, Localization.ResourceStrings.DescriptionForScheduleFunctionName);
				AddFunctionChoice(choices, Expressions2.ReferenceNames.ValueKeyword + "( dateTime )", Localization.ResourceStrings.DescriptionForScheduleFunctionValue);
				AddFunctionChoice(choices, Expressions2.ReferenceNames.NextValueKeyword + "( dateTime )", Localization.ResourceStrings.DescriptionForScheduleFunctionNextValue);
				AddFunctionChoice(choices, Expressions2.ReferenceNames.TimeOfNextValueKeyword + "( dateTime )", Localization.ResourceStrings.DescriptionForScheduleFunctionTimeOfNextValue);
				AddFunctionChoice(choices, Expressions2.ReferenceNames.TimeUntilNextValueKeyword + "( dateTime )", Localization.ResourceStrings.DescriptionForScheduleFunctionTimeUntilNextValue);
				AddFunctionChoice(choices, Expressions2.ReferenceNames.AverageValueKeyword + "( fromDateTime, toDateTime )", Localization.ResourceStrings.DescriptionForScheduleFunctionAverageValue);
				AddFunctionChoice(choices, Expressions2.ReferenceNames.MinimumValueKeyword + "( fromDateTime, toDateTime )", Localization.ResourceStrings.DescriptionForScheduleFunctionMinimumValue);
				AddFunctionChoice(choices, Expressions2.ReferenceNames.MaximumValueKeyword + "( fromDateTime, toDateTime )", Localization.ResourceStrings.DescriptionForScheduleFunctionMaximumValue);
			}
		}

		private static void AddFunctionChoice(System.Collections.Generic.List<Expressions2.AutoCompleteChoice> choices, string text, string helpText)
		{
			// Every schedule function is marked preferred, so these choices are flagged ahead of
			// the others.
			Expressions2.AutoCompleteChoice choice = new Expressions2.AutoCompleteChoice(text, Dorvetec.AutoCompleteChoiceType.Function, 2, helpText, null);
			choice.SetPreferred(true);
			choices.Add(choice);
		}

		public Expressions2.IAutoCompleteProvider GetAutoCompleteObject(string name, Expressions2.AutoCompleteOptions options, Storage.ObjectDefinition context)
		{
			// Returning null means no name resolves to a nested completion object.
			return null;
		}

	}
}
namespace Schedules
{
	internal abstract class OverlapResolver<TItem, TValue> where TValue : System.IComparable<TValue>
	{
		/// <summary>
		/// Each item is stamped with its current position before sorting. CompareItems uses that
		/// index as the final tie-break, which keeps equal intervals in their original order.
		/// </summary>
		public void SortAndIndex(TItem[] items)
		{
			for (int index = 0; index < items.Length; index++)
			{
				TItem item = items[index];
				// SetIndex returns the item, which allows TItem to be a value type, so the result
				// must be written back into the array.
				item = SetIndex(item, index);
				items[index] = item;
			}
			System.Array.Sort<TItem>(items, new System.Comparison<TItem>(this.CompareItems));
		}

		/// <summary>
		/// Returns a possibly different array, because splitting adds items. Callers must use the
		/// return value rather than the array they passed in.
		/// </summary>
		public TItem[] ResolveOverlaps(TItem[] items)
		{
			while (true)
			{
				System.Collections.Generic.List<TItem> added = new System.Collections.Generic.List<TItem>();
				for (int index = 0; index < items.Length - 1; index++)
				{
					TItem current = items[index];
					TItem next = items[index + 1];
					bool isEmpty = GetStart(current).CompareTo(GetEnd(current)) == 0;
					if (!isEmpty)
					{
						bool startsInside = GetStart(next).CompareTo(GetEnd(current)) < 0;
						if (startsInside)
						{
							// Only an interval lying wholly inside current is handled here. For
							// example, current 0-10 with next 3-5 becomes 0-3 plus a new item 5-10
							// copied from current. Partial overlaps are left for TrimOverlaps.
							bool endsInside = GetEnd(next).CompareTo(GetEnd(current)) < 0;
							if (endsInside)
							{
								items[index] = CreateNewItem(GetStart(current), GetStart(next), current);
								added.Add(CreateNewItem(GetEnd(next), GetEnd(current), current));
							}
						}
					}
				}
				bool nothingAdded = added.Count <= 0;
				if (nothingAdded)
				{
					break;
				}
				// Zero-length pieces are dropped before re-sorting. Another pass follows, because
				// new pieces may overlap later items.
				items = System.Linq.Enumerable.ToArray<TItem>(System.Linq.Enumerable.Where<TItem>(System.Linq.Enumerable.Concat<TItem>(items, added), new System.Func<TItem, bool>(this.HasLength)));
				this.SortAndIndex(items);
			}
			return items;
		}

		/// <summary>
		/// Shortens each item so that it ends where its successor starts. For example, 0-10
		/// followed by 6-12 becomes 0-6, and the change is made in place.
		/// </summary>
		public void TrimOverlaps(TItem[] items)
		{
			for (int index = 0; index < items.Length - 1; index++)
			{
				TItem current = items[index];
				TItem next = items[index + 1];
				bool overlaps = GetStart(next).CompareTo(GetEnd(current)) < 0;
				if (overlaps)
				{
					items[index] = CreateNewItem(GetStart(current), GetStart(next), current);
				}
			}
		}

		private int CompareItems(TItem left, TItem right)
		{
			int startComparison = GetStart(left).CompareTo(GetStart(right));
			if (startComparison == 0)
			{
				int endComparison = GetEnd(left).CompareTo(GetEnd(right));
				// For equal starts, the longer interval sorts first. This puts an enclosing
				// interval just before the intervals it contains, which is the order
				// ResolveOverlaps relies on.
				return endComparison == 0 ? GetIndex(left).CompareTo(GetIndex(right)) : -endComparison;
			}

			return startComparison;
		}

		private bool HasLength(TItem item)
		{
			return GetStart(item).CompareTo(GetEnd(item)) != 0;
		}

		protected abstract TValue GetStart(TItem item);

		protected abstract TValue GetEnd(TItem item);

		protected abstract TItem CreateNewItem(TValue start, TValue end, TItem source);

		protected abstract int GetIndex(TItem item);

		protected abstract TItem SetIndex(TItem item, int index);

	}
}
