/*
 * Holds tallied statistics gathered for objects over time periods and shows them in data-bound
 * grids, with user-defined log expression results attached to each row. A recorder builds each
 * record, which evaluates every log expression against the run space when it is created. The
 * recorder then appends the record to a binding list, and the list's insert step gives the record
 * a back-reference to that list. Through that reference the record reaches the session's start
 * time and expression collection. The list builds its grid columns, converting raw base-unit
 * values into the units the settings choose, and keeps each record's expression results in step as
 * expressions are inserted, changed or removed. The list also writes itself and its records to a
 * binary stream and reads them back in the same field order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Xml;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Dorvetec.Utils;
using GalteZa;
using GalteZa.Extensions;
using Allocation;
using App.Experiments;
using ComponentExtensions;
using Descriptors;
using LogExpressions;
using Localization;
using PeriodicStatistics;
using Properties;
using Properties2;
using PropertyGrid;
using Scheduling;
using Storage;
using Xml;

#pragma warning disable 1591

namespace PeriodicStatistics
{
	/// <summary>
	/// One row of tallied data, with end time DateTime.MaxValue meaning the period has no end.
	/// Average, minimum and maximum are kept in base units; conversion happens only in the owning
	/// log's columns and in GetDurationHours.
	/// </summary>
	internal class PeriodicTallyStatisticRecord : IPeriodicTallyStatisticRecord, IRuntimeLogRecord, IExpressionEvaluator<PeriodicTallyLogExpression>, ITimeSpan<PeriodicTallyStatisticRecord>
	{
		private readonly string _timePeriod;
		private DateTime _startTime;
		/// <summary>
		/// Start and end are not readonly only so WithStartEndTime can overwrite them on a copy.
		/// </summary>
		private DateTime _endTime;
		private readonly string _objectType;
		private readonly string _objectName;
		private readonly string _dataSource;
		private readonly string _category;
		private readonly string _dataItem;
		private readonly int _observations;
		private readonly double _average;
		private readonly double _minimum;
		private readonly double _maximum;
		private readonly UnitType _unitType;
		/// <summary>
		/// Null until the record is inserted into a PeriodicTallyStatisticLog, whose InsertItem
		/// calls SetLog.
		/// </summary>
		private PeriodicTallyStatisticLog _log;

		/// <summary>
		/// Each text field is passed through ApplyTransform with the same conversion context, so
		/// records loaded together share one context; numeric values are stored exactly as given.
		/// </summary>
		public PeriodicTallyStatisticRecord(string timePeriod, DateTime startTime, DateTime endTime, string objectType, string objectName, string dataSource, string category, string dataItem, int observations, double average, double minimum, double maximum, UnitType unitType, ConversionContext loadIdentifierStrings)
		{
			_timePeriod = Support.StringExtensions.ApplyTransform(timePeriod, loadIdentifierStrings);
			_startTime = startTime;
			_endTime = endTime;
			_objectType = Support.StringExtensions.ApplyTransform(objectType, loadIdentifierStrings);
			_objectName = Support.StringExtensions.ApplyTransform(objectName, loadIdentifierStrings);
			_dataSource = Support.StringExtensions.ApplyTransform(dataSource, loadIdentifierStrings);
			_category = Support.StringExtensions.ApplyTransform(category, loadIdentifierStrings);
			_dataItem = Support.StringExtensions.ApplyTransform(dataItem, loadIdentifierStrings);
			_observations = observations;
			_average = average;
			_minimum = minimum;
			_maximum = maximum;
			_unitType = unitType;
		}

		/// <summary>
		/// The expression store is a field initializer, so it already exists when this body runs
		/// and EvaluateAll can fill it with a result for each expression evaluated against the run
		/// space.
		/// </summary>
		internal PeriodicTallyStatisticRecord(string timePeriod, DateTime startTime, DateTime endTime, string objectType, string objectName, string dataSource, string category, string dataItem, int observations, double average, double minimum, double maximum, UnitType unitType, PeriodicTallyLogExpressions logExpressions, ObjectRunSpace context, ConversionContext loadIdentifierStrings) : this(timePeriod, startTime, endTime, objectType, objectName, dataSource, category, dataItem, observations, average, minimum, maximum, unitType, loadIdentifierStrings)
		{
			ExpressionValues.EvaluateAll(default(LogExpressionEvaluationType), logExpressions, context, null, null, null, null);
		}

		/// <summary>
		/// Called by the log's InsertItem; StartTimeOffset, EndTimeOffset and GetLogExpressionValue
		/// reach the session and start time through this reference.
		/// </summary>
		internal void SetLog(PeriodicTallyStatisticLog TallyInformation)
		{
			_log = TallyInformation;
		}

		[DisplayName("Time Period")]
		[Obfuscation(Exclude = true)]
		public string TimePeriod => _timePeriod;

		[DisplayName("Start Time")]
		[Obfuscation(Exclude = true)]
		public DateTime StartTime => _startTime;

		[Browsable(false)]
		[Obfuscation(Exclude = true)]
		public DateTime EndTime => _endTime;

		/// <summary>
		/// A missing end shows as an empty cell rather than DateTime.MaxValue, while sorting goes
		/// through EndTimeComparer on the raw value.
		/// </summary>
		[DisplayName("End Time")]
		[Comparer(typeof(EndTimeComparer), null)]
		[Obfuscation(Exclude = true)]
		public DateTime? DisplayableEndTime
		{
			get
			{
				if (_endTime != DateTime.MaxValue)
				{
					return _endTime;
				}
				return null;
			}
		}

		[ColumnOptions(Visible = false)]
		[Obfuscation(Exclude = true)]
		public double StartTimeOffset
		{
			// Hours from the simulation start to this record's start, for example 08:00 against a
			// 06:00 start gives 2.0; it is 0 while the record has no log or the log's start time
			// is still DateTime.MinValue.
			get
			{
				if (_log == null || _log.GetSimulationStartTime() == DateTime.MinValue)
				{
					return 0;
				}
				return (_startTime - _log.GetSimulationStartTime()).TotalHours;
			}
		}

		[ColumnOptions(Visible = false)]
		[Obfuscation(Exclude = true)]
		public double EndTimeOffset
		{
			// Same rule as StartTimeOffset but measured to the end time.
			get
			{
				if (_log == null || _log.GetSimulationStartTime() == DateTime.MinValue)
				{
					return 0;
				}
				return (_endTime - _log.GetSimulationStartTime()).TotalHours;
			}
		}

		[Browsable(false)]
		public bool HasEndTime => _endTime != DateTime.MaxValue;

		/// <summary>
		/// Measures the span in hours, then converts it from base units to the time unit the
		/// settings pick; with null settings the plain hours are returned, e.g. 90 minutes gives
		/// 1.5. The duration column calls this only when HasEndTime is true.
		/// </summary>
		public double GetDurationHours(IStatisticsSettings FormatInformation)
		{
			var durationHours = (_endTime - _startTime).TotalHours;
			if (FormatInformation != null)
			{
				return UnitConversions.FromBaseUnits(UnitType.Time, FormatInformation.GetUnitsFor(UnitType.Time), (ICurrencyAware)FormatInformation.UnitConversions, durationHours);
			}
			return durationHours;
		}

		[DisplayName("Object Type")]
		[Obfuscation(Exclude = true)]
		public string ObjectType => _objectType;

		[DisplayName("Object Name")]
		[Obfuscation(Exclude = true)]
		public string ObjectName => _objectName;

		[DisplayName("Data Source")]
		[Obfuscation(Exclude = true)]
		public string DataSource => _dataSource;

		[DisplayName("Category")]
		[Obfuscation(Exclude = true)]
		public string Category => _category;

		[DisplayName("Data Item")]
		[Obfuscation(Exclude = true)]
		public string DataItem => _dataItem;

		[DisplayName("Observations")]
		[Obfuscation(Exclude = true)]
		public int Observations => _observations;

		[Browsable(false)]
		[Obfuscation(Exclude = true)]
		public double RawAverage => _average;

		/// <summary>
		/// The interface members return the raw base-unit values, not the unit-converted values the
		/// grid columns show.
		/// </summary>
		double IPeriodicTallyStatisticRecord.Average => RawAverage;

		[Browsable(false)]
		[Obfuscation(Exclude = true)]
		public double RawMinimum => _minimum;

		double IPeriodicTallyStatisticRecord.Minimum => RawMinimum;

		[Browsable(false)]
		[Obfuscation(Exclude = true)]
		public double RawMaximum => _maximum;

		double IPeriodicTallyStatisticRecord.Maximum => RawMaximum;

		[Browsable(false)]
		[Obfuscation(Exclude = true)]
		public UnitType UnitType => _unitType;

		/// <summary>
		/// Finds the expression whose name matches columnName, ignoring case under the current
		/// culture, and returns this record's stored result for it, or null when no name matches.
		/// The lookup goes through the owning log's session, so the record must already belong to a
		/// log.
		/// </summary>
		public object GetLogExpressionValue(string columnName)
		{
			if (columnName == null)
			{
				throw new ArgumentNullException("columnName");
			}
			PeriodicTallyLogExpression LogExpression = _log.GetHost().GetObjectDefinition().GetPathCollection().Find((System.Predicate<PeriodicTallyLogExpression>)delegate(PeriodicTallyLogExpression CurrentLogExpression)
			{
				return string.Compare(CurrentLogExpression.GetExpressionName(), columnName, StringComparison.CurrentCultureIgnoreCase) == 0;
			});
			if (LogExpression == null)
			{
				return null;
			}
			return _expressionValues.GetResultValue(LogExpression, null, HasEndTime);
		}

		[Browsable(false)]
		public LogExpressionResultStore<PeriodicTallyLogExpression, PeriodicTallyLogExpressions> ExpressionValues => _expressionValues;

		public object GetExpressionValue(PeriodicTallyLogExpression LogExpression, IStatisticsSettings FormatInformation)
		{
			return _expressionValues.GetResultValue(LogExpression, FormatInformation, HasEndTime);
		}

		/// <summary>
		/// Sets the record layout that ReadBinary consumes: a leading int constant, times as
		/// DateTime.ToBinary longs, length-prefixed strings from BinaryWriter, the unit type as its
		/// int value, then the expression results written against the given expression list.
		/// Reordering any write breaks existing streams.
		/// </summary>
		internal void WriteBinary(BinaryWriter SW, PeriodicTallyLogExpressions EstimationLogExpressions)
		{
			SW.Write(257);
			SW.Write(_timePeriod);
			SW.Write(_startTime.ToBinary());
			SW.Write(_endTime.ToBinary());
			SW.Write(_objectType);
			SW.Write(_objectName);
			SW.Write(_dataSource);
			SW.Write(_category);
			SW.Write(_dataItem);
			SW.Write(_observations);
			SW.Write(_average);
			SW.Write(_minimum);
			SW.Write(_maximum);
			SW.Write((int)_unitType);
			_expressionValues.WriteResults(SW, EstimationLogExpressions);
		}

		/// <summary>
		/// Returns a shallow copy with a new time window and leaves this record unchanged.
		/// MemberwiseClone copies references, so the copy shares this record's expression result
		/// store and log reference.
		/// </summary>
		public PeriodicTallyStatisticRecord WithStartEndTime(DateTime startTime, DateTime endTime)
		{
			PeriodicTallyStatisticRecord CurrentRec = (PeriodicTallyStatisticRecord)MemberwiseClone();
			CurrentRec._startTime = startTime;
			CurrentRec._endTime = endTime;
			return CurrentRec;
		}

		private readonly LogExpressionResultStore<PeriodicTallyLogExpression, PeriodicTallyLogExpressions> _expressionValues = new LogExpressionResultStore<PeriodicTallyLogExpression, PeriodicTallyLogExpressions>();

		/// <summary>
		/// Orders by the raw EndTime, so ascending sorts put open-ended rows (DateTime.MaxValue)
		/// after every row that has an end.
		/// </summary>
		public class EndTimeComparer : System.Collections.IComparer
		{
			public int Compare(object x, object y)
			{
				PeriodicTallyStatisticRecord StatRecA = x as PeriodicTallyStatisticRecord;
				PeriodicTallyStatisticRecord StatRecB = y as PeriodicTallyStatisticRecord;
				return StatRecA.EndTime.CompareTo(StatRecB.EndTime);
			}
		}
	}
}

namespace Recording
{
	/// <summary>
	/// Adapts simulation output into the log: each AddRecord builds a record that evaluates the
	/// configured expressions against the given run space, then appends it. The end-of-simulation
	/// notification does nothing and returns false.
	/// </summary>
	internal class PeriodicTallyRecorder : ISimulationEndListener
	{
		private readonly PeriodicTallyStatisticLog _log;
		private readonly PeriodicTallyLogExpressions _logExpressions;
		private readonly IStatisticsSettings _statisticsSettings;

		public PeriodicTallyRecorder(PeriodicTallyStatisticLog TallyStatistics, PeriodicTallyLogExpressions TallyStatisticLogExpressions, IStatisticsSettings RunConfigInformation)
		{
			_log = TallyStatistics;
			_logExpressions = TallyStatisticLogExpressions;
			_statisticsSettings = RunConfigInformation;
		}

		public void AddRecord(ObjectRunSpace runSpace, string timePeriod, DateTime startTime, DateTime endTime, string objectType, string objectName, string dataSource, string category, string dataItem, int observations, double average, double minimum, double maximum, UnitType unitType, ConversionContext loadContext)
		{
			_log.Add(new PeriodicTallyStatisticRecord(timePeriod, startTime, endTime, objectType, objectName, dataSource, category, dataItem, observations, average, minimum, maximum, unitType, (PeriodicTallyLogExpressions)_logExpressions, runSpace, loadContext));
		}

		public bool NotifySimulationEnded(DateTime simulationEndTime, ConversionContext context)
		{
			return false;
		}
	}
}

namespace PeriodicStatistics
{
	/// <summary>
	/// A bindable list of records that also acts as ITypedList, so grids take their columns from
	/// GetItemProperties rather than from reflection alone. It subscribes to the session's
	/// experiment and expression events to keep the start time, stored results and columns current.
	/// </summary>
	internal class PeriodicTallyStatisticLog : BindingList<PeriodicTallyStatisticRecord>, IPeriodicTallyStatisticLog, IDorvetecCollection<IPeriodicTallyStatisticRecord>, IEnumerable<IPeriodicTallyStatisticRecord>, System.Collections.IEnumerable, IExportableLog, IRuntimeLog<IPeriodicTallyStatisticRecord>, ITypedList
	{
		/// <summary>
		/// The duration column: a value only for records with an end time, and null for open-ended
		/// rows.
		/// </summary>
		private class LogExpressionDescriptor : DurationPropertyDescriptor
		{
			public LogExpressionDescriptor(IStatisticsSettings statisticsSettings)
				: base(statisticsSettings)
			{
			}

			public override Type ComponentType => typeof(PeriodicTallyStatisticRecord);

			public override object GetValue(object component)
			{
				if (component is PeriodicTallyStatisticRecord componentAsReplicationStatisticsRec && componentAsReplicationStatisticsRec.HasEndTime)
				{
					return componentAsReplicationStatisticsRec.GetDurationHours(log);
				}
				return null;
			}
		}

		/// <summary>
		/// A read-only numeric column that reads a raw value through a delegate and converts it
		/// from base units to the unit the settings select for that record's own unit type. Rows in
		/// one column can therefore show different units.
		/// </summary>
		private class UnitConvertedStatDescriptor : DescriptorBase<PeriodicTallyStatisticRecord, double>
		{
			private readonly Func<PeriodicTallyStatisticRecord, UnitType> _getUnitType;

			private readonly Func<PeriodicTallyStatisticRecord, double> _getRawValue;

			private readonly IStatisticsSettings _statisticsSettings;

			public override object GetValue(object o)
			{
				if (!(o is PeriodicTallyStatisticRecord ReplicationStatisticsRec))
				{
					return null;
				}
				UnitType UnadjustUnitType = _getUnitType.Invoke(ReplicationStatisticsRec);
				return UnitConversions.FromBaseUnits(UnadjustUnitType, _statisticsSettings.GetUnitsFor(UnadjustUnitType), (ICurrencyAware)_statisticsSettings.UnitConversions, _getRawValue.Invoke(ReplicationStatisticsRec));
			}

			/// <summary>
			/// Setting and resetting are empty, so edits made through a bound grid are ignored.
			/// </summary>
			public override void SetValue(object o, object value)
			{
			}

			public override void ResetValue(object o)
			{
			}

			/// <summary>
			/// Splits the camel-case name into words for the column header.
			/// </summary>
			public override string DisplayName => Support.StringExtensions.SplitCamelCase(Name);

			public UnitConvertedStatDescriptor(IStatisticsSettings RunConfigurationInformation, string displayName, Func<PeriodicTallyStatisticRecord, UnitType> getCurrentUnitType, Func<PeriodicTallyStatisticRecord, double> getRawValue)
				: base(displayName, null)
			{
				_statisticsSettings = RunConfigurationInformation;
				_getUnitType = getCurrentUnitType;
				_getRawValue = getRawValue;
			}
		}

		/// <summary>
		/// A read-only text column giving the unit name the settings use for each record's unit
		/// type, so a reader can tell which unit the converted columns are in.
		/// </summary>
		private class UnitsDescriptor : DescriptorBase<PeriodicTallyStatisticRecord, string>
		{
			private readonly IStatisticsSettings _statisticsSettings;

			public override object GetValue(object o)
			{
				if (o is PeriodicTallyStatisticRecord ReplicationStatisticsRec)
				{
					return UnitConversions.UnitName(ReplicationStatisticsRec.UnitType, _statisticsSettings.GetUnitsFor(ReplicationStatisticsRec.UnitType));
				}
				return null;
			}

			public override void SetValue(object o, object value)
			{
			}

			public override void ResetValue(object o)
			{
			}

			public UnitsDescriptor(IStatisticsSettings RunConfigurationInformation)
				: base("Units", null)
			{
				_statisticsSettings = RunConfigurationInformation;
			}
		}

		/// <summary>
		/// Null only through the parameterless constructor; in that case no handlers are registered
		/// and no expression columns are produced.
		/// </summary>
		private readonly ModelSession _session;

		/// <summary>
		/// DateTime.MinValue until an experiment is added or ReadBinary reads a saved value; the
		/// record offset properties return 0 while it is unset.
		/// </summary>
		private DateTime _simulationStartTime;

		[Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
		public PeriodicTallyStatisticLog()
			: this(null)
		{
		}

		/// <summary>
		/// With suppressLogExpressionEvents set, or without an object definition, stored results
		/// and columns no longer follow later changes to the expression collection.
		/// </summary>
		public PeriodicTallyStatisticLog(ModelSession session, bool suppressLogExpressionEvents = false)
		{
			_session = session;
			if (_session != null)
			{
				_session.AddExperimentAddedHandler(UpdateSimulationStartTime);
			}
			if (!suppressLogExpressionEvents && _session != null && _session.GetObjectDefinition() != null)
			{
				_session.GetObjectDefinition().GetPathCollection().ListChanged += OnLogExpressionListChanged;
				_session.GetObjectDefinition().elementPublisherO.AddInsertedHandler(OnLogExpressionInserted);
				_session.GetObjectDefinition().elementPublisherO.AddChangedHandler(OnLogExpressionRemoved);
			}
		}

		public ModelSession GetHost()
		{
			return _session;
		}

		/// <summary>
		/// Reacts only to ItemChanged. Each record discards its stored result for the changed
		/// expression when RemoveResultIfReset decides the changed property requires it, then bound
		/// views are told that column's descriptor changed.
		/// </summary>
		private void OnLogExpressionListChanged(object sender, ListChangedEventArgs e)
		{
			if (e.ListChangedType == ListChangedType.ItemChanged)
			{
				PeriodicTallyLogExpression ResultLogExpression = _session.GetObjectDefinition().GetPathCollection()[e.OldIndex];
				foreach (PeriodicTallyStatisticRecord Rec in this)
				{
					Rec.ExpressionValues.RemoveResultIfReset(ResultLogExpression, e.PropertyDescriptor != null ? e.PropertyDescriptor.Name : null);
				}
				OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, new ExpressionPropertyDescriptor<PeriodicTallyLogExpression, PeriodicTallyStatisticRecord>(ResultLogExpression, _session)));
			}
		}

		/// <summary>
		/// Puts back values carried in the event's second value into each record, then announces a
		/// new column. It is paired with OnLogExpressionRemoved, which collects those values before
		/// deleting them.
		/// </summary>
		private void OnLogExpressionInserted(object sender, LogExpressionEventSource<PeriodicTallyLogExpression>.ItemEventArgs e)
		{
			LogExpressionBase.ApplyStoredValues<PeriodicTallyStatisticRecord>(e.GetSecondValue(), this, (PeriodicTallyStatisticRecord rec, object value) => rec.ExpressionValues.StoreResultUntyped(e.GetItem(), value));
			OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new ExpressionPropertyDescriptor<PeriodicTallyLogExpression, PeriodicTallyStatisticRecord>(e.GetItem(), _session)));
		}

		/// <summary>
		/// The order matters: each record's existing result is first gathered into the event's
		/// second value, with a true flag where a result was found. Only then are the results
		/// deleted and the column removal announced. Deleting first would leave nothing to restore
		/// on a later insert.
		/// </summary>
		private void OnLogExpressionRemoved(object sender, LogExpressionEventSource<PeriodicTallyLogExpression>.ItemEventArgs e)
		{
			e.SetSecondValue(LogExpressionBase.CollectValues<PeriodicTallyStatisticRecord>(this, delegate(PeriodicTallyStatisticRecord rec)
			{
				LogExpressionBase.IExpressionValue PropertyValue = null;
				if (rec.ExpressionValues.TryGetResult(e.GetItem(), out PropertyValue))
				{
					return Tuple.Create(true, PropertyValue);
				}
				return Tuple.Create(false, PropertyValue);
			}, e.GetSecondValue()));
			foreach (PeriodicTallyStatisticRecord Rec in this)
			{
				Rec.ExpressionValues.RemoveResult(e.GetItem());
			}
			OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new ExpressionPropertyDescriptor<PeriodicTallyLogExpression, PeriodicTallyStatisticRecord>(e.GetItem(), _session)));
		}

		internal DateTime GetSimulationStartTime()
		{
			return _simulationStartTime;
		}

		/// <summary>
		/// Runs each time the session reports an added experiment and copies the run settings'
		/// start time.
		/// </summary>
		private void UpdateSimulationStartTime(object sender, EventArgs e)
		{
			if (_session != null)
			{
				_simulationStartTime = _session.GetRunSettings().StartTime;
			}
		}

		/// <summary>
		/// BindingList routes both Add and Insert through here. Setting the back-reference before
		/// the base insert means handlers of the resulting ListChanged event already see it.
		/// </summary>
		protected override void InsertItem(int index, PeriodicTallyStatisticRecord item)
		{
			item.SetLog(this);
			base.InsertItem(index, item);
		}

		/// <summary>
		/// Raises a Reset change, so bound views reload every row and column.
		/// </summary>
		internal void RefreshBindings()
		{
			ResetBindings();
		}

		/// <summary>
		/// Reflected once for the type and shared by all logs; GetItemProperties copies it into a
		/// new list before adding computed columns.
		/// </summary>
		private static readonly PropertyDescriptorCollection ItemProperties = TypeDescriptor.GetProperties(typeof(PeriodicTallyStatisticRecord));

		IPeriodicTallyStatisticRecord IDorvetecCollection<IPeriodicTallyStatisticRecord>.this[int Index] => (IPeriodicTallyStatisticRecord)Items[Index];

		IEnumerator<IPeriodicTallyStatisticRecord> IEnumerable<IPeriodicTallyStatisticRecord>.GetEnumerator()
		{
			foreach (var statisticRecord in Items)
				yield return statisticRecord;
		}

		/// <summary>
		/// Returns null when the license created for the session's app context does not allow
		/// export.
		/// </summary>
		public IDataExportBindings ExportBindings
		{
			get
			{
				if (Schedules.LicenseManager.Create(_session.GetAppContext()).AllowsExport())
				{
					return _session.GetObjectDefinition().GetHistoryTable();
				}
				return null;
			}
		}

		public IDataExportResult ExportForInteractive()
		{
			return _session.GetObjectDefinition().GetHistoryTable().Export(TableExportReason.Interactive, (IAddInDataCache)null, (IExportContext2)null);
		}

		public IDataExportResult ExportForPlan()
		{
			return _session.GetObjectDefinition().GetHistoryTable().Export(TableExportReason.Plan, (IAddInDataCache)null, (IExportContext2)null);
		}

		public ILogExpressions RuntimeLogExpressions => _session.GetObjectDefinition().GetPathCollection();

		/// <summary>
		/// Log layout: a leading int constant, the start time, the expression count as Int16, each
		/// expression name in list order, the record count, then every record. Convert.ToInt16
		/// throws OverflowException above 32767 expressions.
		/// </summary>
		public void WriteBinary(BinaryWriter BinWriter, PeriodicTallyLogExpressions EstimationLogExpressions)
		{
			BinWriter.Write(257);
			BinWriter.Write(_simulationStartTime.ToBinary());
			BinWriter.Write(Convert.ToInt16(EstimationLogExpressions.Count));
			foreach (PeriodicTallyLogExpression CalcLogExpr in EstimationLogExpressions)
			{
				BinWriter.Write(CalcLogExpr.GetExpressionName());
			}
			BinWriter.Write(Count);
			foreach (PeriodicTallyStatisticRecord CurrentRec in Items)
			{
				CurrentRec.WriteBinary(BinWriter, EstimationLogExpressions);
			}
		}

		/// <summary>
		/// Appends rather than replaces: each loaded record is added after any existing ones, and
		/// Add gives it the back-reference. The reader calls back with the saved start time, with
		/// each record's fields, and with each stored expression result.
		/// </summary>
		internal void ReadBinary(BinaryReader BinReader, IStatisticsSettings RunConfigurationInformation, PeriodicTallyLogExpressions PlanningConfigurationLogExpressions, bool rebuildLog = false)
		{
			// One context is shared by every record read in this call, so their strings are
			// transformed together.
			ConversionContext loadContext = new ConversionContext();
			foreach (PeriodicTallyStatisticRecord statRecord in TableReader.ReadRouteRecords<PeriodicTallyStatisticRecord>(BinReader, delegate(DateTime startTime)
			{
				_simulationStartTime = startTime;
			}, delegate(string timePeriod, DateTime startTime, DateTime endTime, string objectType, string objectName, string dataSource, string category, string dataItem, int observations, double average, double minimum, double maximum, UnitType unitType)
			{
				return new PeriodicTallyStatisticRecord(timePeriod, startTime, endTime, objectType, objectName, dataSource, category, dataItem, observations, average, minimum, maximum, unitType, loadContext);
			}, delegate(PeriodicTallyStatisticRecord record, string expressionName, ExpressionDataFormat dataFormat, double numericValue, long integerValue, string textValue)
			{
				// A result is attached only when an expression with a matching name exists; names
				// are compared ignoring case. With rebuildLog set, a missing name creates a new
				// expression with that name and data format and adds it. With a null collection
				// every stored result is dropped.
				if (PlanningConfigurationLogExpressions != null)
				{
					PeriodicTallyLogExpression logExpression = PlanningConfigurationLogExpressions.Find((Predicate<PeriodicTallyLogExpression>)((PeriodicTallyLogExpression candidate) => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(candidate.GetExpressionName(), expressionName)));
					if (logExpression == null && rebuildLog)
					{
						logExpression = new PeriodicTallyLogExpression(null);
						logExpression.SetExpressionName(expressionName);
						logExpression.DataFormat = dataFormat;
						PlanningConfigurationLogExpressions.Add(logExpression);
					}
					if (logExpression != null)
					{
						LogExpressionBase.IExpressionValue value = LogExpressionBase.CreateValue(dataFormat, numericValue, integerValue, textValue);
						record.ExpressionValues.StoreResult(logExpression, value);
					}
				}
			}, null, null))
			{
				Add(statRecord);
			}
		}

		/// <summary>
		/// Supplies the grid columns. A nested Color property gets no child columns. Otherwise the
		/// reflected properties come first, with the duration column placed right after
		/// DisplayableEndTime: at position 2 it lands at 3, and if not found it goes first. Then
		/// come the converted average, minimum and maximum, the units column, and one column per
		/// session expression.
		/// </summary>
		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			var LocalCalcStats = listAccessors;

			if (LocalCalcStats != null && LocalCalcStats.Length != 0 && LocalCalcStats[LocalCalcStats.Length - 1].PropertyType.Equals(typeof(System.Drawing.Color)))
			{
				return PropertyDescriptorCollection.Empty;
			}
			List<PropertyDescriptor> Properties = new List<PropertyDescriptor>();
			foreach (PropertyDescriptor pd in ItemProperties)
			{
				Properties.Add(pd);
			}
			int DisplayableEndTimeIndex = Properties.FindIndex((Predicate<PropertyDescriptor>)((PropertyDescriptor descriptor) => descriptor.Name == PropertyNames<PeriodicTallyStatisticRecord>.GetPropertyName<DateTime?>((PeriodicTallyStatisticRecord r) => r.DisplayableEndTime)));

			Properties.Insert(DisplayableEndTimeIndex + 1, new LogExpressionDescriptor(_session));
			Properties.Add(new UnitConvertedStatDescriptor(_session, "Average", (Func<PeriodicTallyStatisticRecord, UnitType>)((PeriodicTallyStatisticRecord r) => r.UnitType), (Func<PeriodicTallyStatisticRecord, double>)((PeriodicTallyStatisticRecord r) => r.RawAverage)));
			Properties.Add(new UnitConvertedStatDescriptor(_session, "Minimum", (Func<PeriodicTallyStatisticRecord, UnitType>)((PeriodicTallyStatisticRecord r) => r.UnitType), (Func<PeriodicTallyStatisticRecord, double>)((PeriodicTallyStatisticRecord r) => r.RawMinimum)));
			Properties.Add(new UnitConvertedStatDescriptor(_session, "Maximum", (Func<PeriodicTallyStatisticRecord, UnitType>)((PeriodicTallyStatisticRecord r) => r.UnitType), (Func<PeriodicTallyStatisticRecord, double>)((PeriodicTallyStatisticRecord r) => r.RawMaximum)));
			Properties.Add(new UnitsDescriptor(_session));
			if (_session != null)
			{
				foreach (PeriodicTallyLogExpression logExpression in _session.GetObjectDefinition().GetPathCollection())
					Properties.Add(new ExpressionPropertyDescriptor<PeriodicTallyLogExpression, PeriodicTallyStatisticRecord>(logExpression, _session));
			}
			return new PropertyDescriptorCollection(Properties.ToArray());
		}

		/// <summary>
		/// A null name leaves the list unnamed for binding.
		/// </summary>
		public string GetListName(PropertyDescriptor[] listAccessors)
		{
			return null;
		}
	}
}

namespace LogExpressions
{
	/// <summary>
	/// The tally-statistic kind of log expression, which gives the base class its count and name
	/// lookup, warning texts and XML element name.
	/// </summary>
	internal class PeriodicTallyLogExpression : LogExpressionBase
	{
		private const string PeriodicTallyStatisticLogExpression = "PeriodicTallyStatisticLogExpression";

		protected override int GetLogExpressionCount(ObjectDefinition Ctx)
		{
			return Ctx.GetPathCollection().Count;
		}

		/// <summary>
		/// Names are compared here with case-sensitive ==, unlike the case-insensitive matching the
		/// log uses when loading and looking up values.
		/// </summary>
		protected override bool HasNamedExpression(ObjectDefinition Ctx, string Name)
		{
			return Ctx.GetPathCollection().Find((Predicate<PeriodicTallyLogExpression>)((PeriodicTallyLogExpression candidate) => candidate.GetExpressionName() == Name)) != null;
		}

		protected override string WarningNomenPrefix => "PeriodicTallyStatisticLogExpression_";

		protected override string WarningHeading => ResourceStrings.PeriodicTallyStatisticLogExpressionWarningHeading();

		protected override string WarningContent => string.Format(ResourceStrings.PeriodicTallyStatisticLogExpressionWarningContent(), GetExpressionName());

		protected override string ExpressionPropertyDescription => ResourceStrings.PeriodicTallyStatisticLogExpressionPropertyDescriptionExpression();

		protected override string LogExpressionXmlElement => PeriodicTallyStatisticLogExpression;

		/// <summary>
		/// Returns null when the reader is not on this type's element. Otherwise the expression is
		/// created through the object definition's factory and then fills itself from the XML.
		/// </summary>
		internal static PeriodicTallyLogExpression ReadFromXml(XmlReader Reader, XmlReadContext LoadContext, ObjectDefinition Collection)
		{
			if (Reader.Name == PeriodicTallyStatisticLogExpression)
			{
				PeriodicTallyLogExpression NewExpression = Collection.CreatePeriodicTallyLogExpression();
				NewExpression.ReadXml(Reader, LoadContext);
				return NewExpression;
			}
			return null;
		}

		public PeriodicTallyLogExpression(ObjectDefinition owner)
			: base(owner)
		{
		}
	}
}

namespace PeriodicStatistics
{
	/// <summary>
	/// The collection of tally-statistic expressions. It forwards each insert, removal and change
	/// to the context's publisher, and each forward does nothing when there is no context.
	/// </summary>
	internal class PeriodicTallyLogExpressions : LogExpressionCollectionBase<PeriodicTallyLogExpression>
	{
		protected override PeriodicTallyLogExpression CreateLogExpression(ObjectDefinition Ctx)
		{
			return new PeriodicTallyLogExpression(Ctx);
		}

		protected override void NotifyLogExpressionInserted(PeriodicTallyLogExpression LogExpr, int Index, object NotificationID)
		{
			GetContext()?.elementPublisherO.InsertItem(LogExpr, Index, NotificationID);
		}

		/// <summary>
		/// Returns whatever the publisher hands back for the removed expression, or null without a
		/// context.
		/// </summary>
		protected override object NotifyLogExpressionRemoved(PeriodicTallyLogExpression LogExpr)
		{
			return GetContext()?.elementPublisherO.RemoveAndCollectValue(LogExpr);
		}

		protected override void NotifyLogExpressionChanged(PeriodicTallyLogExpression LogExpr, int PreviousIndex)
		{
			GetContext()?.elementPublisherO.RemoveItem(LogExpr, PreviousIndex);
		}

		protected override string LogExpressionsXmlElement => "PeriodicTallyStatisticLogExpressions";

		public PeriodicTallyLogExpressions(ObjectDefinition Ctx)
			: base(Ctx)
		{
		}

		protected override PeriodicTallyLogExpression CreateFromXml(XmlReader Reader, XmlReadContext LoadContext)
		{
			return PeriodicTallyLogExpression.ReadFromXml(Reader, LoadContext, GetContext());
		}
	}
}
