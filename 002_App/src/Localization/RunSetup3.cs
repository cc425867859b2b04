/*
 * Holds one model's run settings and reads and writes them as a single XML element: when a run
 * starts and ends, replication and risk-analysis options, interactive pacing, display units for
 * twelve kinds of quantity, and a map location. The constructor registers the instance with the
 * session's model tables and seeds a one-day run that starts on the first Monday on or after
 * today. Most setters report the change to the session through NotifyChanged. The start, end and
 * duration fields are kept consistent with each other and, while a run exists, pushed into that
 * run's clock. Each display-unit setter caches a unit name and resets a NaN-marked conversion
 * factor, which the Scale methods then recompute lazily. ReadSettingsXml first applies defaults
 * and an infinite end, and then lets attributes and child elements override them.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Xml;
using App.Experiments;
using Buffers;
using Constraints;
using Expressions2;
using Schedules;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Storage;
using Support;
using Tables;
using Xml;
using UnitConversions = ComponentExtensions.UnitConversions;
using LicenseManager = Schedules.LicenseManager;
using Calendar = Constraints.Calendar;

namespace Localization
{
	/// <summary>
	/// Each instance is bound to one ModelSession for its whole life and adds itself to that
	/// session's model tables while it is being constructed.
	/// </summary>
	internal class RunSetup3
	{
		/// <summary>
		/// Element name that WriteSettingsXml opens and ReadSettingsXml expects.
		/// </summary>
		private const string ElementName = "RunSetup";
		/// <summary>
		/// Both the getter and the setter of FrameInterval apply this floor, so a stored zero or
		/// negative interval reads back as 1e-09.
		/// </summary>
		private const double MinimumFrameInterval = 1e-09;
		public const int DefaultCalendarEventsBetweenCallbacks = 32;
		public const int DefaultMinCallbacksPerSecond = 5;
		/// <summary>
		/// These defaults also serve as baselines in WriteSettingsXml: a setting equal to its
		/// default is left out of the XML. The field initializers below give the same defaults, so
		/// a missing attribute reads back unchanged.
		/// </summary>
		private const StatisticConfidenceIntervalType DefaultConfidenceIntervalType = StatisticConfidenceIntervalType.NinetyFivePercent;
		private const int DefaultRiskReplications = 10;
		private const WarningNotificationLevel DefaultWarningNotificationLevel = WarningNotificationLevel.ShowPopup;
		public const bool DefaultConstraintChecking = true;
		internal const double DefaultUpdateInterval = 1.0;
		private const int DefaultNeuralNetworkReplicationNumber = 0;

		/// <summary>
		/// Unit kinds for the twelve display-unit slots. Each slot keeps a sub-type id, a cached
		/// unit name and a cached conversion factor. The fourth slot holds currency, and the fifth
		/// holds currency per time unit.
		/// </summary>
		private const UnitType TimeUnitType = UnitType.Time;
		private const UnitType RateUnitType = UnitType.TravelRate;
		private const UnitType LengthUnitType = UnitType.Length;
		private const UnitType FourthUnitType = UnitType.Currency;
		private const UnitType FifthUnitType = UnitType.CurrencyPerTimeUnit;
		private const UnitType VolumeUnitType = UnitType.Volume;
		private const UnitType MassUnitType = UnitType.Mass;
		private const UnitType VolumeFlowUnitType = UnitType.VolumeFlowRate;
		private const UnitType MassFlowUnitType = UnitType.MassFlowRate;
		private const UnitType TenthUnitType = UnitType.TravelAcceleration;
		private const UnitType AreaUnitType = UnitType.Area;
		private const UnitType AreaFlowUnitType = UnitType.AreaFlowRate;

		/// <summary>
		/// Receives change notifications and supplies the current run, its clock and the object
		/// definition.
		/// </summary>
		private readonly ModelSession session;
		/// <summary>
		/// Run length from startTime to endTime. The StartTime, EndTime and EndTimeHours setters
		/// keep this value, startTime and endTime consistent with one another.
		/// </summary>
		private double endTimeHours;
		private int endTimeUnitSubType;
		private DateTime startTime;
		private DateTime endTime;
		private RunStartType runStartType;
		private RunStartCurrentTimeType runStartCurrentTimeType;
		private RunEndType runEndType;
		/// <summary>
		/// System time-zone id that ComputeStartTime uses for the current time; null means the
		/// local clock is used.
		/// </summary>
		private string truncateTimeZone;
		/// <summary>
		/// Created as the last step of the constructor, so it is null until construction finishes.
		/// </summary>
		private CompatibilitySettings extraSettings;
		private double freezePeriod;
		private bool disableRandomness;
		private ModelLoadAction loadAction;
		private int concurrentReplicationLimit;
		private bool logInteractiveRuntimeData;
		private bool stopAtEndOfRun;
		private bool generateProfileReport;
		private int neuralNetworkReplicationNumber;
		private bool realTimeClock;
		private int updateIntervalUnitSubType;
		private readonly Calendars.UnitConversions unitConversions;
		private int timeUnitSubType;
		private int lengthUnitSubType;
		private int rateUnitSubType;
		private int tenthUnitSubType;
		private int fourthUnitSubType;
		private int fifthUnitSubType;
		private int areaUnitSubType;
		private int areaFlowUnitSubType;
		private int volumeUnitSubType;
		private int volumeFlowUnitSubType;
		private int massUnitSubType;
		private int massFlowUnitSubType;
		private string timeUnits;
		private string lengthUnits;
		private string rateUnits;
		private string tenthUnits;
		private string fourthUnits;
		private string fifthUnits;
		private string areaUnits;
		private string areaFlowUnits;
		private string volumeUnits;
		private string volumeFlowUnits;
		private string massUnits;
		private string massFlowUnits;
		/// <summary>
		/// WriteSettingsXml saves this value multiplied by 36000, so the default is written as
		/// AnimationInterval 1 (2.777…e-05 × 36000 = 1.0).
		/// </summary>
		private double frameInterval = 2.777777777777778e-05;
		private int calendarEventsBetweenCallbacks = DefaultCalendarEventsBetweenCallbacks;
		private int minCallbacksPerSecond = DefaultMinCallbacksPerSecond;
		/// <summary>
		/// The default of 1 differs from the baseline of 0 that WriteSettingsXml compares against,
		/// so a freshly created setup writes a ReplicationNumber attribute.
		/// </summary>
		private int specificReplicationNumber = 1;
		private StatisticConfidenceIntervalType confidenceIntervalType = DefaultConfidenceIntervalType;
		private int riskReplications = DefaultRiskReplications;
		private WarningNotificationLevel warningNotificationLevel = DefaultWarningNotificationLevel;
		private bool exhaustiveConstraintChecking = DefaultConstraintChecking;
		private double updateInterval = DefaultUpdateInterval;
		/// <summary>
		/// NaN marks a factor that has not been computed yet. Each Scale method fills in its factor
		/// on first use, and the matching sub-type setter resets it to NaN.
		/// </summary>
		private double timeFactor = double.NaN;
		private double lengthFactor = double.NaN;
		private double rateFactor = double.NaN;
		private double tenthFactor = double.NaN;
		private double fourthFactor = double.NaN;
		private double fifthFactor = double.NaN;
		private double areaFactor = double.NaN;
		private double areaFlowFactor = double.NaN;
		private double volumeFactor = double.NaN;
		private double volumeFlowFactor = double.NaN;
		private double massFactor = double.NaN;
		private double massFlowFactor = double.NaN;
		/// <summary>
		/// Holds the latitude and longitude that are saved as attributes and restored together
		/// through SetCenter when the settings are read.
		/// </summary>
		private readonly MercatorProjection projection = new MercatorProjection();

		/// <summary>
		/// The order of the steps matters. Unit conversions exist before registration, the start
		/// type is set before the times, and extraSettings is created last. Any of the start-type
		/// setters throws if the session already has an active run.
		/// </summary>
		public RunSetup3(ModelSession y)
		{
			session = y;
			// Passed as a callback, so the session's currency filter is looked up each time it is
			// needed rather than captured now.
			unitConversions = new Calendars.UnitConversions(new Func<Calendars.CallbackSource>(GetCurrencySource));
			y.GetModelTables().Add(this);
			// The property setters are used here, so each assignment also raises a change
			// notification on the session.
			RunStartType = RunStartType.ModelValue;
			SetRunStartCurrentTimeType(RunStartCurrentTimeType.Second);
			// The end type is set to Time before StartTime so that the StartTime setter takes its
			// fixed-end branch. At that point endTime is still DateTime.MinValue. The EndTime
			// assignment that follows then sets a one-day span, so endTimeHours becomes 24.
			RunEndType = RunEndType.Time;
			StartTime = GetCurrentWeekStart();
			EndTime = StartTime.AddDays(1.0);
			extraSettings = new CompatibilitySettings(this);
		}

		/// <summary>
		/// Drops the time of day and steps forward one day at a time, at most six steps. A Monday
		/// input returns its own midnight; a Wednesday input returns the following Monday, five
		/// days later.
		/// </summary>
		public static DateTime FirstMondayOnOrAfter(DateTime y)
		{
			DateTime result = y.Date;
			while (result.DayOfWeek != DayOfWeek.Monday)
			{
				result = result.AddDays(1.0);
			}
			return result;
		}

		internal static DateTime GetCurrentWeekStart()
		{
			// Marks the local now as Unspecified, so the seeded start time carries no local or UTC
			// kind.
			return FirstMondayOnOrAfter(DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified));
		}

		/// <summary>
		/// Every change report goes through the session. Callers that pass no flag report a plain
		/// Settings change.
		/// </summary>
		internal void NotifyChanged(ObjectDefinition.ChangeFlags y = ObjectDefinition.ChangeFlags.Settings)
		{
			session.ApplyDefinitionChange(y);
		}

		public CompatibilitySettings GetExtraSettings()
		{
			return extraSettings;
		}

		public void SetExtraSettings(CompatibilitySettings y)
		{
			extraSettings = y;
			NotifyChanged(ObjectDefinition.ChangeFlags.Settings);
		}

		/// <summary>
		/// Notifies only when the value actually changes. Unlike SetRunStartCurrentTimeType, it
		/// does not refuse changes during an active run.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public RunStartType RunStartType
		{
			get
			{
				return runStartType;
			}
			set
			{
				if (runStartType != value)
				{
					runStartType = value;
					NotifyChanged();
				}
			}
		}

		[Obfuscation(Exclude = true)]
		public RunEndType RunEndType
		{
			get
			{
				return runEndType;
			}
			set
			{
				if (runEndType != value)
				{
					runEndType = value;
					// While a run exists, the end is first clamped so it is not earlier than the
					// clock's current time. The clock is then held only when the new end type is
					// Infinite.
					if (session.currentRun != null)
					{
						ClampEndTime();
						session.currentRun.Clock().SetHeld(value == RunEndType.Infinite);
					}
					NotifyChanged();
				}
			}
		}

		[Obfuscation(Exclude = true)]
		public DateTime StartTime
		{
			get
			{
				return startTime;
			}
			set
			{
				// The start cannot move while a run is active; the setter throws
				// InvalidOperationException instead.
				if (session.HasActiveRun())
				{
					throw new InvalidOperationException();
				}
				startTime = value;
				// With a fixed end date the end stays put and the duration is recomputed. For
				// example, moving the start 2 hours later shortens endTimeHours by 2.
				if (RunEndType == RunEndType.Time)
				{
					TimeSpan timeSpan = endTime - startTime;
					endTimeHours = timeSpan.TotalHours;
				}
				else
				{
					// For the Length and Infinite end types the duration is kept and the end date
					// moves with the start. For example, a start at 00:00 with 48 hours gives an
					// end at 00:00 two days later.
					TimeSpan timeSpan2 = TimeConversion.HoursToTimeSpan(endTimeHours);
					// The room left before DateTime.MaxValue is compared first, so an end that
					// would overflow the addition is stored as MaxValue instead.
					TimeSpan timeSpan3 = DateTime.MaxValue - startTime;
					if (timeSpan2 > timeSpan3)
					{
						endTime = DateTime.MaxValue;
					}
					else
					{
						endTime = startTime + timeSpan2;
					}
				}
				NotifyChanged();
			}
		}

		public RunStartCurrentTimeType GetRunStartCurrentTimeType()
		{
			return runStartCurrentTimeType;
		}

		public void SetRunStartCurrentTimeType(RunStartCurrentTimeType y)
		{
			if (session.HasActiveRun())
			{
				throw new InvalidOperationException();
			}
			runStartCurrentTimeType = y;
			NotifyChanged();
		}

		public string GetTruncateTimeZone()
		{
			return truncateTimeZone;
		}

		public void SetTruncateTimeZone(string y)
		{
			if (session.HasActiveRun())
			{
				throw new InvalidOperationException();
			}
			truncateTimeZone = y;
			NotifyChanged();
		}

		/// <summary>
		/// The number shown in the old unit is kept and reinterpreted in the new unit, so the
		/// duration changes. For example, if the run shows as 2 in the old unit, it becomes 2 of
		/// the new unit.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public int EndTimeUnitSubType
		{
			get
			{
				return endTimeUnitSubType;
			}
			set
			{
				if (endTimeUnitSubType != value)
				{
					// Read in the old unit before the field changes; after the field changes,
					// converting back to hours uses the new unit.
					double y = UnitConversions.FromBaseUnits(TimeUnitType, endTimeUnitSubType, null, EndTimeHours);
					endTimeUnitSubType = value;
					EndTimeHours = UnitConversions.ToBaseUnits(TimeUnitType, endTimeUnitSubType, null, y);
					NotifyChanged();
				}
			}
		}

		[Obfuscation(Exclude = true)]
		public double EndTimeHours
		{
			get
			{
				return endTimeHours;
			}
			set
			{
				// The stored hours are written first, but assigning EndTime below recomputes them
				// from the resulting dates. A saturated end therefore replaces the requested value
				// with the span to DateTime.MaxValue.
				endTimeHours = value;
				DateTime newEndTime = endTime;
				// Huge or non-finite hour values make the conversion or the addition throw; both
				// cases saturate to DateTime.MaxValue.
				try
				{
					newEndTime = StartTime + TimeConversion.HoursToTimeSpan(endTimeHours);
				}
				catch (ArgumentOutOfRangeException)
				{
					newEndTime = DateTime.MaxValue;
				}
				catch (OverflowException)
				{
					newEndTime = DateTime.MaxValue;
				}
				// Assigning through the EndTime property also updates the run clock when a run
				// exists, and that setter raises its own notification.
				EndTime = newEndTime;
				NotifyChanged();
			}
		}

		[Obfuscation(Exclude = true)]
		public DateTime EndTime
		{
			get
			{
				return endTime;
			}
			set
			{
				endTime = value;
				// Keeps endTimeHours equal to the span between the dates. For example, an end 36
				// hours after the start gives 36.
				TimeSpan timeSpan = endTime - startTime;
				endTimeHours = timeSpan.TotalHours;
				// The end is clamped to the clock's current time before it is handed to the clock,
				// so a running clock never receives an end that has already passed.
				if (session.currentRun != null)
				{
					ClampEndTime();
					session.currentRun.Clock().SetEndTime(endTime);
				}
				NotifyChanged();
			}
		}

		/// <summary>
		/// Needs session.currentRun to be non-null. When the end is in the past, it reassigns
		/// EndTime to the current time. That nested setter call clamps again, finds nothing earlier
		/// than now, and sets the same end on the clock.
		/// </summary>
		private void ClampEndTime()
		{
			Calendar calendar = session.currentRun.Clock();
			if (EndTime < calendar.CurrentTime())
			{
				EndTime = calendar.CurrentTime();
			}
		}

		/// <summary>
		/// Folds the start type and the truncation setting into one combined enum. A Current start
		/// yields one value per truncation level. Any value not listed throws
		/// InvalidOperationException.
		/// </summary>
		public GalteZa.RunStartingTimeType GetRunStartingTimeType()
		{
			GalteZa.RunStartingTimeType result;
			switch (RunStartType)
			{
			case RunStartType.ModelValue:
				result = GalteZa.RunStartingTimeType.ModelValue;
				break;
			case RunStartType.Current:
				switch (GetRunStartCurrentTimeType())
				{
				case RunStartCurrentTimeType.Second:
					result = GalteZa.RunStartingTimeType.CurrentSecond;
					break;
				case RunStartCurrentTimeType.Minute:
					result = GalteZa.RunStartingTimeType.CurrentMinute;
					break;
				case RunStartCurrentTimeType.Hour:
					result = GalteZa.RunStartingTimeType.CurrentHour;
					break;
				case RunStartCurrentTimeType.Day:
					result = GalteZa.RunStartingTimeType.CurrentDay;
					break;
				case RunStartCurrentTimeType.Week:
					result = GalteZa.RunStartingTimeType.CurrentWeek;
					break;
				case RunStartCurrentTimeType.Month:
					result = GalteZa.RunStartingTimeType.CurrentMonth;
					break;
				case RunStartCurrentTimeType.Year:
					result = GalteZa.RunStartingTimeType.CurrentYear;
					break;
				default:
					throw new InvalidOperationException();
				}
				break;
			default:
				throw new InvalidOperationException();
			}
			return result;
		}

		/// <summary>
		/// Splits the combined enum back into the start type and the truncation setting. The start
		/// type is set first, and both setters notify the session.
		/// </summary>
		public void SetRunStartingTimeType(GalteZa.RunStartingTimeType y)
		{
			RunStartType startType;
			if (y == GalteZa.RunStartingTimeType.ModelValue)
			{
				startType = RunStartType.ModelValue;
			}
			else
			{
				startType = RunStartType.Current;
			}
			RunStartType = startType;
			RunStartCurrentTimeType truncateCurrentTo;
			switch (y)
			{
			// ModelValue and any unlisted value keep the existing truncation. Passing the existing
			// truncation back in still notifies, and it throws during an active run.
			default:
				truncateCurrentTo = GetRunStartCurrentTimeType();
				break;
			case GalteZa.RunStartingTimeType.CurrentSecond:
				truncateCurrentTo = RunStartCurrentTimeType.Second;
				break;
			case GalteZa.RunStartingTimeType.CurrentMinute:
				truncateCurrentTo = RunStartCurrentTimeType.Minute;
				break;
			case GalteZa.RunStartingTimeType.CurrentHour:
				truncateCurrentTo = RunStartCurrentTimeType.Hour;
				break;
			case GalteZa.RunStartingTimeType.CurrentDay:
				truncateCurrentTo = RunStartCurrentTimeType.Day;
				break;
			case GalteZa.RunStartingTimeType.CurrentWeek:
				truncateCurrentTo = RunStartCurrentTimeType.Week;
				break;
			case GalteZa.RunStartingTimeType.CurrentMonth:
				truncateCurrentTo = RunStartCurrentTimeType.Month;
				break;
			case GalteZa.RunStartingTimeType.CurrentYear:
				truncateCurrentTo = RunStartCurrentTimeType.Year;
				break;
			}
			SetRunStartCurrentTimeType(truncateCurrentTo);
		}

		/// <summary>
		/// For a Current start, this takes now and truncates it to the chosen precision. For any
		/// other start type it returns the stored StartTime without change.
		/// </summary>
		public DateTime ComputeStartTime()
		{
			if (runStartType == RunStartType.Current)
			{
				DateTime dateTime = DateTime.Now;
				// When a zone id is set, UTC now is converted into that zone. Without one, the
				// machine's local time is used.
				if (GetTruncateTimeZone() != null)
				{
					try
					{
						TimeZoneInfo destinationTimeZone = TimeZoneInfo.FindSystemTimeZoneById(GetTruncateTimeZone());
						dateTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, destinationTimeZone);
					}
					catch (TimeZoneNotFoundException)
					{
						// An unknown zone id is rethrown as a runtime exception whose message
						// includes the id.
						throw new GalteZa.DorvetecRuntimeException(string.Format(ResourceStrings.ErrorInvalidTimeZoneForUseCurrentStartType(), GetTruncateTimeZone()));
					}
				}
				// Each level zeroes every smaller field. The Week level goes back to the preceding
				// Sunday, because DayOfWeek counts from Sunday = 0: a Wednesday at 14:30 becomes
				// Sunday at midnight, three days earlier. Unlisted values return now without
				// truncation.
				return GetRunStartCurrentTimeType() switch
				{
					RunStartCurrentTimeType.Second => new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second), 
					RunStartCurrentTimeType.Minute => new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, 0), 
					RunStartCurrentTimeType.Hour => new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 0, 0), 
					RunStartCurrentTimeType.Day => new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 0, 0, 0), 
					RunStartCurrentTimeType.Week => new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 0, 0, 0) - TimeSpan.FromDays((int)dateTime.DayOfWeek), 
					RunStartCurrentTimeType.Month => new DateTime(dateTime.Year, dateTime.Month, 1, 0, 0, 0), 
					RunStartCurrentTimeType.Year => new DateTime(dateTime.Year, 1, 1, 0, 0, 0), 
					_ => dateTime, 
				};
			}
			return StartTime;
		}

		/// <summary>
		/// Only a Current start is overwritten. Through the StartTime setter this throws during an
		/// active run and, for a fixed end date, recomputes the duration.
		/// </summary>
		public void ApplyStartTime()
		{
			if (runStartType == RunStartType.Current)
			{
				StartTime = ComputeStartTime();
			}
		}

		public double GetFreezePeriod()
		{
			return freezePeriod;
		}

		/// <summary>
		/// Notifies with the Entities and NodeLists flags instead of Settings, and accepts any
		/// value without a range check.
		/// </summary>
		public void SetFreezePeriod(double y)
		{
			freezePeriod = y;
			NotifyChanged(ObjectDefinition.ChangeFlags.Entities | ObjectDefinition.ChangeFlags.NodeLists);
		}

		/// <summary>
		/// Reads and writes go through the 1e-09 floor. No change notification is raised.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public double FrameInterval
		{
			get
			{
				return Math.Max(MinimumFrameInterval, frameInterval);
			}
			set
			{
				frameInterval = Math.Max(MinimumFrameInterval, value);
			}
		}

		/// <summary>
		/// The value is clamped to the range 1 to 1000: 0 becomes 1, and 5000 becomes 1000.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public int CalendarEventsBetweenCallbacksForInteractiveRun
		{
			get
			{
				return calendarEventsBetweenCallbacks;
			}
			set
			{
				calendarEventsBetweenCallbacks = Math.Min(1000, Math.Max(1, value));
			}
		}

		/// <summary>
		/// Stored without a range check or a change notification.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public int MinCallbacksPerSecond
		{
			get
			{
				return minCallbacksPerSecond;
			}
			set
			{
				minCallbacksPerSecond = value;
			}
		}

		[Obfuscation(Exclude = true)]
		public bool DisableRandomness
		{
			get
			{
				return disableRandomness;
			}
			set
			{
				disableRandomness = value;
				NotifyChanged();
			}
		}

		/// <summary>
		/// Stored without a range check; the session is notified of the change.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public int SpecificReplicationNumber
		{
			get
			{
				return specificReplicationNumber;
			}
			set
			{
				specificReplicationNumber = value;
				NotifyChanged();
			}
		}

		[Obfuscation(Exclude = true)]
		public ModelLoadAction LoadAction
		{
			get
			{
				return loadAction;
			}
			set
			{
				loadAction = value;
				NotifyChanged();
			}
		}

		public StatisticConfidenceIntervalType GetConfidenceIntervalType()
		{
			return confidenceIntervalType;
		}

		/// <summary>
		/// Every bound table from the object definition's schedule helper refreshes its columns so
		/// that it picks up the new confidence level. This step is skipped while there is no
		/// session or no definition.
		/// </summary>
		public void SetConfidenceIntervalType(StatisticConfidenceIntervalType y)
		{
			confidenceIntervalType = y;
			if (session != null && session.GetObjectDefinition() != null)
			{
				foreach (BoundTable item in session.GetObjectDefinition().GetScheduleHelper())
				{
					item.RefreshColumns();
				}
			}
			NotifyChanged(ObjectDefinition.ChangeFlags.NodeLists);
		}

		public int GetRiskReplications()
		{
			return riskReplications;
		}

		/// <summary>
		/// Values below 1 are raised to 1, so 0 or -3 becomes 1.
		/// </summary>
		public void SetRiskReplications(int y)
		{
			riskReplications = Math.Max(1, y);
			NotifyChanged(ObjectDefinition.ChangeFlags.NodeLists);
		}

		public int GetConcurrentReplicationLimit()
		{
			return concurrentReplicationLimit;
		}

		/// <summary>
		/// Like the warning level, constraint-checking and neural-network setters below, this
		/// stores the value without a change notification.
		/// </summary>
		public void SetConcurrentReplicationLimit(int y)
		{
			concurrentReplicationLimit = y;
		}

		public WarningNotificationLevel GetWarningNotificationLevel()
		{
			return warningNotificationLevel;
		}

		public void SetWarningNotificationLevel(WarningNotificationLevel y)
		{
			warningNotificationLevel = y;
		}

		[Obfuscation(Exclude = true)]
		public bool LogInteractiveRuntimeData
		{
			get
			{
				return logInteractiveRuntimeData;
			}
			set
			{
				logInteractiveRuntimeData = value;
			}
		}

		[Obfuscation(Exclude = true)]
		public bool StopAtEndOfRun
		{
			get
			{
				return stopAtEndOfRun;
			}
			set
			{
				stopAtEndOfRun = value;
			}
		}

		[Obfuscation(Exclude = true)]
		public bool GenerateProfileReport
		{
			get
			{
				return generateProfileReport;
			}
			set
			{
				generateProfileReport = value;
				NotifyChanged();
			}
		}

		public bool GetExhaustiveConstraintChecking()
		{
			return exhaustiveConstraintChecking;
		}

		public void SetExhaustiveConstraintChecking(bool y)
		{
			exhaustiveConstraintChecking = y;
		}

		public int GetNeuralNetworkReplicationNumber()
		{
			return neuralNetworkReplicationNumber;
		}

		public void SetNeuralNetworkReplicationNumber(int y)
		{
			neuralNetworkReplicationNumber = y;
		}

		[Obfuscation(Exclude = true)]
		public bool RealTimeClock
		{
			get
			{
				return realTimeClock;
			}
			set
			{
				// Setting the current value again does nothing: no license check runs and no
				// notification is sent.
				if (RealTimeClock == value)
				{
					return;
				}
				// The change is applied only if the license created from the session's app context
				// allows a real-time clock. When there is no license object or permission is
				// denied, the request is silently ignored.
				if (LicenseManager.Create(session.GetAppContext())?.CanUseRealTimeClock() ?? false)
				{
					realTimeClock = value;
					NotifyChanged();
					// The live clock is switched only for an interactive run that has a clock.
					// Option1 turns real time on and also starts the session's real-time clock;
					// Option0 turns it off and stops it.
					if (session.currentRun?.Clock() != null && session.currentRun.RunMode() == ModelSession.RunMode.InteractiveMode && session.isInteractiveRun)
					{
						session.currentRun.Clock().SetClockState(realTimeClock ? TableOption.Option1 : TableOption.Option0);
						if (realTimeClock)
						{
							session.StartRealTimeClock();
							return;
						}
						session.StopRealTimeClock();
					}
				}
			}
		}

		public double GetUpdateInterval()
		{
			return updateInterval;
		}

		public void SetUpdateInterval(double y)
		{
			updateInterval = y;
		}

		public int GetUpdateIntervalUnitSubType()
		{
			return updateIntervalUnitSubType;
		}

		public void SetUpdateIntervalUnitSubType(int y)
		{
			updateIntervalUnitSubType = y;
		}

		/// <summary>
		/// Converts the update interval from its own unit sub-type to base time units, without a
		/// currency provider.
		/// </summary>
		public double ComputeUpdateIntervalHours()
		{
			return UnitConversions.ToBaseUnits(TimeUnitType, GetUpdateIntervalUnitSubType(), null, GetUpdateInterval());
		}

		public Calendars.UnitConversions GetUnitsProvider()
		{
			return unitConversions;
		}

		public int GetTimeUnitSubType()
		{
			return timeUnitSubType;
		}

		/// <summary>
		/// Besides caching the name and dropping the factor, this resets the currency slots,
		/// because the fifth slot packs a currency with this time unit. Any currency choice already
		/// made returns to the default.
		/// </summary>
		public void SetTimeUnitSubType(int y)
		{
			timeUnitSubType = y;
			timeUnits = UnitConversions.UnitName(TimeUnitType, timeUnitSubType);
			timeFactor = double.NaN;
			ResetCurrencyDefaults();
			session.RefreshDisplayUnits();
		}

		public int GetLengthUnitSubType()
		{
			return lengthUnitSubType;
		}

		/// <summary>
		/// Same pattern as the other slot setters: store the id, cache its name, mark the factor
		/// NaN and let the session refresh its displayed units.
		/// </summary>
		public void SetLengthUnitSubType(int y)
		{
			lengthUnitSubType = y;
			lengthUnits = UnitConversions.UnitName(LengthUnitType, lengthUnitSubType);
			lengthFactor = double.NaN;
			session.RefreshDisplayUnits();
		}

		public int GetRateUnitSubType()
		{
			return rateUnitSubType;
		}

		public void SetRateUnitSubType(int y)
		{
			rateUnitSubType = y;
			rateUnits = UnitConversions.UnitName(RateUnitType, rateUnitSubType);
			rateFactor = double.NaN;
			session.RefreshDisplayUnits();
			// The rate setter also copies its id into the tenth slot. Changing the rate unit
			// therefore overwrites whatever the tenth slot held.
			SetTenthUnitSubType(y);
		}

		public int GetTenthUnitSubType()
		{
			return tenthUnitSubType;
		}

		/// <summary>
		/// Private; outside this class the tenth slot changes through the rate setter or through
		/// SetTenthUnits.
		/// </summary>
		private void SetTenthUnitSubType(int y)
		{
			tenthUnitSubType = y;
			tenthUnits = UnitConversions.UnitName(TenthUnitType, tenthUnitSubType);
			tenthFactor = double.NaN;
			session.RefreshDisplayUnits();
		}

		public int GetFourthUnitSubType()
		{
			return fourthUnitSubType;
		}

		public void SetFourthUnitSubType(int y)
		{
			fourthUnitSubType = y;
			fourthUnits = UnitConversions.UnitName(FourthUnitType, fourthUnitSubType);
			fourthFactor = double.NaN;
			session.RefreshDisplayUnits();
		}

		public int GetFifthUnitSubType()
		{
			return fifthUnitSubType;
		}

		public void SetFifthUnitSubType(int y)
		{
			fifthUnitSubType = y;
			fifthUnits = UnitConversions.UnitName(FifthUnitType, fifthUnitSubType);
			fifthFactor = double.NaN;
			session.RefreshDisplayUnits();
		}

		public int GetAreaUnitSubType()
		{
			return areaUnitSubType;
		}

		public void SetAreaUnitSubType(int y)
		{
			areaUnitSubType = y;
			areaUnits = UnitConversions.UnitName(AreaUnitType, areaUnitSubType);
			areaFactor = double.NaN;
			session.RefreshDisplayUnits();
		}

		public int GetAreaFlowUnitSubType()
		{
			return areaFlowUnitSubType;
		}

		public void SetAreaFlowUnitSubType(int y)
		{
			areaFlowUnitSubType = y;
			areaFlowUnits = UnitConversions.UnitName(AreaFlowUnitType, areaFlowUnitSubType);
			areaFlowFactor = double.NaN;
			session.RefreshDisplayUnits();
		}

		public int GetVolumeUnitSubType()
		{
			return volumeUnitSubType;
		}

		public void SetVolumeUnitSubType(int y)
		{
			volumeUnitSubType = y;
			volumeUnits = UnitConversions.UnitName(VolumeUnitType, volumeUnitSubType);
			volumeFactor = double.NaN;
			session.RefreshDisplayUnits();
		}

		public int GetVolumeFlowUnitSubType()
		{
			return volumeFlowUnitSubType;
		}

		public void SetVolumeFlowUnitSubType(int y)
		{
			volumeFlowUnitSubType = y;
			volumeFlowUnits = UnitConversions.UnitName(VolumeFlowUnitType, volumeFlowUnitSubType);
			volumeFlowFactor = double.NaN;
			session.RefreshDisplayUnits();
		}

		public int GetMassUnitSubType()
		{
			return massUnitSubType;
		}

		public void SetMassUnitSubType(int y)
		{
			massUnitSubType = y;
			massUnits = UnitConversions.UnitName(MassUnitType, massUnitSubType);
			massFactor = double.NaN;
			session.RefreshDisplayUnits();
		}

		public int GetMassFlowUnitSubType()
		{
			return massFlowUnitSubType;
		}

		public void SetMassFlowUnitSubType(int y)
		{
			massFlowUnitSubType = y;
			massFlowUnits = UnitConversions.UnitName(MassFlowUnitType, massFlowUnitSubType);
			massFlowFactor = double.NaN;
			session.RefreshDisplayUnits();
		}

		/// <summary>
		/// The setters already fill the name; this fallback covers a slot whose name was never set,
		/// such as the default sub-type 0.
		/// </summary>
		public string GetTimeUnits()
		{
			if (timeUnits == null)
			{
				timeUnits = UnitConversions.UnitName(TimeUnitType, timeUnitSubType);
			}
			return timeUnits;
		}

		/// <summary>
		/// The name is resolved to a unit id and then applied through the sub-type setter, so the
		/// currency reset and the display refresh still happen.
		/// </summary>
		public void SetTimeUnits(string y)
		{
			SetTimeUnitSubType(UnitConversions.FindUnitId(TimeUnitType, y, false));
		}

		public string GetLengthUnits()
		{
			if (lengthUnits == null)
			{
				lengthUnits = UnitConversions.UnitName(LengthUnitType, lengthUnitSubType);
			}
			return lengthUnits;
		}

		public void SetLengthUnits(string y)
		{
			SetLengthUnitSubType(UnitConversions.FindUnitId(LengthUnitType, y, false));
		}

		public string GetRateUnits()
		{
			if (rateUnits == null)
			{
				rateUnits = UnitConversions.UnitName(RateUnitType, rateUnitSubType);
			}
			return rateUnits;
		}

		public void SetRateUnits(string y)
		{
			SetRateUnitSubType(UnitConversions.FindUnitId(RateUnitType, y, false));
		}

		public string GetTenthUnits()
		{
			if (tenthUnits == null)
			{
				tenthUnits = UnitConversions.UnitName(TenthUnitType, rateUnitSubType);
			}
			return tenthUnits;
		}

		public void SetTenthUnits(string y)
		{
			SetTenthUnitSubType(UnitConversions.FindUnitId(TenthUnitType, y, false));
		}

		public string GetFourthUnits()
		{
			if (fourthUnits == null)
			{
				fourthUnits = UnitConversions.UnitName(FourthUnitType, fourthUnitSubType);
			}
			return fourthUnits;
		}

		public void SetFourthUnits(string y)
		{
			SetFourthUnitSubType(UnitConversions.FindUnitId(FourthUnitType, y, false));
		}

		public string GetFifthUnits()
		{
			if (fifthUnits == null)
			{
				fifthUnits = UnitConversions.UnitName(FifthUnitType, fifthUnitSubType);
			}
			return fifthUnits;
		}

		public void SetFifthUnits(string y)
		{
			SetFifthUnitSubType(UnitConversions.FindUnitId(FifthUnitType, y, false));
		}

		public string GetAreaUnits()
		{
			if (areaUnits == null)
			{
				areaUnits = UnitConversions.UnitName(AreaUnitType, areaUnitSubType);
			}
			return areaUnits;
		}

		public void SetAreaUnits(string y)
		{
			SetAreaUnitSubType(UnitConversions.FindUnitId(AreaUnitType, y, false));
		}

		public string GetAreaFlowUnits()
		{
			if (areaFlowUnits == null)
			{
				areaFlowUnits = UnitConversions.UnitName(AreaFlowUnitType, areaFlowUnitSubType);
			}
			return areaFlowUnits;
		}

		public void SetAreaFlowUnits(string y)
		{
			SetAreaFlowUnitSubType(UnitConversions.FindUnitId(AreaFlowUnitType, y, false));
		}

		public string GetVolumeUnits()
		{
			if (volumeUnits == null)
			{
				volumeUnits = UnitConversions.UnitName(VolumeUnitType, volumeUnitSubType);
			}
			return volumeUnits;
		}

		public void SetVolumeUnits(string y)
		{
			SetVolumeUnitSubType(UnitConversions.FindUnitId(VolumeUnitType, y, false));
		}

		public string GetVolumeFlowUnits()
		{
			if (volumeFlowUnits == null)
			{
				volumeFlowUnits = UnitConversions.UnitName(VolumeFlowUnitType, volumeFlowUnitSubType);
			}
			return volumeFlowUnits;
		}

		public void SetVolumeFlowUnits(string y)
		{
			SetVolumeFlowUnitSubType(UnitConversions.FindUnitId(VolumeFlowUnitType, y, false));
		}

		public string GetMassUnits()
		{
			if (massUnits == null)
			{
				massUnits = UnitConversions.UnitName(MassUnitType, massUnitSubType);
			}
			return massUnits;
		}

		public void SetMassUnits(string y)
		{
			SetMassUnitSubType(UnitConversions.FindUnitId(MassUnitType, y, false));
		}

		public string GetMassFlowUnits()
		{
			if (massFlowUnits == null)
			{
				massFlowUnits = UnitConversions.UnitName(MassFlowUnitType, massFlowUnitSubType);
			}
			return massFlowUnits;
		}

		public void SetMassFlowUnits(string y)
		{
			SetMassFlowUnitSubType(UnitConversions.FindUnitId(MassFlowUnitType, y, false));
		}

		/// <summary>
		/// The inverse conversion factor is computed once with this object as the units provider,
		/// then reused until the time unit changes. For example, with a factor of 60, an input of 2
		/// returns 120.
		/// </summary>
		public double ScaleTime(double y)
		{
			if (double.IsNaN(timeFactor))
			{
				timeFactor = UnitConversions.InverseFactor(TimeUnitType, timeUnitSubType, GetUnitsProvider());
			}
			return y * timeFactor;
		}

		/// <summary>
		/// Same lazy factor cache as ScaleTime, keyed on the length sub-type.
		/// </summary>
		public double ScaleLength(double y)
		{
			if (double.IsNaN(lengthFactor))
			{
				lengthFactor = UnitConversions.InverseFactor(LengthUnitType, lengthUnitSubType, GetUnitsProvider());
			}
			return y * lengthFactor;
		}

		public double ScaleRate(double y)
		{
			if (double.IsNaN(rateFactor))
			{
				rateFactor = UnitConversions.InverseFactor(RateUnitType, rateUnitSubType, GetUnitsProvider());
			}
			return y * rateFactor;
		}

		public double ScaleTenth(double y)
		{
			if (double.IsNaN(tenthFactor))
			{
				tenthFactor = UnitConversions.InverseFactor(TenthUnitType, tenthUnitSubType, GetUnitsProvider());
			}
			return y * tenthFactor;
		}

		public double ScaleFourth(double y)
		{
			if (double.IsNaN(fourthFactor))
			{
				fourthFactor = UnitConversions.InverseFactor(FourthUnitType, fourthUnitSubType, GetUnitsProvider());
			}
			return y * fourthFactor;
		}

		public double ScaleFifth(double y)
		{
			if (double.IsNaN(fifthFactor))
			{
				fifthFactor = UnitConversions.InverseFactor(FifthUnitType, fifthUnitSubType, GetUnitsProvider());
			}
			return y * fifthFactor;
		}

		public double ScaleArea(double y)
		{
			if (double.IsNaN(areaFactor))
			{
				areaFactor = UnitConversions.InverseFactor(AreaUnitType, areaUnitSubType, GetUnitsProvider());
			}
			return y * areaFactor;
		}

		public double ScaleAreaFlow(double y)
		{
			if (double.IsNaN(areaFlowFactor))
			{
				areaFlowFactor = UnitConversions.InverseFactor(AreaFlowUnitType, areaFlowUnitSubType, GetUnitsProvider());
			}
			return y * areaFlowFactor;
		}

		public double ScaleVolume(double y)
		{
			if (double.IsNaN(volumeFactor))
			{
				volumeFactor = UnitConversions.InverseFactor(VolumeUnitType, volumeUnitSubType, GetUnitsProvider());
			}
			return y * volumeFactor;
		}

		public double ScaleVolumeFlow(double y)
		{
			if (double.IsNaN(volumeFlowFactor))
			{
				volumeFlowFactor = UnitConversions.InverseFactor(VolumeFlowUnitType, volumeFlowUnitSubType, GetUnitsProvider());
			}
			return y * volumeFlowFactor;
		}

		public double ScaleMass(double y)
		{
			if (double.IsNaN(massFactor))
			{
				massFactor = UnitConversions.InverseFactor(MassUnitType, massUnitSubType, GetUnitsProvider());
			}
			return y * massFactor;
		}

		public double ScaleMassFlow(double y)
		{
			if (double.IsNaN(massFlowFactor))
			{
				massFlowFactor = UnitConversions.InverseFactor(MassFlowUnitType, massFlowUnitSubType, GetUnitsProvider());
			}
			return y * massFlowFactor;
		}

		public void ResetCurrencyDefaults()
		{
			// Falls back to the catalog's base currency when there is no session or object
			// definition. Otherwise it uses the definition's default currency code.
			int num = CurrencyCatalog.BaseCurrencyIndex;
			if (session != null && session.GetObjectDefinition() != null)
			{
				num = session.GetObjectDefinition().GetCurrencySettings().CurrencyFilter.DefaultCurrencyCode;
			}
			SetFourthUnitSubType(num);
			// The fifth slot's id packs the currency together with the current time unit, so this
			// must run again after every change to the time unit.
			SetFifthUnitSubType(UnitConversions.PackUnitIds(num, GetTimeUnitSubType()));
		}

		public MercatorProjection GetGeographicPoint()
		{
			return projection;
		}

		public double GetLatitude()
		{
			return projection.GetLatitude();
		}

		/// <summary>
		/// Each coordinate change saves the session definition when a session exists.
		/// </summary>
		public void SetLongitude(double y)
		{
			projection.SetLongitude(y);
			session?.SaveDefinition();
		}

		public double GetLongitude()
		{
			return projection.GetLongitude();
		}

		public void SetLatitude(double y)
		{
			projection.SetLatitude(y);
			session?.SaveDefinition();
		}

		internal void WriteSettingsXml(XmlWriter y, ItemsDocumentWriter z)
		{
			y.WriteStartElement(ElementName);
			// Inverse of the read path, which divides by 36000; the default interval of 1/36000 is
			// written as 1.
			double num = FrameInterval * 36000.0;
			XmlFormatter.WriteAttribute(y, "AnimationInterval", num.ToString(CultureInfo.InvariantCulture));
			XmlFormatter.WriteIntAttributeIfChanged(y, "CalendarEventsBetweenCallbacksForInteractiveRun", CalendarEventsBetweenCallbacksForInteractiveRun, DefaultCalendarEventsBetweenCallbacks);
			XmlFormatter.WriteIntAttributeIfChanged(y, "MinCallbacksPerSecond", MinCallbacksPerSecond, DefaultMinCallbacksPerSecond);
			// Unit attributes are written only when the sub-type is not 0. When read back, a
			// missing attribute leaves the default in place.
			if (GetTimeUnitSubType() != 0)
			{
				XmlFormatter.WriteAttribute(y, "StatusTimeUnits", GetTimeUnits());
			}
			if (GetLengthUnitSubType() != 0)
			{
				XmlFormatter.WriteAttribute(y, "StatusLengthUnits", UnitConversions.UnitName(LengthUnitType, GetLengthUnitSubType()));
			}
			if (GetRateUnitSubType() != 0)
			{
				XmlFormatter.WriteAttribute(y, "StatusRateUnits", UnitConversions.UnitName(RateUnitType, GetRateUnitSubType()));
			}
			if (GetAreaUnitSubType() != 0)
			{
				XmlFormatter.WriteAttribute(y, "StatusAreaUnits", UnitConversions.UnitName(AreaUnitType, GetAreaUnitSubType()));
			}
			// The flow-rate slots hold packed id pairs, so their baseline is the packed (0, 0)
			// rather than a plain 0.
			if (GetAreaFlowUnitSubType() != UnitConversions.PackUnitIds(0, 0))
			{
				XmlFormatter.WriteAttribute(y, "StatusAreaFlowRateUnits", UnitConversions.UnitName(AreaFlowUnitType, GetAreaFlowUnitSubType()));
			}
			if (GetVolumeUnitSubType() != 0)
			{
				XmlFormatter.WriteAttribute(y, "StatusVolumeUnits", UnitConversions.UnitName(VolumeUnitType, GetVolumeUnitSubType()));
			}
			if (GetVolumeFlowUnitSubType() != UnitConversions.PackUnitIds(0, 0))
			{
				XmlFormatter.WriteAttribute(y, "StatusVolumeFlowRateUnits", UnitConversions.UnitName(VolumeFlowUnitType, GetVolumeFlowUnitSubType()));
			}
			if (GetMassUnitSubType() != 0)
			{
				XmlFormatter.WriteAttribute(y, "StatusMassUnits", UnitConversions.UnitName(MassUnitType, GetMassUnitSubType()));
			}
			if (GetMassFlowUnitSubType() != UnitConversions.PackUnitIds(0, 0))
			{
				XmlFormatter.WriteAttribute(y, "StatusMassFlowRateUnits", UnitConversions.UnitName(MassFlowUnitType, GetMassFlowUnitSubType()));
			}
			XmlFormatter.WriteBoolAttributeIfTrue(y, "DisableRandomness", DisableRandomness);
			XmlFormatter.WriteIntAttributeIfChanged(y, "ReplicationNumber", SpecificReplicationNumber, 0);
			if (GetConfidenceIntervalType() != DefaultConfidenceIntervalType)
			{
				XmlFormatter.WriteEnumAttribute(y, "RiskAnalysisConfidenceLevel", GetConfidenceIntervalType());
			}
			if (GetRiskReplications() != DefaultRiskReplications)
			{
				// The outer check skips the default of 10; the inner call, with a baseline of 0,
				// also skips 0.
				XmlFormatter.WriteIntAttributeIfChanged(y, "RiskAnalysisReplications", GetRiskReplications(), 0);
			}
			XmlFormatter.WriteIntAttributeIfChanged(y, "RiskAnalysisConcurrentReplicationLimit", GetConcurrentReplicationLimit(), 0);
			if (GetWarningNotificationLevel() != DefaultWarningNotificationLevel)
			{
				XmlFormatter.WriteEnumAttribute(y, "WarningNotificationLevel", GetWarningNotificationLevel());
			}
			XmlFormatter.WriteBoolAttributeIfTrue(y, "LogInteractiveRuntimeData", LogInteractiveRuntimeData);
			XmlFormatter.WriteBoolAttributeIfTrue(y, "StopAtEndOfRun", StopAtEndOfRun);
			XmlFormatter.WriteBoolAttributeIfTrue(y, "GenerateProfileReport", GenerateProfileReport);
			XmlFormatter.WriteBoolAttributeIfTrue(y, "RealTimeClock", RealTimeClock);
			// Default is true, so the attribute appears only when checking is turned off.
			if (!GetExhaustiveConstraintChecking())
			{
				XmlFormatter.WriteBoolAttribute(y, "ExhaustiveConstraintChecking", GetExhaustiveConstraintChecking());
			}
			XmlFormatter.WriteIntAttributeIfChanged(y, "GenerateNeuralNetworkTrainingDataReplicationNumber", GetNeuralNetworkReplicationNumber(), DefaultNeuralNetworkReplicationNumber);
			// Only non-zero load actions are written.
			if (LoadAction != 0)
			{
				XmlFormatter.WriteEnumAttribute(y, "LoadAction", LoadAction);
			}
			XmlFormatter.WriteDoubleAttribute(y, "Latitude", projection.GetLatitude(), 0.0);
			XmlFormatter.WriteDoubleAttribute(y, "Longitude", projection.GetLongitude(), 0.0);
			y.WriteStartElement("StartDate");
			// StartType is written only when it differs from ModelValue. TruncateCurrentTo is
			// written for a Current start, or whenever it is not Second, so a chosen truncation
			// survives even under a ModelValue start.
			if (RunStartType != RunStartType.ModelValue)
			{
				XmlFormatter.WriteEnumAttribute(y, "StartType", RunStartType);
			}
			if (RunStartType == RunStartType.Current || GetRunStartCurrentTimeType() != RunStartCurrentTimeType.Second)
			{
				XmlFormatter.WriteEnumAttribute(y, "TruncateCurrentTo", GetRunStartCurrentTimeType());
			}
			XmlFormatter.WriteAttributeIfNotEmpty(y, "TruncateCurrentToTimeZone", GetTruncateTimeZone());
			// The "s" pattern gives a culture-independent sortable text such as
			// yyyy-MM-ddTHH:mm:ss, and ReadSettingsXml parses it with the invariant culture.
			y.WriteString(StartTime.ToString("s", CultureInfo.InvariantCulture));
			y.WriteEndElement();
			// Infinite writes no end element at all; the reader's default of Infinite restores it.
			// RunLength is written as a number in its own time unit, not in hours.
			switch (RunEndType)
			{
			case RunEndType.Time:
				y.WriteElementString("EndDate", EndTime.ToString("s", CultureInfo.InvariantCulture));
				break;
			case RunEndType.Length:
				y.WriteStartElement("RunLength");
				XmlFormatter.WriteAttribute(y, "Units", UnitConversions.UnitName(TimeUnitType, EndTimeUnitSubType));
				y.WriteString(UnitConversions.FromBaseUnits(TimeUnitType, EndTimeUnitSubType, GetUnitsProvider(), EndTimeHours).ToString(CultureInfo.InvariantCulture));
				y.WriteEndElement();
				break;
			}
			if (GetFreezePeriod() != 0.0)
			{
				y.WriteStartElement("FreezePeriod");
				y.WriteString(GetFreezePeriod().ToString(CultureInfo.InvariantCulture));
				y.WriteEndElement();
			}
			// Written when either the value or its unit differs from the defaults of 1 and
			// sub-type 0.
			if (GetUpdateInterval() != DefaultUpdateInterval || GetUpdateIntervalUnitSubType() != 0)
			{
				y.WriteStartElement("UpdateInterval");
				XmlFormatter.WriteAttribute(y, "Units", UnitConversions.UnitName(TimeUnitType, GetUpdateIntervalUnitSubType()));
				y.WriteString(GetUpdateInterval().ToString(CultureInfo.InvariantCulture));
				y.WriteEndElement();
			}
			// Nested settings go last, inside the same element, and are skipped if either object
			// is null.
			unitConversions?.WriteXml(y, z);
			extraSettings?.WriteXml(y, z);
			y.WriteEndElement();
		}

		internal bool ReadSettingsXml(XmlReader y, XmlReadContext z)
		{
			// The first delegate handles the element's attributes, and the second is handed each
			// child node and returns true when it consumed that node.
			return XmlFormatter.ReadSimpleElement(y, ElementName, delegate(XmlReader reader)
			{
				// Version defaults are applied before any attribute is read, so attributes present
				// in the file override them.
				extraSettings.ApplyVersionDefaults(z);
				// Set before any children are read, so that a file without an EndDate or RunLength
				// element loads as an infinite run.
				RunEndType = RunEndType.Infinite;
				// Divides by 36000 to undo the scaling used when writing, and goes through the
				// FrameInterval floor.
				XmlFormatter.ReadBoolAttribute(reader, "AnimationInterval", (double value) => FrameInterval = value / 36000.0);
				XmlFormatter.ReadBoolAttribute(reader, "CalendarEventsBetweenCallbacksForInteractiveRun", (int value) => calendarEventsBetweenCallbacks = value);
				XmlFormatter.ReadBoolAttribute(reader, "MinCallbacksPerSecond", (int value) => MinCallbacksPerSecond = value);
				string statusTimeUnits = reader.GetAttribute("StatusTimeUnits");
				if (!string.IsNullOrEmpty(statusTimeUnits))
				{
					SetTimeUnits(statusTimeUnits);
				}
				string statusLengthUnits = reader.GetAttribute("StatusLengthUnits");
				if (!string.IsNullOrEmpty(statusLengthUnits))
				{
					// A name that is not found gives -1, in which case the loaded setup keeps its
					// current unit.
					int unitId = UnitConversions.FindUnitId(LengthUnitType, statusLengthUnits, false);
					if (unitId != -1)
					{
						SetLengthUnitSubType(unitId);
					}
				}
				string statusRateUnits = reader.GetAttribute("StatusRateUnits");
				if (!string.IsNullOrEmpty(statusRateUnits))
				{
					int unitId2 = UnitConversions.FindUnitId(RateUnitType, statusRateUnits, false);
					if (unitId2 != -1)
					{
						SetRateUnitSubType(unitId2);
					}
				}
				string statusAreaUnits = reader.GetAttribute("StatusAreaUnits");
				if (!string.IsNullOrEmpty(statusAreaUnits))
				{
					int unitId3 = UnitConversions.FindUnitId(AreaUnitType, statusAreaUnits, false);
					if (unitId3 != -1)
					{
						SetAreaUnitSubType(unitId3);
					}
				}
				string statusAreaFlowUnits = reader.GetAttribute("StatusAreaFlowRateUnits");
				if (!string.IsNullOrEmpty(statusAreaFlowUnits))
				{
					int unitId4 = UnitConversions.FindUnitId(AreaFlowUnitType, statusAreaFlowUnits, false);
					if (unitId4 != -1)
					{
						SetAreaFlowUnitSubType(unitId4);
					}
				}
				string statusVolumeUnits = reader.GetAttribute("StatusVolumeUnits");
				if (!string.IsNullOrEmpty(statusVolumeUnits))
				{
					int unitId5 = UnitConversions.FindUnitId(VolumeUnitType, statusVolumeUnits, false);
					if (unitId5 != -1)
					{
						SetVolumeUnitSubType(unitId5);
					}
				}
				string statusVolumeFlowUnits = reader.GetAttribute("StatusVolumeFlowRateUnits");
				if (!string.IsNullOrEmpty(statusVolumeFlowUnits))
				{
					int unitId6 = UnitConversions.FindUnitId(VolumeFlowUnitType, statusVolumeFlowUnits, false);
					if (unitId6 != -1)
					{
						SetVolumeFlowUnitSubType(unitId6);
					}
				}
				string statusMassUnits = reader.GetAttribute("StatusMassUnits");
				if (!string.IsNullOrEmpty(statusMassUnits))
				{
					int unitId7 = UnitConversions.FindUnitId(MassUnitType, statusMassUnits, false);
					if (unitId7 != -1)
					{
						SetMassUnitSubType(unitId7);
					}
				}
				string statusMassFlowUnits = reader.GetAttribute("StatusMassFlowRateUnits");
				if (!string.IsNullOrEmpty(statusMassFlowUnits))
				{
					int unitId8 = UnitConversions.FindUnitId(MassFlowUnitType, statusMassFlowUnits, false);
					if (unitId8 != -1)
					{
						SetMassFlowUnitSubType(unitId8);
					}
				}
				// Runs after the time unit has been loaded, so the packed currency-per-time slot
				// uses the file's time unit.
				ResetCurrencyDefaults();
				XmlFormatter.ReadBoolAttribute(y, "DisableRandomness", (bool value) => DisableRandomness = value);
				XmlFormatter.ReadBoolAttribute(y, "ReplicationNumber", (int value) => SpecificReplicationNumber = value);
				XmlFormatter.ReadBoolAttribute(y, "RiskAnalysisConfidenceLevel", (StatisticConfidenceIntervalType value) => SetConfidenceIntervalType(value));
				XmlFormatter.ReadBoolAttribute(y, "RiskAnalysisReplications", (int value) => SetRiskReplications(value));
				XmlFormatter.ReadBoolAttribute(y, "RiskAnalysisConcurrentReplicationLimit", (int value) => SetConcurrentReplicationLimit(value));
				XmlFormatter.ReadBoolAttribute(y, "WarningNotificationLevel", (WarningNotificationLevel value) => SetWarningNotificationLevel(value));
				XmlFormatter.ReadBoolAttribute(y, "LogInteractiveRuntimeData", (bool value) => LogInteractiveRuntimeData = value);
				XmlFormatter.ReadBoolAttribute(y, "StopAtEndOfRun", (bool value) => StopAtEndOfRun = value);
				XmlFormatter.ReadBoolAttribute(y, "GenerateProfileReport", (bool value) => GenerateProfileReport = value);
				// Written straight into the field, so loading skips the license check and does not
				// switch a live clock.
				XmlFormatter.ReadBoolAttribute(y, "RealTimeClock", (bool value) => realTimeClock = value);
				XmlFormatter.ReadBoolAttribute(y, "ExhaustiveConstraintChecking", (bool value) => SetExhaustiveConstraintChecking(value));
				XmlFormatter.ReadBoolAttribute(y, "GenerateNeuralNetworkTrainingDataReplicationNumber", (int value) => SetNeuralNetworkReplicationNumber(value));
				XmlFormatter.ReadBoolAttribute(y, "LoadAction", (ModelLoadAction value) => LoadAction = value);
				// A missing coordinate defaults to 0, and both values are applied together as a
				// new center.
				double latitude = 0.0;
				double longitude = 0.0;
				XmlFormatter.ReadBoolAttribute(y, "Latitude", (double value) => latitude = value);
				XmlFormatter.ReadBoolAttribute(y, "Longitude", (double value) => longitude = value);
				projection.SetCenter(new DorvetecTypes.GeographicPoint(latitude, longitude));
			}, delegate(XmlReader reader)
			{
				// Attributes are applied before the body, so the start type and truncation are set
				// before StartTime is assigned.
				if (XmlFormatter.ReadSimpleElement(reader, "StartDate", delegate(XmlReader startReader)
				{
					XmlFormatter.ReadBoolAttribute(startReader, "StartType", (RunStartType value) => RunStartType = value);
					XmlFormatter.ReadBoolAttribute(startReader, "TruncateCurrentTo", (RunStartCurrentTimeType value) => SetRunStartCurrentTimeType(value));
					XmlFormatter.ReadBoolAttribute(startReader, "TruncateCurrentToTimeZone", (string value) => SetTruncateTimeZone(value));
				}, delegate(XmlReader bodyReader)
				{
					// Text that cannot be parsed leaves the start unchanged, but the node still
					// counts as consumed.
					if (bodyReader.NodeType == XmlNodeType.Text)
					{
						string text = bodyReader.ReadString();
						DateTime result = DateTime.MinValue;
						if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
						{
							StartTime = result;
						}
						return true;
					}
					return false;
				}))
				{
					return true;
				}
				if (XmlFormatter.ReadSimpleElement(reader, "EndDate", null, delegate(XmlReader bodyReader)
				{
					if (bodyReader.NodeType == XmlNodeType.Text)
					{
						string text = bodyReader.ReadString();
						DateTime result = DateTime.MaxValue;
						if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
						{
							// The end type is switched to Time before EndTime is assigned. A later
							// StartTime change then keeps this date fixed.
							RunEndType = RunEndType.Time;
							EndTime = result;
						}
						return true;
					}
					return false;
				}))
				{
					return true;
				}
				if (XmlFormatter.ReadSimpleElement(reader, "RunLength", delegate(XmlReader lengthReader)
				{
					// The attribute delegate runs first and sets the end type and the unit. The
					// body's number is then converted to base units using that unit.
					RunEndType = RunEndType.Length;
					string units = lengthReader.GetAttribute("Units");
					if (!string.IsNullOrEmpty(units))
					{
						EndTimeUnitSubType = UnitConversions.FindUnitId(TimeUnitType, units, false);
					}
				}, delegate(XmlReader bodyReader)
				{
					if (bodyReader.NodeType == XmlNodeType.Text)
					{
						string text = y.ReadString();
						if (!string.IsNullOrEmpty(text))
						{
							double value = 0.0;
							if (double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
							{
								// For example, a body of 3 with the unit that is found converts to
								// 3 of that unit in base units. EndTimeHours then derives the end
								// date from the start.
								EndTimeHours = UnitConversions.ToBaseUnits(TimeUnitType, EndTimeUnitSubType, GetUnitsProvider(), value);
							}
						}
						return true;
					}
					return false;
				}))
				{
					return true;
				}
				// The element carries no attributes of interest. Only numeric text changes the
				// freeze period, and it notifies with the Entities and NodeLists flags.
				if (XmlFormatter.ReadSimpleElement(reader, "FreezePeriod", delegate(XmlReader freezeReader)
				{
				}, delegate(XmlReader bodyReader)
				{
					if (bodyReader.NodeType == XmlNodeType.Text)
					{
						string text = y.ReadString();
						if (!string.IsNullOrEmpty(text))
						{
							double value = 0.0;
							if (double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
							{
								SetFreezePeriod(value);
							}
						}
						return true;
					}
					return false;
				}))
				{
					return true;
				}
				// The unit comes from the attribute and the numeric body sets the value. Neither
				// step sends a change notification.
				if (XmlFormatter.ReadSimpleElement(reader, "UpdateInterval", delegate(XmlReader intervalReader)
				{
					string units = intervalReader.GetAttribute("Units");
					if (!string.IsNullOrEmpty(units))
					{
						SetUpdateIntervalUnitSubType(UnitConversions.FindUnitId(TimeUnitType, units, false));
					}
				}, delegate(XmlReader bodyReader)
				{
					if (bodyReader.NodeType == XmlNodeType.Text)
					{
						string text = y.ReadString();
						if (!string.IsNullOrEmpty(text))
						{
							double value = 0.0;
							if (double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
							{
								SetUpdateInterval(value);
							}
						}
						return true;
					}
					return false;
				}))
				{
					return true;
				}
				// Children not recognised above are offered to the unit conversions and then to
				// the extra settings. Returning false tells the caller that the node was not
				// consumed.
				if (unitConversions != null && unitConversions.ReadXml(reader, z))
				{
					return true;
				}
				if (extraSettings != null && extraSettings.ReadXml(reader, z))
				{
					return true;
				}
				return false;
			});
		}

		public override string ToString()
		{
			return "Run Setup";
		}

		/// <summary>
		/// Handed to the unit conversions in the constructor. It reads the session's currency
		/// filter each time it is called.
		/// </summary>
		private Calendars.CallbackSource GetCurrencySource()
		{
			return session.GetCurrencyFilter();
		}
	}
}
