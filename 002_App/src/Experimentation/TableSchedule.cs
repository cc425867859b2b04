using Bindings;
using Calendars;
using ComponentExtensions;
using Definitions;
using Descriptors;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Recording;
using Schedules;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Storage;
using Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Xml;
using Tables;
using Xml;
using ExecutionContext = Calendars.ExecutionContext;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using EventDefinition = Recording.EventDefinition;
using StringExtensions = ComponentExtensions.StringExtensions;
using PooledRunSpace = DataTable2.PooledRunSpace;

namespace Experimentation
{
	/// <summary>
	/// A named work schedule whose periods are read from the rows of a table, with optional exceptions read from a second table.
	/// </summary>
	/// <remarks>
	/// The start, end, schedule value and cost multiplier of each period are expressions evaluated once per table row.
	/// When the schedule is repeating, the periods are expressed relative to an anchor that depends on
	/// the repeating start type and on the offset calculation type.
	/// </remarks>
	internal class TableSchedule : CalendarDefinition, IGridObject, INotifyPropertyChanged, IParentChangeListener, IOwnedByBag, IListenerSource, IItemDescriptor
	{
		/// <summary>
		/// The owning definition. It is set once and is used for name uniqueness, table lookup,
		/// item errors and change notification.
		/// </summary>
		readonly Storage.ObjectDefinition _parent;
		string _name;
		BoundTable tableDefinition;
		string tableNameString;
		readonly UnitExpressionEditor startDateTimeExpressionDefinition;
		readonly UnitExpressionEditor endDateTimeExpressionDefinition;
		readonly UnitExpressionEditor scheduleValueExpressionDefinition;
		readonly UnitExpressionEditor costMultiplierExpressionDefinition;
		BoundTable exceptionTableDefinition;
		string exceptionTableNameString;
		readonly UnitExpressionEditor exceptionStartDateTimeExpressionDefinition;
		readonly UnitExpressionEditor exceptionEndDateTimeExpressionDefinition;
		readonly UnitExpressionEditor exceptionScheduleValueExpressionDefinition;
		readonly UnitExpressionEditor exceptionCostMultiplierExpressionDefinition;
		bool repeating;
		const string DEFAULT_REPEAT_INTERVAL = "1";
		readonly UnitExpressionEditor repeatingIntervalExpressionDefinition;
		const int DEFAULT_REPEATING_INTERVAL_TYPE = 0;
		readonly UnitExpressionEditor repeatingStartExpressionDefinition;
		RepeatStartType repeatStartType;
		double repeatingStartOffsetHours;
		DateTime repeatingStartDateTime;
		const RepeatingTableScheduleOffsetCalculationType DEFAULT_REPEATING_OFFSET_CALCULATION_TYPE = RepeatingTableScheduleOffsetCalculationType.Default;
		RepeatingTableScheduleOffsetCalculationType repeatingOffsetCalculationType;

		/// <summary></summary>
		public TableSchedule(Storage.ObjectDefinition parent)
		{
			_name = string.Empty;
			_parent = parent;
			// The setter reads _parent, so _parent must be assigned first. Starting _name empty
			// makes this first assignment go through the full rename notification.
			this.Name = _parent.GetUniqueName("WorkSchedule");
			// The specific repeating start defaults to the simulation start, or to the current
			// time when no run is present.
			SetRepeatStartDateTime(SimulationStartDateTime);
			// Start Date Time
			startDateTimeExpressionDefinition = new UnitExpressionEditor(_parent, true, false,
				this, () => UnitType.Unspecified, null, _parent.Context, ResourceStrings.TableWorkScheduleStartDateTime(),
				() => OnPropertyChanged(ResourceStrings.TableWorkScheduleStartDateTime(), true));
			startDateTimeExpressionDefinition.SetUseUnits(true);
			// End Date Time
			endDateTimeExpressionDefinition = new UnitExpressionEditor(_parent, true, false,
				this, () => UnitType.Unspecified, null, _parent.Context, ResourceStrings.TableWorkScheduleEndDateTime(),
				() => OnPropertyChanged(ResourceStrings.TableWorkScheduleEndDateTime(), true));
			endDateTimeExpressionDefinition.SetUseUnits(true);
			// Schedule Value
			scheduleValueExpressionDefinition = new UnitExpressionEditor(_parent, true, false,
				this, () => UnitType.Unspecified, null, _parent.Context, ResourceStrings.TableWorkScheduleValue(),
				() => OnPropertyChanged(ResourceStrings.TableWorkScheduleValue(), true));
			// A new table schedule defaults each period to a value of 1 and a cost multiplier of
			// 1.
			scheduleValueExpressionDefinition.ExpressionText = "1";
			scheduleValueExpressionDefinition.SetUnitsText("1");
			scheduleValueExpressionDefinition.SetUseUnits(true);
			// Cost Multiplier
			costMultiplierExpressionDefinition = new UnitExpressionEditor(_parent, true, false,
				this, () => UnitType.Unspecified, null, _parent.Context, ResourceStrings.TableWorkScheduleCostMultiplier(),
				() => OnPropertyChanged(ResourceStrings.TableWorkScheduleCostMultiplier(), true));
			costMultiplierExpressionDefinition.ExpressionText = "1";
			costMultiplierExpressionDefinition.SetUnitsText("1");
			costMultiplierExpressionDefinition.SetUseUnits(true);

			// Repeating Interval Size
			repeatingIntervalExpressionDefinition = new UnitExpressionEditor(_parent, true, false,
				this, () => UnitType.Time, null, _parent.Context, ResourceStrings.TableWorkScheduleRepeatingInterval(),
				() => OnPropertyChanged(ResourceStrings.TableWorkScheduleRepeatingInterval(), true));
			// The default interval text must stay equal to DEFAULT_REPEAT_INTERVAL, because
			// WriteXml skips the attribute when the two match.
			repeatingIntervalExpressionDefinition.ExpressionText = DEFAULT_REPEAT_INTERVAL;
			repeatingIntervalExpressionDefinition.SetUnitsText(DEFAULT_REPEAT_INTERVAL);
			repeatingIntervalExpressionDefinition.SetUseUnits(true);

			// Repeating Start Expression
			repeatingStartExpressionDefinition = new UnitExpressionEditor(_parent, false, false,
				this, () => UnitType.Unspecified, null, _parent.Context, ResourceStrings.TableWorkScheduleRepeatingStartDateTimeExpression(),
				() => OnPropertyChanged(ResourceStrings.TableWorkScheduleRepeatingStartDateTimeExpression(), true));

			// Exception Start Date Time
			exceptionStartDateTimeExpressionDefinition = new UnitExpressionEditor(_parent, true, false,
				this, () => UnitType.Unspecified, null, _parent.Context, ResourceStrings.TableWorkScheduleExceptionStartDateTime(),
				() => OnPropertyChanged(ResourceStrings.TableWorkScheduleExceptionStartDateTime(), true));
			exceptionStartDateTimeExpressionDefinition.SetUseUnits(true);
			// Exception End Date Time
			exceptionEndDateTimeExpressionDefinition = new UnitExpressionEditor(_parent, true, false,
				this, () => UnitType.Unspecified, null, _parent.Context, ResourceStrings.TableWorkScheduleExceptionEndDateTime(),
				() => OnPropertyChanged(ResourceStrings.TableWorkScheduleExceptionEndDateTime(), true));
			exceptionEndDateTimeExpressionDefinition.SetUseUnits(true);
			// Exception Schedule Value
			exceptionScheduleValueExpressionDefinition = new UnitExpressionEditor(_parent, true, false,
				this, () => UnitType.Unspecified, null, _parent.Context, ResourceStrings.TableWorkScheduleExceptionValue(),
				() => OnPropertyChanged(ResourceStrings.TableWorkScheduleExceptionValue(), true));
			// Exception rows default to a value of 0 and a cost multiplier of 0.
			exceptionScheduleValueExpressionDefinition.ExpressionText = "0";
			exceptionScheduleValueExpressionDefinition.SetUnitsText("0");
			exceptionScheduleValueExpressionDefinition.SetUseUnits(true);
			// Exception Cost Multiplier
			exceptionCostMultiplierExpressionDefinition = new UnitExpressionEditor(_parent, true, false,
				this, () => UnitType.Unspecified, null, _parent.Context, ResourceStrings.TableWorkScheduleExceptionCostMultiplier(),
				() => OnPropertyChanged(ResourceStrings.TableWorkScheduleExceptionCostMultiplier(), true));
			exceptionCostMultiplierExpressionDefinition.ExpressionText = "0";
			exceptionCostMultiplierExpressionDefinition.SetUnitsText("0");
			exceptionCostMultiplierExpressionDefinition.SetUseUnits(true);
		}

		/// <summary>
		/// The object definition that owns this object
		/// </summary>
		public override Storage.ObjectDefinition Parent => _parent;

		/// <summary>
		/// The Name of this object
		/// </summary>
		[Obfuscation(Exclude = true)]
		public string Name
		{
			get => _name;
			set
			{
				// An empty name, or one already used by another table schedule or work schedule of
				// the parent, is ignored silently with no notification. The match here is
				// case-sensitive.
				if (string.IsNullOrEmpty(value))
				{
					return;
				}
				if (_parent.getExperimentSetup().GetExceptions().Any((TableSchedule s) => s.Name == value) ||
					_parent.getExperimentSetup().GetSchedules().Any((WorkSchedule s) => s.Name == value))
				{
					return;
				}
				string oldValue = _name;
				_name = value;
				OnPropertyChanged(ResourceStrings.TableWorkScheduleName());
				// The parent gets the old name so it can update its references to this schedule.
				_parent.InstanceNameChanged(this, oldValue);
			}
		}

		/// <summary>
		/// Return the name of this object
		/// </summary>
		public override string GetName() => Name;

		/// <summary>
		/// The name of the table whose rows define the periods of the schedule.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public string TableName
		{
			// Once bound, the table's own name is reported, so a renamed table is followed. Before
			// that, the raw text is kept.
			get => tableDefinition?.Name ?? tableNameString;
			set
			{
				tableNameString = value;
				tableDefinition = null;
				if (tableNameString != null)
				{
					// Lookup by name. When no table matches, tableDefinition stays null and the
					// text is kept.
					tableDefinition = _parent.GetScheduleHelper().FindTable(tableNameString);
				}
				// The error flag tracks whether the given name failed to resolve. An empty or
				// whitespace name raises no error.
				if (TableNameString != null)
				{
					_parent.SetPropertyError(this, ResourceStrings.TableWorkScheduleTableName());
				}
				else
				{
					_parent.ClearPropertyError(this, ResourceStrings.TableWorkScheduleTableName());
				}
				OnPropertyChanged(ResourceStrings.TableWorkScheduleTableName(), true);
			}
		}

		string TableNameString
		{
			get
			{
				// Non-null only when a non-blank name was given and no table was found. The text
				// is the message shown in the grid.
				if (tableDefinition == null && !string.IsNullOrWhiteSpace(tableNameString))
				{
					return string.Format(ResourceStrings.ErrorTableWorkScheduleTableNotFound(), tableNameString);
				}
				return null;
			}
		}

		/// <summary>
		/// Gets the list of table names, for the property grid
		/// </summary>
		string[] GetTableNamesStringArray()
		{
			return _parent.GetScheduleHelper().Select((BoundTable t) => t.Name).ToArray();
		}

		/// <summary>
		/// The expression giving the start of a period, evaluated for each row of the table.
		/// </summary>
		public string StartDateTimeExpression
		{
			get => startDateTimeExpressionDefinition.ExpressionText;
			set => startDateTimeExpressionDefinition.ExpressionText = value;
		}

		/// <summary>
		/// The expression giving the end of a period, evaluated for each row of the table.
		/// </summary>
		public string EndDateTimeExpression
		{
			get => endDateTimeExpressionDefinition.ExpressionText;
			set => endDateTimeExpressionDefinition.ExpressionText = value;
		}

		/// <summary>
		/// The expression giving the schedule value of a period, evaluated for each row of the table.
		/// </summary>
		public string ScheduleValueExpression
		{
			get => scheduleValueExpressionDefinition.ExpressionText;
			set => scheduleValueExpressionDefinition.ExpressionText = value;
		}

		/// <summary>
		/// The expression giving the cost multiplier of a period, evaluated for each row of the table.
		/// </summary>
		public string CostMultiplierExpression
		{
			get => costMultiplierExpressionDefinition.ExpressionText;
			set => costMultiplierExpressionDefinition.ExpressionText = value;
		}

		/// <summary>
		/// If defined, the name of a table whose rows define exceptions to the schedule. If empty, no exceptions apply.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public string ExceptionTableName
		{
			get => exceptionTableDefinition?.Name ?? exceptionTableNameString;
			set
			{
				exceptionTableNameString = value;
				exceptionTableDefinition = null;
				if (exceptionTableNameString != null)
				{
					exceptionTableDefinition = _parent.GetScheduleHelper().FindTable(exceptionTableNameString);
				}
				if (ExceptionTableNameString != null)
				{
					_parent.SetPropertyError(this, ResourceStrings.TableWorkScheduleExceptionTableName());
				}
				else
				{
					_parent.ClearPropertyError(this, ResourceStrings.TableWorkScheduleExceptionTableName());
				}
				OnPropertyChanged(ResourceStrings.TableWorkScheduleExceptionTableName(), true);
			}
		}

		/// <summary>
		/// Exceptions are considered in use whenever a name is present, even when that name does
		/// not resolve.
		/// </summary>
		bool IsUsingExceptions()
		{
			return !string.IsNullOrWhiteSpace(ExceptionTableName);
		}

		string ExceptionTableNameString
		{
			get
			{
				// Same rule as TableNameString, applied to the exception table.
				if (exceptionTableDefinition == null && !string.IsNullOrWhiteSpace(exceptionTableNameString))
				{
					return string.Format(ResourceStrings.ErrorTableWorkScheduleTableNotFound(), exceptionTableNameString);
				}
				return null;
			}
		}

		/// <summary>
		/// The expression giving the start of an exception, evaluated for each row of the exception table.
		/// </summary>
		public string ExceptionStartDateTimeExpression
		{
			get => exceptionStartDateTimeExpressionDefinition.ExpressionText;
			set => exceptionStartDateTimeExpressionDefinition.ExpressionText = value;
		}

		/// <summary>
		/// The expression giving the end of an exception, evaluated for each row of the exception table.
		/// </summary>
		public string ExceptionEndDateTimeExpression
		{
			get => exceptionEndDateTimeExpressionDefinition.ExpressionText;
			set => exceptionEndDateTimeExpressionDefinition.ExpressionText = value;
		}

		/// <summary>
		/// The expression giving the schedule value of an exception, evaluated for each row of the exception table.
		/// </summary>
		public string ExceptionScheduleValueExpression
		{
			get => exceptionScheduleValueExpressionDefinition.ExpressionText;
			set => exceptionScheduleValueExpressionDefinition.ExpressionText = value;
		}

		/// <summary>
		/// The expression giving the cost multiplier of an exception, evaluated for each row of the exception table.
		/// </summary>
		public string ExceptionCostMultiplierExpression
		{
			get => exceptionCostMultiplierExpressionDefinition.ExpressionText;
			set => exceptionCostMultiplierExpressionDefinition.ExpressionText = value;
		}

		/// <summary>
		/// Determines if the schedule repeats with the repeating interval or if it occurs once at the table's specified times.
		/// </summary>
		public bool IsRepeating() => repeating;

		/// <summary>
		/// Sets whether the schedule repeats.
		/// </summary>
		public void SetRepeating(bool value) => repeating = value;

		/// <summary>
		/// The value of the repeating interval, in the time unit given by the repeating interval type.
		/// </summary>
		public string RepeatingIntervalSize
		{
			get => repeatingIntervalExpressionDefinition.ExpressionText;
			set => repeatingIntervalExpressionDefinition.ExpressionText = value;
		}

		/// <summary>
		/// The time unit of the repeating interval.
		/// </summary>
		public int GetRepeatingIntervalType() => repeatingIntervalExpressionDefinition.GetUnitCode();

		/// <summary>
		/// Sets the time unit of the repeating interval.
		/// </summary>
		public void SetRepeatingIntervalType(int value)
		{
			// Only changes the unit when it differs. Example: setting the code already in use does
			// nothing.
			if (repeatingIntervalExpressionDefinition.GetUnitCode() != value)
				repeatingIntervalExpressionDefinition.SetUnitFromText(ComponentExtensions.UnitConversions.UnitName(UnitType.Time, value), UnitType.Time);
		}

		/// <summary>
		/// The DateTime expression for the repeating start, valid only when the repeating start type is DateTimeExpression.
		/// </summary>
		public string RepeatingStartExpression
		{
			get => repeatingStartExpressionDefinition.ExpressionText;
			set => repeatingStartExpressionDefinition.ExpressionText = value;
		}

		/// <summary>
		/// The type of the repeating start this schedule uses. Defaults to FromStartOfSimulation.
		/// </summary>
		public RepeatStartType GetRepeatStartType() => repeatStartType;

		/// <summary>
		/// Sets the type of the repeating start.
		/// </summary>
		public void SetRepeatStartType(RepeatStartType value) => repeatStartType = value;

		string RepeatingStartTypeString
		{
			get
			{
				// Maps the enum to its localized label. An unknown value gives an empty string.
				switch (GetRepeatStartType())
				{
					case RepeatStartType.FromStartOfSimulation:
						return ResourceStrings.TableWorkScheduleRepeatingStartTypeFromStartOfSimulation();
					case RepeatStartType.OffsetFromSunday:
						return ResourceStrings.TableWorkScheduleRepeatingStartTypeFromFirstSunday();
					case RepeatStartType.SpecificDateTime:
						return ResourceStrings.TableWorkScheduleRepeatingStartTypeFromDateTime();
					case RepeatStartType.DateTimeExpression:
						return ResourceStrings.TableWorkScheduleRepeatingStartTypeFromExpression();
					default:
						return string.Empty;
				}
			}
			// A label that matches no known option leaves the start type unchanged.
			set
			{
				if (value == ResourceStrings.TableWorkScheduleRepeatingStartTypeFromStartOfSimulation())
				{
					SetRepeatStartType(RepeatStartType.FromStartOfSimulation);
					return;
				}
				if (value == ResourceStrings.TableWorkScheduleRepeatingStartTypeFromFirstSunday())
				{
					SetRepeatStartType(RepeatStartType.OffsetFromSunday);
					return;
				}
				if (value == ResourceStrings.TableWorkScheduleRepeatingStartTypeFromDateTime())
				{
					SetRepeatStartType(RepeatStartType.SpecificDateTime);
					return;
				}
				if (value == ResourceStrings.TableWorkScheduleRepeatingStartTypeFromExpression())
				{
					SetRepeatStartType(RepeatStartType.DateTimeExpression);
				}
			}
		}

		/// <summary>
		/// The order must match the labels handled by the setter above.
		/// </summary>
		string[] RepeatingStartTypeStringArray => new string[]
		{
			ResourceStrings.TableWorkScheduleRepeatingStartTypeFromStartOfSimulation(),
			ResourceStrings.TableWorkScheduleRepeatingStartTypeFromFirstSunday(),
			ResourceStrings.TableWorkScheduleRepeatingStartTypeFromDateTime(),
			ResourceStrings.TableWorkScheduleRepeatingStartTypeFromExpression()
		};

		static string DefaultRepeatingStartTypeString => ResourceStrings.TableWorkScheduleRepeatingStartTypeFromStartOfSimulation();

		/// <summary>
		/// Enumeration for defining how the repeating schedule aligns to points in time
		/// </summary>
		[Obfuscation(Exclude = true)]
		public enum RepeatStartType
		{
			/// <summary>
			/// The repeating schedule is aligned with the start of the simulation.
			/// </summary>
			FromStartOfSimulation = 0,
			/// <summary>
			/// Defines the repeating schedule epoch as a specific time on sunday, specified by an offset in hours.
			/// </summary>
			OffsetFromSunday = 1,
			/// <summary>
			/// Defines the repeating schedule as a specific datetime.
			/// </summary>
			SpecificDateTime = 2,
			/// <summary>
			/// Defines the schedule's repeating datetime to be evaluated from an expression.
			/// </summary>
			DateTimeExpression = 3,
		}

		/// <summary>
		/// The offset, in hours, from Sunday midnight when the repeating start type is OffsetFromSunday.
		/// </summary>
		public double GetRepeatStartOffsetHours() => repeatingStartOffsetHours;

		/// <summary>
		/// Sets the offset, in hours, from Sunday midnight.
		/// </summary>
		public void SetRepeatStartOffsetHours(double value) => repeatingStartOffsetHours = value;

		/// <summary>
		/// The datetime of the repeating start, valid only when the repeating start type is SpecificDateTime.
		/// Initialized to the start time of the simulation, or to the current datetime when none is known.
		/// </summary>
		public DateTime GetRepeatStartDateTime() => repeatingStartDateTime;

		/// <summary>
		/// Sets the datetime of the repeating start.
		/// </summary>
		public void SetRepeatStartDateTime(DateTime value) => repeatingStartDateTime = value;

		/// <summary>
		/// Falls back to the current time when no runspace is attached, for example in the editor.
		/// </summary>
		DateTime SimulationStartDateTime => _parent.Coordinator?.GetRunSettings().StartTime ?? DateTime.Now;

		/// <summary>
		/// Represents the offset calculation type for a repeating schedule.
		/// </summary>
		public RepeatingTableScheduleOffsetCalculationType GetOffsetCalculationType() => repeatingOffsetCalculationType;

		/// <summary>
		/// Sets the offset calculation type for a repeating schedule.
		/// </summary>
		public void SetOffsetCalculationType(RepeatingTableScheduleOffsetCalculationType value) => repeatingOffsetCalculationType = value;

		/// <summary>
		/// Represents the offset calculation type for a repeating schedule.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public enum RepeatingTableScheduleOffsetCalculationType
		{
			/// <summary>
			/// The periods are relative to the repeating start when both the start and end expressions refer directly to date-time columns of the table. (Default)
			/// </summary>
			Default = 0,
			/// <summary>
			/// The periods are relative to the start of the simulation.
			/// </summary>
			Relative = 1,
			/// <summary>
			/// The periods are relative to the repeating start.
			/// </summary>
			Absolute = 2
		}

		#region GetNonOverlappingWorkPeriods helpers

		/// <summary>
		/// These mergers are static, so they are shared by every TableSchedule instance.
		/// </summary>
		static readonly NonOverlappingPeriodList rangeMerger = new();

		static readonly CyclePeriodList cycleRangeMerger = new();

		/// <summary>
		/// Table schedules define no work day exceptions.
		/// </summary>
		public override IEnumerable<WorkDayException> GetWorkDayExceptions(ExecutionContext tokenRunSpace, ObjectRunSpace elementRunSpace) => null;

		/// <summary>
		/// Gets the exception periods read from the exception table, if any.
		/// </summary>
		public override IEnumerable<IIntervalValue> GetWorkPeriodExceptions(ExecutionContext tokenRunSpace, ObjectRunSpace elementRunSpace)
		{
			// Uses the same row evaluation as the work periods. With no exception table bound, it
			// yields nothing.
			foreach (var value in ComputeValues(exceptionTableDefinition, tokenRunSpace, elementRunSpace, Name,
													exceptionStartDateTimeExpressionDefinition, exceptionEndDateTimeExpressionDefinition,
													exceptionScheduleValueExpressionDefinition, exceptionCostMultiplierExpressionDefinition))
			{
				yield return new TableSchedulePeriod(value.Start, value.End, value.ScheduleValue, value.CostMultiplier);
			}
		}

		/// <summary>
		/// Gets the list of any day patterns that declare these work periods, which is not the case for this.
		/// </summary>
		public override IEnumerable<DayPatternReference> GetDayPatternReferences() => Enumerable.Empty<DayPatternReference>();

		/// <summary>
		/// Returns the repeating interval, or one day when the schedule is not repeating.
		/// </summary>
		public override TimeSpan GetCycleLength(ExecutionContext tokenRunSpace, ObjectRunSpace elementRunSpace)
		{
			bool implicitTokenRunSpace = false;
			if (tokenRunSpace == null)
			{
				// A token runspace is needed to evaluate the expression. When the caller gives
				// none, one is taken from the pool here, and only that borrowed one is released
				// afterwards. A caller's token is never returned to the pool.
				tokenRunSpace = ((ElementRunSpace)elementRunSpace).GetRunContext().GetTokenRunSpacePool().Acquire(null, null, elementRunSpace, null);
				implicitTokenRunSpace = true;
			}
			// The interval expression is evaluated even when the schedule does not repeat. Its
			// value is used only when repeating.
			double intervalSize = ComputeDouble(repeatingIntervalExpressionDefinition, tokenRunSpace, elementRunSpace, Name);
			if (tokenRunSpace is PooledRunSpace tempRunSpace && implicitTokenRunSpace)
				((ElementRunSpace)elementRunSpace).GetRunContext().GetTokenRunSpacePool().Release(tempRunSpace);
			// Any interval that is zero, negative or NaN fails this test, and so does a
			// non-repeating schedule. Both fall back to a one-day cycle. Example: an interval of 8
			// in hours gives an eight-hour cycle.
			if (IsRepeating() && intervalSize > 0)
				return TimeConversion.HoursToTimeSpan(ComponentExtensions.UnitConversions.ToBaseUnits(UnitType.Time, GetRepeatingIntervalType(), null, intervalSize));
			else
				return TimeSpan.FromDays(1);
		}

		/// <summary>
		/// Return the start date (point along the timeline where this schedule starts).
		/// </summary>
		public override DateTime GetStartDate(ExecutionContext tokenRunSpace, ObjectRunSpace elementRunSpace)
		{
			// A specific date-time needs no run context, so it is returned before any runspace is
			// looked at.
			if (GetRepeatStartType() == RepeatStartType.SpecificDateTime)
				return GetRepeatStartDateTime();
			// The element runspace is preferred. Without one, the token's parent runspace supplies
			// the clock. When both are missing, the fallback date below applies.
			var modelRunSpace = elementRunSpace ?? tokenRunSpace?.ParentObjectRunSpace;
			DateTime? startOfCycleLength = ((ElementRunSpace)modelRunSpace)?.GetRunContext().Clock().StartTime();
			if (GetRepeatStartType() == RepeatStartType.OffsetFromSunday && startOfCycleLength.HasValue)
			{
				// Need to start somewhere in a sunday morning
				DateTime startOfSundayMorning = startOfCycleLength.Value;
				// Steps back one day at a time to the most recent Sunday, at most six steps. The
				// date is kept and the time of day is dropped next. Example: a Wednesday at 14:30
				// with a six-hour offset gives the previous Sunday at 06:00.
				while (startOfSundayMorning.DayOfWeek != DayOfWeek.Sunday)
					startOfSundayMorning = startOfSundayMorning.AddDays(-1);
				// Find midnight
				startOfSundayMorning = new DateTime(startOfSundayMorning.Year, startOfSundayMorning.Month, startOfSundayMorning.Day);
				return startOfSundayMorning + TimeConversion.HoursToTimeSpan(GetRepeatStartOffsetHours());
			}
			if (GetRepeatStartType() == RepeatStartType.DateTimeExpression)
			{
				bool implicitTokenRunSpace = false;
				if (tokenRunSpace == null)
				{
					tokenRunSpace = ((ElementRunSpace)elementRunSpace).GetRunContext().GetTokenRunSpacePool().Acquire(null, null, elementRunSpace, null);
					implicitTokenRunSpace = true;
				}
				TimeSpan repeatingStartOffset = ComputeTimeSpan(repeatingStartExpressionDefinition, tokenRunSpace, elementRunSpace, Name);
				if (tokenRunSpace is PooledRunSpace tempRunSpace && implicitTokenRunSpace)
					((ElementRunSpace)elementRunSpace).GetRunContext().GetTokenRunSpacePool().Release(tempRunSpace);
				// This is Nullable addition. When no clock base time was found, the value stays
				// null and the 1900-01-01 fallback below is used.
				startOfCycleLength = startOfCycleLength + repeatingStartOffset; // null-aware operator (Nullable<T>)
			}
			// Reached for FromStartOfSimulation, for an expression start, and for OffsetFromSunday
			// when no clock is available.
			return startOfCycleLength ?? new DateTime(1900, 1, 1);
		}

		/// <summary>
		/// Return false as this represents a potentially dynamic schedule
		/// </summary>
		public override bool IsStatic => false;

		static double ComputeDouble(UnitExpressionEditor expressionDefinition, ExecutionContext tokenRunSpace, ObjectRunSpace elementRunSpace, string name)
		{
			if (expressionDefinition.ExpressionObject == null)
			{
				expressionDefinition.ReportError(string.Format(ResourceStrings.ExpressionNoValidExpression(), expressionDefinition.GetLabel()), tokenRunSpace, elementRunSpace, null);
				// NaN is returned after the error is reported. Callers that turn it into a date
				// get the base time.
				return double.NaN;
			}
			var value = expressionDefinition.ExpressionObject.GetExpressionValue(tokenRunSpace, elementRunSpace, null,
				UnitType.Unspecified, 0, ((ElementRunSpace)elementRunSpace).GetRunContext().UnitConversions(), ((ElementRunSpace)elementRunSpace).GetRunContext().RandomnessDisabled(), expressionDefinition);
			// A non-numeric result is reported, but the value is still cast and returned, so
			// evaluation keeps going.
			if (value.ResultType != ExpressionResultType.Number)
				expressionDefinition.ReportError(string.Format(ResourceStrings.ErrorExpressionNotNumberForWorkSchedule(), expressionDefinition.GetLabel(), expressionDefinition.ExpressionText, name), tokenRunSpace, elementRunSpace, null);
			return (double)value;
		}

		/// <summary>
		/// Unlike ComputeDouble, an absent expression here reports nothing and means a zero offset.
		/// </summary>
		static TimeSpan ComputeTimeSpan(UnitExpressionEditor expressionDefinition, ExecutionContext tokenRunSpace, ObjectRunSpace elementRunSpace, string name)
		{
			if (expressionDefinition.ExpressionObject == null)
			{
				return TimeSpan.Zero;
			}
			var value = expressionDefinition.ExpressionObject.GetExpressionValue(tokenRunSpace, elementRunSpace, null,
				UnitType.Time, 0, ((ElementRunSpace)elementRunSpace).GetRunContext().UnitConversions(), ((ElementRunSpace)elementRunSpace).GetRunContext().RandomnessDisabled(), expressionDefinition);
			if (value.ResultType != ExpressionResultType.Number)
				expressionDefinition.ReportError(string.Format(ResourceStrings.ErrorExpressionNotNumberForWorkSchedule(), expressionDefinition.GetLabel(), expressionDefinition.ExpressionText, name), tokenRunSpace, elementRunSpace, null);
			// Timespans are represented in Hours
			return TimeSpan.FromHours((double)value);
		}

		/// <summary>
		/// Evaluates the four expressions once for each row of the table, with that row as the
		/// current record. A table that is not bound gives an empty array, never null. The array
		/// keeps the table's row order.
		/// </summary>
		static RawPeriod[] ComputeValues(BoundTable table, ExecutionContext tokenRunSpace, ObjectRunSpace elementRunSpace, string name, UnitExpressionEditor start, UnitExpressionEditor end, UnitExpressionEditor scheduleValue, UnitExpressionEditor multiplier)
		{
			// If the table is not found, return
			if (table == null)
				return Array.Empty<RawPeriod>();

			bool implicitTokenRunSpace = false;
			if (tokenRunSpace == null)
			{
				tokenRunSpace = ((ElementRunSpace)elementRunSpace).GetRunContext().GetTokenRunSpacePool().Acquire(null, null, elementRunSpace, null);
				implicitTokenRunSpace = true;
			}

			// If looking up a record for an item runspace, check for any FK constraints on columns that use item properties with values that are not set.
			if (tokenRunSpace.AssociatedObjectRunSpace != null && table.GetModel().HasForeignKeys())
			{
				var nullForeignKeyColumns = table.GetModel().GetKeyColumns()
					.Where(c => c.KeyColumn is ModelElements.ObjectReferenceProperty)
					.Select(c => new ForeignKeyEntry<string, BoundTable, RunSpaceTableCache>(c.Name ?? "", c.KeyTable,
						FenceLookup.FindFenceOut(c.KeyTable, elementRunSpace, tokenRunSpace, null, ((ElementRunSpace)elementRunSpace)?.GetRunContext(), StatisticsLevel.Level0, "GetPeriodsFromTable")))
					.Where(fk => fk.Ref == null || !fk.Ref.ContainsTable(fk.Table, elementRunSpace, StatisticsLevel.Level0));

				if (nullForeignKeyColumns.Any())
				{
					string fkString = ResourceStrings.WarningTableScheduleForeignKeyNoRefContent;
					// The warning id carries the schedule name, so each schedule's warning is
					// raised on its own.
					string warnString = string.Format(fkString, table.Name, name, ((ElementRunSpace)tokenRunSpace.AssociatedObjectRunSpace).GetDisplayPath(), string.Join(Environment.NewLine, nullForeignKeyColumns.Select(fk => fk.FKName)));
					((ElementRunSpace)tokenRunSpace.AssociatedObjectRunSpace).GetRunContext().runtimeWarningHandler(tokenRunSpace.AssociatedObjectRunSpace, new RuntimeWarning("WARN_TABLE_SCHEDULE_FOREIGN_KEY_" + name), tokenRunSpace as TokenRunSpace2, ResourceStrings.WarningTableScheduleForeignKeyNoRefTitle, warnString, string.Empty);
				}
			}

			// The number of rows visible to this token fixes the array size. Each index below is
			// used as the row token.
			int count = FenceLookup.CountLines(table, tokenRunSpace, null,
				((ElementRunSpace)elementRunSpace)?.GetRunContext(), elementRunSpace);
			RawPeriod[] values = new RawPeriod[count];
			for (int i = 0; i < count; i++)
			{
				// A temporary record for row i is made current while the expressions are
				// evaluated, and disposing it ends that row's scope. Evaluating outside this block
				// would read the wrong row.
				var dataManager = ((ElementRunSpace)elementRunSpace).GetRunContext().GetFencePool().RentRowSet(tokenRunSpace, table, elementRunSpace, null, (FenceToken)i);
				using (dataManager)
				{
					double computedStart = ComputeDouble(start, tokenRunSpace, elementRunSpace, name);
					double computedEnd = ComputeDouble(end, tokenRunSpace, elementRunSpace, name);
					double computedScheduleValue = ComputeDouble(scheduleValue, tokenRunSpace, elementRunSpace, name);
					double computedMultiplier = ComputeDouble(multiplier, tokenRunSpace, elementRunSpace, name);
					// An end before its start is reported, but the period is still stored as
					// evaluated.
					if (computedEnd < computedStart)
					{
						end.ReportError(string.Format(ResourceStrings.ErrorTableWorkScheduleEndExpressionBeforeStartExpression(), end.ExpressionText, end.GetLabel(), start.ExpressionText, start.GetLabel(), name), tokenRunSpace, elementRunSpace, null);
					}
					// Start and end are both measured in hours from the clock's base date-time.
					DateTime baseTime = ((ElementRunSpace)elementRunSpace).GetRunContext().Clock().StartTime();
					values[i] = new RawPeriod(
						start: ComputeDateTime(baseTime, computedStart),
						end: ComputeDateTime(baseTime, computedEnd),
						scheduleValue: computedScheduleValue,
						costMultiplier: computedMultiplier);
				}
			}

			// Releases the pooled token only when this method acquired it, matching the acquire
			// above.
			if (tokenRunSpace is PooledRunSpace tempRunSpace && implicitTokenRunSpace)
				((ElementRunSpace)elementRunSpace).GetRunContext().GetTokenRunSpacePool().Release(tempRunSpace);

			return values;
		}

		/// <summary>
		/// Converts an hour count measured from the run's base time into a DateTime. Example: 36
		/// hours gives the base time plus one and a half days. NaN, which ComputeDouble returns for
		/// a missing expression, collapses to the base time itself. Both positive and negative
		/// infinity, and any sum that overflows, give DateTime.MaxValue.
		/// </summary>
		internal static DateTime ComputeDateTime(DateTime baseTime, double hours)
		{
			if (double.IsNaN(hours))
				return baseTime;
			if (double.IsInfinity(hours))
				return DateTime.MaxValue;
			try
			{
				return baseTime + TimeConversion.HoursToTimeSpan(hours);
			}
			catch (OverflowException)
			{
				return DateTime.MaxValue;
			}
		}

		/// <summary>
		/// Computes the set of non-overlapping work periods of a schedule that does not repeat.
		/// </summary>
		public override DateInterval[] GetNonOverlappingWorkPeriods(
			ExecutionContext tokenRunSpace, ObjectRunSpace elementRunSpace)
		{
			// Repeating schedules give their periods through GetNonOverlappingWorkCyclePeriods, so
			// here they give none.
			if (IsRepeating())
				return Array.Empty<DateInterval>();
			var rows = ComputeValues(tableDefinition, tokenRunSpace, elementRunSpace, Name,
										startDateTimeExpressionDefinition, endDateTimeExpressionDefinition,
										scheduleValueExpressionDefinition, costMultiplierExpressionDefinition);
			if (rows == null)
				return Array.Empty<DateInterval>();
			var tableResult = new DateInterval[rows.Length];
			for (int idx = 0; idx < tableResult.Length; idx++)
			{
				RawPeriod row = rows[idx];
				tableResult[idx] = new DateInterval(row.Start, row.End, row.ScheduleValue, row.CostMultiplier, 0);
			}
			// Indexes are assigned on the sorted array before overlaps are resolved, and trimming
			// runs on the resolved result. Keep this order.
			rangeMerger.SortAndIndex(tableResult);
			tableResult = rangeMerger.ResolveOverlaps(tableResult);
			rangeMerger.TrimOverlaps(tableResult);
			return tableResult;
		}

		bool CanUseRelativeRepeatingStart()
		{
			// A relative start is possible only for a repeating schedule whose start is a specific
			// date-time or a date-time expression.
			if (!IsRepeating() || (GetRepeatStartType() != RepeatStartType.SpecificDateTime && GetRepeatStartType() != RepeatStartType.DateTimeExpression))
			{
				return false;
			}

			// Absolute always anchors to the repeating start.
			if (GetOffsetCalculationType() == RepeatingTableScheduleOffsetCalculationType.Absolute)
			{
				return true;
			}

			// Default anchors to the repeating start only when both the start and end expressions
			// are plain references to date-time columns of the bound table. Anything computed
			// falls back to the clock base time.
			if (GetOffsetCalculationType() == RepeatingTableScheduleOffsetCalculationType.Default && tableDefinition != null)
			{
				if (startDateTimeExpressionDefinition.ExpressionObject?.IsSimpleTablePropertyReference<DateTimePropertyDefinition>(tableDefinition) ?? false)
				{
					if (endDateTimeExpressionDefinition.ExpressionObject?.IsSimpleTablePropertyReference<DateTimePropertyDefinition>(tableDefinition) ?? false)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Computes the set of non-overlapping work periods of a repeating schedule.
		/// Ranges are expressed relative to the start of the schedule.
		/// </summary>
		public override TimeInterval[] GetNonOverlappingWorkCyclePeriods(
			ExecutionContext tokenRunSpace, ObjectRunSpace elementRunSpace)
		{
			// Non-repeating schedules return null here, not an empty array.
			if (!IsRepeating())
			{
				// Cycle periods are computed only for repeating schedules.
				return null;
			}

			var now = ((ElementRunSpace)elementRunSpace).GetRunContext().Clock().StartTime();
			// Cycle periods are row times minus this anchor. Example: the anchor is the clock base
			// time and a row evaluates to base plus 26 hours, so the period starts 26 hours into
			// the cycle. When CanUseRelativeRepeatingStart allows it, the anchor is the repeating
			// start from GetStartDate, so absolute dates in the table line up with that start.
			var offset = CanUseRelativeRepeatingStart()
				? GetStartDate(tokenRunSpace, elementRunSpace)
				: now;

			var values = ComputeValues(tableDefinition, tokenRunSpace, elementRunSpace, Name,
										startDateTimeExpressionDefinition, endDateTimeExpressionDefinition,
										scheduleValueExpressionDefinition, costMultiplierExpressionDefinition);
			if (values == null)
				return null;
			var tableResult = new TimeInterval[values.Length];
			for (int idx = 0; idx < tableResult.Length; idx++)
			{
				RawPeriod row = values[idx];
				// A row whose start overflowed or was infinite is held as DateTime.MaxValue, and
				// it maps to TimeSpan.MaxValue here. Subtracting the offset instead would turn
				// that open end into a finite span that the merger would treat as a real boundary.
				var startPeriod = row.Start == DateTime.MaxValue ? TimeSpan.MaxValue : row.Start - offset;
				var endPeriod = row.End == DateTime.MaxValue ? TimeSpan.MaxValue : row.End - offset;
				tableResult[idx] = new TimeInterval(startPeriod, endPeriod, row.ScheduleValue, row.CostMultiplier, 0);
			}
			cycleRangeMerger.SortAndIndex(tableResult);
			tableResult = cycleRangeMerger.ResolveOverlaps(tableResult);
			cycleRangeMerger.TrimOverlaps(tableResult);
			return tableResult;
		}

		/// <summary>
		/// An exception period read from a row of the exception table.
		/// </summary>
		class TableSchedulePeriod : IIntervalValue
		{
			readonly DateTime start;
			readonly DateTime end;
			readonly double scheduleValue;
			readonly double costMultiplier;

			public TableSchedulePeriod(DateTime start, DateTime end, double scheduleValue, double costMultiplier)
			{
				this.start = start;
				this.end = end;
				this.scheduleValue = scheduleValue;
				this.costMultiplier = costMultiplier;
			}

			public DateTime Start => start;
			public DateTime End => end;
			public double ScheduleValue => scheduleValue;
			public double CostMultiplier => costMultiplier;

			public double GetCostMultiplier(ExecutionContext tokenRunSpace, ObjectRunSpace elementRunSpace) => CostMultiplier;
			public double GetValue(ExecutionContext tokenRunSpace, ObjectRunSpace elementRunSpace) => ScheduleValue;
		}

		/// <summary>
		/// A struct representing the values computed from a row of underlying data
		/// </summary>
		readonly struct RawPeriod
		{
			public readonly DateTime Start;
			public readonly DateTime End;
			public readonly double ScheduleValue;
			public readonly double CostMultiplier;
			public RawPeriod(DateTime start, DateTime end, double scheduleValue, double costMultiplier)
			{
				Start = start;
				End = end;
				ScheduleValue = scheduleValue;
				CostMultiplier = costMultiplier;
			}
		}

		class NonOverlappingPeriodList : OverlapResolver<DateInterval, DateTime>
		{
			protected override DateInterval CreateNewItem(DateTime newStart, DateTime newEnd, DateInterval item) => new DateInterval(newStart, newEnd, item.StartValue(), item.EndValue(), 0);
			protected override DateTime GetEnd(DateInterval item) => item.End();
			protected override int GetIndex(DateInterval item) => item.Priority();
			protected override DateTime GetStart(DateInterval item) => item.Start();
			protected override DateInterval SetIndex(DateInterval item, int index) => new DateInterval(item.Start(), item.End(), item.StartValue(), item.EndValue(), index);
		}

		/// <summary>
		/// Merger for <see cref="TimeInterval"/>.
		/// </summary>
		class CyclePeriodList : OverlapResolver<TimeInterval, TimeSpan>
		{
			protected override TimeInterval CreateNewItem(TimeSpan newStart, TimeSpan newEnd, TimeInterval item) => new TimeInterval(newStart, newEnd, item.StartValue(), item.EndValue(), 0);
			protected override TimeSpan GetEnd(TimeInterval item) => item.End();
			protected override int GetIndex(TimeInterval item) => item.Priority();
			protected override TimeSpan GetStart(TimeInterval item) => item.Start();
			protected override TimeInterval SetIndex(TimeInterval item, int index) => new TimeInterval(item.Start(), item.End(), item.StartValue(), item.EndValue(), index);
		}

		#endregion

		/// <summary>
		/// The GetObjectClassName method must return a string representing
		/// the name of the object type for use in the GridPropertyItem
		/// Category grouping.
		/// </summary>
		public string GetGridObjectClassName() => ResourceStrings.TableWorkScheduleClassName();

		/// <summary>
		/// The GetObjectDescription method should return a string
		/// representing a description of the create object to be used
		/// in the grid.
		/// </summary>
		public string GetGridObjectDescription() => ResourceStrings.TableWorkScheduleGridDescription();

		/// <summary>
		/// The GetObjectInstanceName method should return the name
		/// of the this object to be place in the GridPropertyItem.
		/// </summary>
		public string GetGridObjectInstanceName() => Name;

		/// <summary>
		/// The GetGridPropertyItemList method should create and return a List of GridPropertyItem which
		/// will populate the PropertyGridView control to allow user modification
		/// of the object properties.
		/// </summary>
		public TreeItemList GetGridPropertyItemList(TreeItemList parentGridPropertyItemList, Bindings.ObjectDefinition propertyClient)
		{
			// The name, table and exception table go in the general category. The expression items
			// nest under their table items.
			var categoryGroup = parentGridPropertyItemList.FindOrAdd(ResourceStrings.CategoryName_General);

			parentGridPropertyItemList.Add(new TreeItem(ResourceStrings.TableWorkScheduleName(), categoryGroup, Name, Name,
				PropertyGridFeel.edit, ResourceStrings.TableWorkScheduleNameDesc(),
				new DelegatedProperty<string>(() => Name, n => Name = n, CanRenameTo, null, null, null, null, null, null)));
			var workTableGroup = new TreeItem(ResourceStrings.TableWorkScheduleTableName(), categoryGroup, TableName, string.Empty,
				PropertyGridFeel.list, ResourceStrings.TableWorkScheduleTableNameDesc(),
				new DelegatedProperty<string>(() => TableName, n => TableName = n, null,
					() => GetTableNamesStringArray(), () => TableNameString, null, null, null, null));
			parentGridPropertyItemList.Add(workTableGroup);
			startDateTimeExpressionDefinition.AddPropertyItems(parentGridPropertyItemList, workTableGroup, ResourceStrings.TableWorkScheduleStartDateTime(), ResourceStrings.TableWorkScheduleStartDateTimeDesc(), ResourceStrings.Units(), ResourceStrings.UnitsDescription(), null);
			endDateTimeExpressionDefinition.AddPropertyItems(parentGridPropertyItemList, workTableGroup, ResourceStrings.TableWorkScheduleEndDateTime(), ResourceStrings.TableWorkScheduleEndDateTimeDesc(), ResourceStrings.Units(), ResourceStrings.UnitsDescription(), null);
			scheduleValueExpressionDefinition.AddPropertyItems(parentGridPropertyItemList, workTableGroup, ResourceStrings.TableWorkScheduleValue(), ResourceStrings.TableWorkScheduleValueDesc(), ResourceStrings.Units(), ResourceStrings.UnitsDescription(), null);
			costMultiplierExpressionDefinition.AddPropertyItems(parentGridPropertyItemList, workTableGroup, ResourceStrings.TableWorkScheduleCostMultiplier(), ResourceStrings.TableWorkScheduleCostMultiplierDesc(), ResourceStrings.Units(), ResourceStrings.UnitsDescription(), null);

			var repeatingGroup = new TreeItem(ResourceStrings.TableWorkScheduleRepeating(), workTableGroup, IsRepeating(), false,
				PropertyGridFeel.list, ResourceStrings.TableWorkScheduleRepeatingDesc(),
				new DelegatedProperty<bool>(() => IsRepeating(), v => SetRepeating(v), null, null, null, null, null, null, null));
			parentGridPropertyItemList.Add(repeatingGroup);
			repeatingIntervalExpressionDefinition.AddPropertyItems(parentGridPropertyItemList, repeatingGroup, ResourceStrings.TableWorkScheduleRepeatingInterval(), ResourceStrings.TableWorkScheduleRepeatingIntervalDesc(), ResourceStrings.Units(), ResourceStrings.UnitsDescription(), () => IsRepeating());
			var repeatingStartGroup = new TreeItem(ResourceStrings.TableWorkScheduleRepeatingStartType(), repeatingGroup, RepeatingStartTypeString, DefaultRepeatingStartTypeString,
				PropertyGridFeel.list, ResourceStrings.TableWorkScheduleRepeatingStartTypeDesc(),
				new DelegatedProperty<string>(
					() => RepeatingStartTypeString,
					v => RepeatingStartTypeString = v,
					null,
					() => RepeatingStartTypeStringArray,
					null,
					() => IsRepeating(),
					null, null, null));
			parentGridPropertyItemList.Add(repeatingStartGroup);
			parentGridPropertyItemList.Add(new TreeItem(ResourceStrings.TableWorkScheduleRepeatingStartOffset(), repeatingStartGroup, GetRepeatStartOffsetHours(), 0.0,
				PropertyGridFeel.edit, ResourceStrings.TableWorkScheduleRepeatingStartOffsetDesc(),
				new DelegatedProperty<double>(() => GetRepeatStartOffsetHours(), v => SetRepeatStartOffsetHours(v), null, null, null,
					() => IsRepeating() && GetRepeatStartType() == RepeatStartType.OffsetFromSunday, null, null, null)));
			parentGridPropertyItemList.Add(new TreeItem(ResourceStrings.TableWorkScheduleRepeatingStartDateTime(), repeatingStartGroup, GetRepeatStartDateTime(), SimulationStartDateTime,
				PropertyGridFeel.dateTime, ResourceStrings.TableWorkScheduleRepeatingStartDateTimeDesc(),
				new DelegatedProperty<DateTime>(() => GetRepeatStartDateTime(), v => SetRepeatStartDateTime(v), null, null, null,
					() => IsRepeating() && GetRepeatStartType() == RepeatStartType.SpecificDateTime, null, null, null)));
			// The start expression is editable only for a repeating schedule with an expression
			// start.
			repeatingStartExpressionDefinition.AddPropertyItems(parentGridPropertyItemList, repeatingStartGroup, ResourceStrings.TableWorkScheduleRepeatingStartDateTimeExpression(), ResourceStrings.TableWorkScheduleRepeatingStartDateTimeExpressionDesc(), ResourceStrings.Units(), ResourceStrings.UnitsDescription(), () => IsRepeating() && GetRepeatStartType() == RepeatStartType.DateTimeExpression);
			parentGridPropertyItemList.Add(new TreeItem(ResourceStrings.TableWorkScheduleOffsetCalculationType(),
																repeatingStartGroup,
																GetOffsetCalculationType(),
																DEFAULT_REPEATING_OFFSET_CALCULATION_TYPE,
																PropertyGridFeel.list,
																ResourceStrings.TableWorkScheduleOffsetCalculationTypeDesc(),
																new DelegatedProperty<RepeatingTableScheduleOffsetCalculationType>(
																	() => GetOffsetCalculationType(),
																	v => SetOffsetCalculationType(v),
																	null, null, null,
																	() => IsRepeating() && (GetRepeatStartType() == RepeatStartType.SpecificDateTime || GetRepeatStartType() == RepeatStartType.DateTimeExpression),
																	null, null, null)));

			var exceptionsGroup = new TreeItem(ResourceStrings.TableWorkScheduleExceptionTableName(), categoryGroup, ExceptionTableName, string.Empty,
				PropertyGridFeel.list, ResourceStrings.TableWorkScheduleExceptionTableNameDesc(),
				new DelegatedProperty<string>(() => ExceptionTableName, n => ExceptionTableName = n, null,
					() => GetTableNamesStringArray(), () => ExceptionTableNameString, null, null, null, null));
			parentGridPropertyItemList.Add(exceptionsGroup);
			// The exception expressions are enabled only while an exception table name is set.
			exceptionStartDateTimeExpressionDefinition.AddPropertyItems(parentGridPropertyItemList, exceptionsGroup, ResourceStrings.TableWorkScheduleExceptionStartDateTime(), ResourceStrings.TableWorkScheduleExceptionStartDateTimeDesc(), ResourceStrings.Units(), ResourceStrings.UnitsDescription(), IsUsingExceptions);
			exceptionEndDateTimeExpressionDefinition.AddPropertyItems(parentGridPropertyItemList, exceptionsGroup, ResourceStrings.TableWorkScheduleExceptionEndDateTime(), ResourceStrings.TableWorkScheduleExceptionEndDateTimeDesc(), ResourceStrings.Units(), ResourceStrings.UnitsDescription(), IsUsingExceptions);
			exceptionScheduleValueExpressionDefinition.AddPropertyItems(parentGridPropertyItemList, exceptionsGroup, ResourceStrings.TableWorkScheduleExceptionValue(), ResourceStrings.TableWorkScheduleExceptionValueDesc(), ResourceStrings.Units(), ResourceStrings.UnitsDescription(), IsUsingExceptions);
			exceptionCostMultiplierExpressionDefinition.AddPropertyItems(parentGridPropertyItemList, exceptionsGroup, ResourceStrings.TableWorkScheduleExceptionCostMultiplier(), ResourceStrings.TableWorkScheduleExceptionCostMultiplierDesc(), ResourceStrings.Units(), ResourceStrings.UnitsDescription(), IsUsingExceptions);
			return parentGridPropertyItemList;
		}

		void OnPropertyChanged(string propertyName, bool triggerGridRefresh = false)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			// Bumping the parent's sequence number marks the library structure as changed after
			// every property change.
			this._parent?.ApplyChanges(Storage.ObjectDefinition.ChangeFlags.LibraryStructureWithoutModelItem);
		}

		/// <summary>PropertyChanged event handler</summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Returns true if this object is contained by the specified object definition
		/// </summary>
		public bool IsOwnedBy(Bindings.ObjectDefinition propertyClient) => ReferenceEquals(propertyClient, _parent);

		/// <summary>
		/// Gets the listeners that refresh the expressions of this schedule when something they refer to changes.
		/// </summary>
		public IEnumerable<IParentChangeListener> Listeners
		{
			get
			{
				// Reassigning the same text re-parses the expression, so references to renamed
				// items are picked up.
				yield return ReferenceUpdateFactory.Create(startDateTimeExpressionDefinition.ExpressionObject, scope => startDateTimeExpressionDefinition.ExpressionText = startDateTimeExpressionDefinition.ExpressionText, null);
				yield return ReferenceUpdateFactory.Create(endDateTimeExpressionDefinition.ExpressionObject, scope => endDateTimeExpressionDefinition.ExpressionText = endDateTimeExpressionDefinition.ExpressionText, null);
				yield return ReferenceUpdateFactory.Create(scheduleValueExpressionDefinition.ExpressionObject, scope => scheduleValueExpressionDefinition.ExpressionText = scheduleValueExpressionDefinition.ExpressionText, null);
				yield return ReferenceUpdateFactory.Create(costMultiplierExpressionDefinition.ExpressionObject, scope => costMultiplierExpressionDefinition.ExpressionText = costMultiplierExpressionDefinition.ExpressionText, null);
				yield return ReferenceUpdateFactory.Create(repeatingIntervalExpressionDefinition.ExpressionObject, scope => repeatingIntervalExpressionDefinition.ExpressionText = repeatingIntervalExpressionDefinition.ExpressionText, null);
				yield return ReferenceUpdateFactory.Create(repeatingStartExpressionDefinition.ExpressionObject, scope => repeatingStartExpressionDefinition.ExpressionText = repeatingStartExpressionDefinition.ExpressionText, null);
				yield return ReferenceUpdateFactory.Create(exceptionStartDateTimeExpressionDefinition.ExpressionObject, scope => exceptionStartDateTimeExpressionDefinition.ExpressionText = exceptionStartDateTimeExpressionDefinition.ExpressionText, null);
				yield return ReferenceUpdateFactory.Create(exceptionEndDateTimeExpressionDefinition.ExpressionObject, scope => exceptionEndDateTimeExpressionDefinition.ExpressionText = exceptionEndDateTimeExpressionDefinition.ExpressionText, null);
				yield return ReferenceUpdateFactory.Create(exceptionScheduleValueExpressionDefinition.ExpressionObject, scope => exceptionScheduleValueExpressionDefinition.ExpressionText = exceptionScheduleValueExpressionDefinition.ExpressionText, null);
				yield return ReferenceUpdateFactory.Create(exceptionCostMultiplierExpressionDefinition.ExpressionObject, scope => exceptionCostMultiplierExpressionDefinition.ExpressionText = exceptionCostMultiplierExpressionDefinition.ExpressionText, null);
			}
		}

		/// <summary>
		/// Updates the value of any properties that are dependent upon other objects.
		/// </summary>
		public void Refresh(RefreshReason refreshLevel)
		{
			// A partial refresh always re-resolves. Otherwise only items that currently show an
			// error, or an unresolved table name, are re-resolved.
			if (refreshLevel == RefreshReason.Partial || TableNameString != null)
			{
				// Self-assignment re-runs the lookup and the error update.
				TableName = TableName;
			}
			if (refreshLevel == RefreshReason.Partial || startDateTimeExpressionDefinition.ExpressionDisplay != null)
			{
				startDateTimeExpressionDefinition.ExpressionText = startDateTimeExpressionDefinition.ExpressionText;
			}
			if (refreshLevel == RefreshReason.Partial || endDateTimeExpressionDefinition.ExpressionDisplay != null)
			{
				endDateTimeExpressionDefinition.ExpressionText = endDateTimeExpressionDefinition.ExpressionText;
			}
			if (refreshLevel == RefreshReason.Partial || scheduleValueExpressionDefinition.ExpressionDisplay != null)
			{
				scheduleValueExpressionDefinition.ExpressionText = scheduleValueExpressionDefinition.ExpressionText;
			}
			if (refreshLevel == RefreshReason.Partial || costMultiplierExpressionDefinition.ExpressionDisplay != null)
			{
				costMultiplierExpressionDefinition.ExpressionText = costMultiplierExpressionDefinition.ExpressionText;
			}
			if (refreshLevel == RefreshReason.Partial || repeatingIntervalExpressionDefinition.ExpressionDisplay != null)
			{
				repeatingIntervalExpressionDefinition.ExpressionText = repeatingIntervalExpressionDefinition.ExpressionText;
			}
			if (refreshLevel == RefreshReason.Partial || repeatingStartExpressionDefinition.ExpressionDisplay != null)
			{
				repeatingStartExpressionDefinition.ExpressionText = repeatingStartExpressionDefinition.ExpressionText;
			}
			if (refreshLevel == RefreshReason.Partial || ExceptionTableNameString != null)
			{
				ExceptionTableName = ExceptionTableName;
			}
			if (refreshLevel == RefreshReason.Partial || exceptionStartDateTimeExpressionDefinition.ExpressionDisplay != null)
			{
				exceptionStartDateTimeExpressionDefinition.ExpressionText = exceptionStartDateTimeExpressionDefinition.ExpressionText;
			}
			if (refreshLevel == RefreshReason.Partial || exceptionEndDateTimeExpressionDefinition.ExpressionDisplay != null)
			{
				exceptionEndDateTimeExpressionDefinition.ExpressionText = exceptionEndDateTimeExpressionDefinition.ExpressionText;
			}
			if (refreshLevel == RefreshReason.Partial || exceptionScheduleValueExpressionDefinition.ExpressionDisplay != null)
			{
				exceptionScheduleValueExpressionDefinition.ExpressionText = exceptionScheduleValueExpressionDefinition.ExpressionText;
			}
			if (refreshLevel == RefreshReason.Partial || exceptionCostMultiplierExpressionDefinition.ExpressionDisplay != null)
			{
				exceptionCostMultiplierExpressionDefinition.ExpressionText = exceptionCostMultiplierExpressionDefinition.ExpressionText;
			}
		}

		/// <summary>
		/// Update the value(s) of one or more dependent properties after a property has been modified.
		/// </summary>
		public void UpdateForParentObjectPropertyChange(PropertyDefinition propertyDefinition, ChangeScope refreshLevel)
		{
		}

		/// <summary>
		/// Update the value(s) of one or more dependent properties after a state has been modified.
		/// </summary>
		public void UpdateForParentObjectStateChange(StateVariableDefinition stateDefinition, ChangeScope refreshLevel)
		{
		}
		/// <summary>
		/// Update the value(s) of one or more dependent properties after an event has been modified.
		/// </summary>
		public void UpdateForParentObjectEventChange(EventDefinition eventDefinition, ChangeScope refreshLevel)
		{
		}

		/// <summary>
		/// Update the value(s) of one or more dependent properties after a member has been modified.
		/// </summary>
		public void UpdateForParentObjectMemberElementChange(ModelElement memberElementDefinition, ChangeScope refreshLevel)
		{
		}

		/// <summary>
		/// Update the value(s) of one or more dependent properties after a list has been modified.
		/// </summary>
		public void UpdateForParentObjectListChange(ObjectList listDefinition, ChangeScope refreshLevel)
		{
		}

		/// <summary>
		/// Update the value(s) of one or more dependent properties after a list tuple has been modified.
		/// </summary>
		public void UpdateForParentObjectListTupleChange(ObjectList listDefinition, TableRow tupleDetailsDefinition, ChangeScope refreshLevel)
		{
		}

		/// <summary>
		/// Update the value(s) of one or more dependent properties after a table has been modified.
		/// </summary>
		public void UpdateForParentObjectTableChange(BoundTable table, ChangeScope refreshLevel)
		{
			// A type-reference change to a bound table triggers a fresh lookup by name.
			if (table == tableDefinition && refreshLevel == ChangeScope.Scope2)
			{
				TableName = TableName;
			}
			if (table == exceptionTableDefinition && refreshLevel == ChangeScope.Scope2)
			{
				ExceptionTableName = ExceptionTableName;
			}
		}

		/// <summary>
		/// Update the value(s) of one or more dependent properties after a table column has been modified.
		/// </summary>
		public void UpdateForParentObjectTableColumnChange(BoundTable tableDefinition, PropertyDefinition columnDefinition, ChangeScope refreshLevel)
		{
		}

		/// <summary>
		/// Update the value(s) of one or more dependent properties after a table key has been modified.
		/// </summary>
		public void UpdateForParentObjectTableKeyChange(BoundTable tableDefinition, TableRow keyDefinition, PropertyInstance foreignKeyDefinition, ChangeScope refreshLevel)
		{
		}


		/// <summary>
		/// Update the value(s) of one or more dependent properties after a workSchedule has been modified.
		/// </summary>
		public void UpdateForParentObjectWorkScheduleChange(CalendarDefinition workScheduleDefinition, ChangeScope refreshLevel)
		{
		}


		/// <summary>
		/// Update the value(s) of one or more dependent properties after a day pattern has been modified.
		/// </summary>
		public void UpdateForParentObjectDayPatternChange(DayPattern2 weekPatternDefinition, ChangeScope refreshLevel)
		{
		}

		/// <summary>
		/// Update the value(s) of one or more dependent properties after a ChangeoverMatrix has been modified.
		/// </summary>
		public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix changeoverMatrixDefinition, ChangeScope refreshLevel)
		{
		}

		/// <summary>
		/// Update the value(s) of one or more dependent properties after a LookupTable has been modified.
		/// </summary>
		public void UpdateForParentObjectLookupTableChange(LookupTable lookupTableDefinition, ChangeScope refreshLevel)
		{
		}

		/// <summary>
		/// Update the value(s) of one or more dependent properties after a RateTable has been modified.
		/// </summary>
		public void UpdateForParentObjectRateTableChange(RateTable rateTableDefinition, ChangeScope refreshLevel)
		{
		}

		/// <summary>
		/// Update the value(s) of one or more dependent properties after a NeuralNetwork has been modified.
		/// </summary>
		public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel neuralNetworkModelDefinition, ChangeScope refreshLevel)
		{
		}

		/// <summary>
		/// Update the value(s) of one or more dependent properties after a Token has been modified.
		/// </summary>
		public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition tokenDefinition, ChangeScope refreshLevel)
		{
		}

		/// <summary>
		/// Update the value(s) of one or more dependent properties after an associated library has been modified.
		/// </summary>
		public void UpdateForParentObjectLibraryDefinitionChange(Storage.ObjectDefinition workScheduleDefinition, ChangeScope refreshLevel)
		{
		}

		/// <summary>
		/// Update the value(s) of one or more dependent properties after an transfer node has been modified.
		/// </summary>
		public void UpdateForParentObjectTransferPointChange(ExternalNodeElement transferPointDefinition, ChangeScope refreshLevel)
		{
		}

		/// <summary>
		/// Update the value(s) of one or more dependent properties after an expression function has been modified.
		/// </summary>
		public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunction expressionFunctionDefinition, ChangeScope refreshLevel)
		{
		}

		/// <summary>
		/// Update the value(s) of one or more dependent properties after an input parameter has been modified.
		/// </summary>
		public void UpdateForParentObjectInputParameterChange(InputParameter inputParameterDefinition, ChangeScope refreshLevel)
		{
		}

		/// <summary>
		/// Update the value(s) of one or more dependent properties after the element function name has changed.
		/// </summary>
		public void UpdateForParentElementFunctionHasDuplicateName(string oldFunctionName)
		{
		}

		/// <summary>
		/// Collects all referenced objects in this instance.
		/// </summary>
		/// <param name="callback">The collector to notify of every referenced object found.</param>
		public void CollectReferencedObjects(IReferenceCollector callback)
		{
		}

		#region IItem implementation

		///<summary>Item object to place in Model Tree</summary>
		public object Item => this;

		///<summary>Grouping of this item for componentization</summary>
		public string Group => ResourceStrings.TableWorkScheduleGroup();

		///<summary>Importance of this item's group for componentization</summary>
		public int GroupImportance => 0;

		///<summary>Display Name of this object in the Model Tree</summary>
		public string DisplayName => Name;

		///<summary>Tool Tip description of this object in the Model Tree</summary>
		public string Description => string.Empty;

		///<summary>Name of the type of object.  This value is displayed in the Model Browse Dialog.</summary>
		public string ObjectType => ResourceStrings.TableWorkScheduleObjectType();

		///<summary>Category for this object. This value is displayed in the Model Browse Dialog.</summary>
		public string Category => string.Empty;

		///<summary>Current Icon Index</summary>
		public int IconIndex => 21;

		///<summary>Current State Icon Index</summary>
		public int StateIconIndex => 0;

		///<summary>Icon to display in the Model Tree</summary>
		public Image Icon => null;

		///<summary>Summary to display in the Model Tree</summary>
		public string Summary
			=>
			!string.IsNullOrWhiteSpace(ExceptionTableName)
				? String.Format(ResourceStrings.TableWorkScheduleSummaryWithException(),
					string.IsNullOrWhiteSpace(TableName) ? ResourceStrings.TableWorkScheduleSummaryUnspecified() : TableName,
					string.IsNullOrWhiteSpace(StartDateTimeExpression) ? ResourceStrings.TableWorkScheduleSummaryUnspecified() : StartDateTimeExpression,
					string.IsNullOrWhiteSpace(EndDateTimeExpression) ? ResourceStrings.TableWorkScheduleSummaryUnspecified() : EndDateTimeExpression,
					string.IsNullOrWhiteSpace(ScheduleValueExpression) ? ResourceStrings.TableWorkScheduleSummaryUnspecified() : ScheduleValueExpression,
					string.IsNullOrWhiteSpace(ExceptionTableName) ? ResourceStrings.TableWorkScheduleSummaryUnspecified() : ExceptionTableName,
					string.IsNullOrWhiteSpace(ExceptionStartDateTimeExpression) ? ResourceStrings.TableWorkScheduleSummaryUnspecified() : ExceptionStartDateTimeExpression,
					string.IsNullOrWhiteSpace(ExceptionEndDateTimeExpression) ? ResourceStrings.TableWorkScheduleSummaryUnspecified() : ExceptionEndDateTimeExpression,
					string.IsNullOrWhiteSpace(ExceptionScheduleValueExpression) ? ResourceStrings.TableWorkScheduleSummaryUnspecified() : ExceptionScheduleValueExpression)
				: String.Format(ResourceStrings.TableWorkScheduleSummary(),
					string.IsNullOrWhiteSpace(TableName) ? ResourceStrings.TableWorkScheduleSummaryUnspecified() : TableName,
					string.IsNullOrWhiteSpace(StartDateTimeExpression) ? ResourceStrings.TableWorkScheduleSummaryUnspecified() : StartDateTimeExpression,
					string.IsNullOrWhiteSpace(EndDateTimeExpression) ? ResourceStrings.TableWorkScheduleSummaryUnspecified() : EndDateTimeExpression,
					string.IsNullOrWhiteSpace(ScheduleValueExpression) ? ResourceStrings.TableWorkScheduleSummaryUnspecified() : ScheduleValueExpression);

		/// <summary>
		/// Rename this object with the new name and notify the containing parent of the name change
		/// </summary>
		public void Rename(string name) => Name = name;

		/// <summary>
		/// Must return whether the object can be renamed based on the proposed_name passed in
		/// </summary>
		public bool CanRenameTo(string proposed_name, ref string error_message)
		{
			// The general name rules are checked first.
			string reason = null;
			if (!NameValidator.IsValidName(proposed_name, ref reason))
			{
				error_message = reason;
				return false;
			}
			// A change in case only skips the identifier check. Example: renaming "Shift" to
			// "shift" is allowed.
			if (!StringExtensions.IsSameIgnoreCaseAlt(Name, proposed_name) && !_parent.IsValidIdentifier(proposed_name, ref error_message))
				return false;
			return true;
		}

		#endregion

		#region Serialization

		internal void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("TableSchedule");
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "Name", Name);
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "TableName", TableName);
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "StartDateTime", StartDateTimeExpression);
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "EndDateTime", EndDateTimeExpression);
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "ScheduleValue", ScheduleValueExpression);
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "CostMultiplier", CostMultiplierExpression);

			XmlFormatter.WriteAttributeIfNotEmpty(writer, "ExceptionTableName", ExceptionTableName);
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "ExceptionStartDateTime", ExceptionStartDateTimeExpression);
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "ExceptionEndDateTime", ExceptionEndDateTimeExpression);
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "ExceptionScheduleValue", ExceptionScheduleValueExpression);
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "ExceptionCostMultiplier", ExceptionCostMultiplierExpression);

			XmlFormatter.WriteBoolAttributeIfTrue(writer, "Repeating", IsRepeating());
			// Defaults are left out of the XML. The reader keeps the editor's default when an
			// attribute is absent.
			if (this.RepeatingIntervalSize != DEFAULT_REPEAT_INTERVAL)
				XmlFormatter.WriteAttributeIfNotEmpty(writer, "RepeatingIntervalSize", RepeatingIntervalSize);
			// The unit code is written only when it differs from 0.
			XmlFormatter.WriteIntAttributeIfChanged(writer, "RepeatingIntervalType", repeatingIntervalExpressionDefinition.GetUnitCode(), DEFAULT_REPEATING_INTERVAL_TYPE);

			// The start type, offset and start date-time are always written.
			XmlFormatter.WriteEnumAttribute<RepeatStartType>(writer, "RepeatingStartType", GetRepeatStartType());
			XmlFormatter.WriteDoubleAttribute(writer, "RepeatingStartOffsetHours", GetRepeatStartOffsetHours(), 0.0);
			XmlFormatter.WriteDateTimeAttribute(writer, "RepeatingStartDateTime", GetRepeatStartDateTime());
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "RepeatingStartExpression", RepeatingStartExpression);

			// The offset calculation type is written only when it is not Default.
			if (GetOffsetCalculationType() != RepeatingTableScheduleOffsetCalculationType.Default)
				XmlFormatter.WriteEnumAttribute<RepeatingTableScheduleOffsetCalculationType>(writer, "RepeatingOffsetCalculationType", GetOffsetCalculationType());

			writer.WriteEndElement();
		}

		private void ReadXml(XmlReader reader, XmlReadContext context)
		{
			XmlFormatter.ReadSimpleElement(reader, "TableSchedule", (rdr) =>
			{
				XmlFormatter.ReadBoolAttribute(reader, "Name", (string v) => Name = v);
				XmlFormatter.ReadBoolAttribute(reader, "TableName", (string v) => TableName = v);
				XmlFormatter.ReadBoolAttribute(reader, "StartDateTime", (string v) => StartDateTimeExpression = v);
				XmlFormatter.ReadBoolAttribute(reader, "EndDateTime", (string v) => EndDateTimeExpression = v);
				XmlFormatter.ReadBoolAttribute(reader, "ScheduleValue", (string v) => ScheduleValueExpression = v);
				XmlFormatter.ReadBoolAttribute(reader, "CostMultiplier", (string v) => CostMultiplierExpression = v);

				XmlFormatter.ReadBoolAttribute(reader, "ExceptionTableName", (string v) => ExceptionTableName = v);
				XmlFormatter.ReadBoolAttribute(reader, "ExceptionStartDateTime", (string v) => ExceptionStartDateTimeExpression = v);
				XmlFormatter.ReadBoolAttribute(reader, "ExceptionEndDateTime", (string v) => ExceptionEndDateTimeExpression = v);
				XmlFormatter.ReadBoolAttribute(reader, "ExceptionScheduleValue", (string v) => ExceptionScheduleValueExpression = v);
				XmlFormatter.ReadBoolAttribute(reader, "ExceptionCostMultiplier", (string v) => ExceptionCostMultiplierExpression = v);

				XmlFormatter.ReadBoolAttribute(reader, "Repeating", (bool v) => SetRepeating(v));
				XmlFormatter.ReadBoolAttribute(reader, "RepeatingIntervalSize", (string v) => RepeatingIntervalSize = v);
				XmlFormatter.ReadBoolAttribute(reader, "RepeatingIntervalType", (int v) => repeatingIntervalExpressionDefinition.SetUnitFromText(ComponentExtensions.UnitConversions.UnitName(UnitType.Time, v), UnitType.Time));
				XmlFormatter.ReadBoolAttribute<RepeatStartType>(reader, "RepeatingStartType", (v) => SetRepeatStartType(v));
				XmlFormatter.ReadBoolAttribute(reader, "RepeatingStartOffsetHours", (double v) => SetRepeatStartOffsetHours(v));
				XmlFormatter.ReadBoolAttribute(reader, "RepeatingStartDateTime", (DateTime v) => SetRepeatStartDateTime(v));
				XmlFormatter.ReadBoolAttribute(reader, "RepeatingStartExpression", (string v) => RepeatingStartExpression = v);
				XmlFormatter.ReadBoolAttribute<RepeatingTableScheduleOffsetCalculationType>(reader, "RepeatingOffsetCalculationType", (v) => SetOffsetCalculationType(v));

				// A true value of RebasePeriodDurationToStartTime selects the Absolute offset
				// calculation. A false value leaves alone whatever RepeatingOffsetCalculationType
				// set above. This read comes after that one, so a true value wins over it.
				XmlFormatter.ReadBoolAttribute(
					reader,
					"RebasePeriodDurationToStartTime",
					(bool v) =>
					{
						if (v)
						{
							SetOffsetCalculationType(RepeatingTableScheduleOffsetCalculationType.Absolute);
						}
					});
			}, null);
		}

		internal static TableSchedule CreateFromXml(XmlReader reader, XmlReadContext context, Storage.ObjectDefinition parent, TableScheduleList tableSchedules)
		{
			if (reader.Name == "TableSchedule")
			{
				// The constructor gives a unique name, which the stored Name attribute then
				// replaces if it is not a duplicate.
				TableSchedule definition = new TableSchedule(parent);
				definition.ReadXml(reader, context);
				return definition;
			}
			// Any other element name gives null and leaves the reader untouched.
			return null;
		}
		#endregion

	}
}
