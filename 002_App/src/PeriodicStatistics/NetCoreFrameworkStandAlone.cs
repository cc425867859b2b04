/*
 * Records periodic output statistics: each record holds a time period, the object and data item it
 * describes, start and end values with their units, and the results of log expressions. A
 * collector builds each record during a run, evaluating the expressions at construction, and adds
 * it to the log. The log is a binding list that links every inserted record back to itself. It
 * also builds bindable columns for duration, scaled values, units and each expression, and keeps
 * stored results in step as expressions are inserted, changed or removed. Log and records write to
 * a binary stream in a fixed order and are rebuilt through reader callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.IO;
using System.ComponentModel;
using System.Reflection;
using System.Drawing;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Dorvetec.Utils;
using GalteZa;
using GalteZa.Extensions;
using Debug = System.Diagnostics.Debug;

namespace PeriodicStatistics
{
	/// <summary>
	/// Only the start and end times and the log back-reference change after construction:
	/// WithStartEndTime sets the times on a copy, and SetLog sets the log when the record enters a
	/// log.
	/// </summary>
	internal class PeriodicOutputStatisticRecord : GalteZa.IPeriodicOutputStatisticRecord, GalteZa.IRuntimeLogRecord, PropertyGrid.IExpressionEvaluator<LogExpressions.PeriodicOutputStatisticLogExpression>, Allocation.ITimeSpan<PeriodicOutputStatisticRecord>
	{
		private readonly string timePeriod;
		private System.DateTime startTime;
		/// <summary>
		/// An end time of DateTime.MaxValue means the period has no end, as HasEndTime and
		/// DisplayableEndTime test.
		/// </summary>
		private System.DateTime endTime;
		private readonly string objectType;
		private readonly string objectName;
		private readonly string dataSource;
		private readonly string category;
		private readonly string dataItem;
		private readonly double startValue;
		private readonly double endValue;
		private readonly Dorvetec.DorvetecEnums.UnitType units;
		/// <summary>
		/// Stays null until PeriodicOutputStatisticLog.InsertItem calls SetLog. The offsets read
		/// zero while it is null, and GetLogExpressionValue needs it set because it reaches the
		/// owner through it.
		/// </summary>
		private PeriodicOutputStatisticLog log;
		/// <summary>
		/// Per-record store of expression results, keyed by expression; the log's handlers add,
		/// reset and remove entries as the expression list changes.
		/// </summary>
		private readonly PropertyGrid.LogExpressionResultStore<LogExpressions.PeriodicOutputStatisticLogExpression, PeriodicOutputStatisticLogExpressions> expressionValues = new PropertyGrid.LogExpressionResultStore<LogExpressions.PeriodicOutputStatisticLogExpression, PeriodicOutputStatisticLogExpressions>();

		/// <summary>
		/// String fields pass through ApplyTransform with the given context, while times, values
		/// and units are stored unchanged. No expression is evaluated here, so the binary reader
		/// uses this overload and fills results afterwards through AddExpressionValue.
		/// </summary>
		public PeriodicOutputStatisticRecord(string timePeriod, System.DateTime startTime, System.DateTime endTime, string objectType, string objectName, string dataSource, string category, string dataItem, double startValue, double endValue, Dorvetec.DorvetecEnums.UnitType units, ComponentExtensions.ConversionContext context)
		{
			this.timePeriod = Support.StringExtensions.ApplyTransform(timePeriod, context);
			this.startTime = startTime;
			this.endTime = endTime;
			this.objectType = Support.StringExtensions.ApplyTransform(objectType, context);
			this.objectName = Support.StringExtensions.ApplyTransform(objectName, context);
			this.dataSource = Support.StringExtensions.ApplyTransform(dataSource, context);
			this.category = Support.StringExtensions.ApplyTransform(category, context);
			this.dataItem = Support.StringExtensions.ApplyTransform(dataItem, context);
			this.startValue = startValue;
			this.endValue = endValue;
			this.units = units;
		}

		/// <summary>
		/// Evaluates every expression once, against the run space, when the record is created.
		/// Later changes to the expressions reach this record only through the log's handlers.
		/// </summary>
		public PeriodicOutputStatisticRecord(string timePeriod, System.DateTime startTime, System.DateTime endTime, string objectType, string objectName, string dataSource, string category, string dataItem, double startValue, double endValue, Dorvetec.DorvetecEnums.UnitType units, PeriodicOutputStatisticLogExpressions expressions, Storage.ObjectRunSpace runSpace, ComponentExtensions.ConversionContext context) : this(timePeriod, startTime, endTime, objectType, objectName, dataSource, category, dataItem, startValue, endValue, units, context)
		{
			expressionValues.EvaluateAll(default(GalteZa.LogExpressionEvaluationType), expressions, runSpace, null, null, null, null);
		}

		/// <summary>
		/// Called from PeriodicOutputStatisticLog.InsertItem, so any record added through the list
		/// gets its back-reference.
		/// </summary>
		internal void SetLog(PeriodicOutputStatisticLog log)
		{
			this.log = log;
		}

		[DisplayName("Time Period"), Obfuscation(Exclude = true)]
		public string TimePeriod => timePeriod;

		[DisplayName("Start Time"), Obfuscation(Exclude = true)]
		public DateTime StartTime => startTime;

		/// <summary>
		/// Returns null for an open record (end at MaxValue) so the column shows blank. Sorting
		/// uses EndTimeComparer on the raw EndTime, so blank rows sort after dated ones in
		/// ascending order.
		/// </summary>
		[DisplayName("End Time"), Dorvetec.Containers.Comparer(typeof(EndTimeComparer)), Obfuscation(Exclude = true)]
		public DateTime? DisplayableEndTime
		{
			get
			{
				if (!(endTime == DateTime.MaxValue))
				{
					return endTime;
				}
				return (DateTime?)null;
			}
		}

		[Browsable(false), Obfuscation(Exclude = true)]
		public DateTime EndTime => endTime;

		/// <summary>
		/// Hours from the simulation start. For example, a start at 06:00 with the simulation
		/// starting at 00:00 gives 6.0, and a start before the simulation start gives a negative
		/// value. It returns 0 when the record is not in a log or the start is still
		/// DateTime.MinValue.
		/// </summary>
		[ColumnOptions(Visible = false), Obfuscation(Exclude = true)]
		public double StartTimeOffset
		{
			get
			{
				if (log == null || log.GetSimulationStart() == System.DateTime.MinValue)
				{
					return 0d;
				}
				return (startTime - log.GetSimulationStart()).TotalHours;
			}
		}

		/// <summary>
		/// Same rule as StartTimeOffset. For an open record the MaxValue end time yields a very
		/// large number of hours rather than a blank.
		/// </summary>
		[ColumnOptions(Visible = false), Obfuscation(Exclude = true)]
		public double EndTimeOffset
		{
			get
			{
				if (log == null || log.GetSimulationStart() == System.DateTime.MinValue)
				{
					return 0d;
				}
				return (endTime - log.GetSimulationStart()).TotalHours;
			}
		}

		[Browsable(false)]
		public bool HasEndTime => endTime != System.DateTime.MaxValue;

		/// <summary>
		/// Takes the span in hours and converts it from base time units into the time unit the
		/// settings choose. For example, 08:00 to 10:30 is 2.5 hours before conversion. With null
		/// settings the raw hours are returned. Callers should check HasEndTime first, since an
		/// open record yields a huge span; DurationDescriptor does this.
		/// </summary>
		public double GetDurationInUnits(Descriptors.IStatisticsSettings settings)
		{
			double hours = (endTime - startTime).TotalHours;
			if (settings != null)
			{
				return ComponentExtensions.UnitConversions.FromBaseUnits(Dorvetec.DorvetecEnums.UnitType.Time, settings.GetUnitsFor(Dorvetec.DorvetecEnums.UnitType.Time), settings.UnitConversions, hours);
			}
			return hours;
		}

		[DisplayName("Object Type"), Obfuscation(Exclude = true)]
		public string ObjectType => objectType;

		[DisplayName("Object Name"), Obfuscation(Exclude = true)]
		public string ObjectName => objectName;

		[DisplayName("Data Source"), Obfuscation(Exclude = true)]
		public string DataSource => dataSource;

		[DisplayName("Category"), Obfuscation(Exclude = true)]
		public string Category => category;

		[DisplayName("Data Item"), Obfuscation(Exclude = true)]
		public string DataItem => dataItem;

		[Browsable(false)]
		public double StartAmount => startValue;

		/// <summary>
		/// The interface members StartValue and EndValue map to the StartAmount and EndAmount
		/// properties.
		/// </summary>
		double GalteZa.IPeriodicOutputStatisticRecord.StartValue => StartAmount;

		[Browsable(false)]
		public double EndAmount => endValue;

		double GalteZa.IPeriodicOutputStatisticRecord.EndValue => EndAmount;

		/// <summary>
		/// Kept in base units; for example, 40 to 65 gives 25. ScaledValueDescriptor converts it
		/// for display.
		/// </summary>
		[Browsable(false)]
		public double ValueChange => endValue - startValue;

		[Browsable(false)]
		public Dorvetec.DorvetecEnums.UnitType Units => units;

		/// <summary>
		/// Finds the expression by case-insensitive name in the owning session's expression
		/// collection. It returns null when no expression matches and throws ArgumentNullException
		/// for a null name. The record must be in a log with a session, because the lookup goes
		/// through log.GetOwner(). No settings are passed to the store, unlike GetExpressionValue.
		/// </summary>
		public object GetLogExpressionValue(string columnName)
		{
			ColumnNameMatcher matcher = new ColumnNameMatcher();
			matcher.ColumnName = columnName;
			if (matcher.ColumnName == null)
			{
				throw new ArgumentNullException("columnName");
			}
			LogExpressions.PeriodicOutputStatisticLogExpression expression = log.GetOwner().GetObjectDefinition().GetLinkCollection().Find(matcher.MatchesColumnName);
			if (expression == null)
			{
				return null;
			}
			return expressionValues.GetResultValue(expression, (Descriptors.IStatisticsSettings)null, HasEndTime);
		}

		[Browsable(false)]
		public PropertyGrid.LogExpressionResultStore<LogExpressions.PeriodicOutputStatisticLogExpression, PeriodicOutputStatisticLogExpressions> ExpressionValues => expressionValues;

		/// <summary>
		/// Same lookup into the result store as GetLogExpressionValue, but the caller supplies the
		/// expression and the settings directly.
		/// </summary>
		public object GetExpressionValue(LogExpressions.PeriodicOutputStatisticLogExpression expression, Descriptors.IStatisticsSettings settings)
		{
			return expressionValues.GetResultValue(expression, settings, HasEndTime);
		}

		/// <summary>
		/// Field order here is the stream format: the integer 257, the period, both times, the five
		/// strings, both values, the units as int, then results for the given expressions. Readers
		/// depend on this order, so any change must be made on both sides. ToBinary keeps each
		/// DateTime's Kind along with its ticks.
		/// </summary>
		internal void WriteBinary(BinaryWriter writer, PeriodicOutputStatisticLogExpressions expressions)
		{
			writer.Write(257);
			writer.Write(timePeriod);
			writer.Write(startTime.ToBinary());
			writer.Write(endTime.ToBinary());
			writer.Write(objectType);
			writer.Write(objectName);
			writer.Write(dataSource);
			writer.Write(category);
			writer.Write(dataItem);
			writer.Write(startValue);
			writer.Write(endValue);
			writer.Write((int)units);
			expressionValues.WriteResults(writer, expressions);
		}

		/// <summary>
		/// MemberwiseClone makes a shallow copy, so only the two times differ. Reference fields
		/// such as the log, and whatever the result store refers to, are shared with the original.
		/// </summary>
		public PeriodicOutputStatisticRecord WithStartEndTime(DateTime startTime, DateTime endTime)
		{
			PeriodicOutputStatisticRecord copy = (PeriodicOutputStatisticRecord)MemberwiseClone();
			copy.startTime = startTime;
			copy.endTime = endTime;
			return copy;
		}

		/// <summary>
		/// Compares the raw EndTime of two records, so open records (MaxValue) order last. Both
		/// arguments must be records, because the result of each as-cast is used without a check.
		/// </summary>
		public class EndTimeComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				PeriodicOutputStatisticRecord first = x as PeriodicOutputStatisticRecord;
				PeriodicOutputStatisticRecord second = y as PeriodicOutputStatisticRecord;
				return first.EndTime.CompareTo(second.EndTime);
			}
		}

		/// <summary>
		/// Carries the column name into a predicate for Find; the comparison ignores case.
		/// </summary>
		private sealed class ColumnNameMatcher
		{
			public string ColumnName;

			internal bool MatchesColumnName(LogExpressions.PeriodicOutputStatisticLogExpression expression)
			{
				return string.Compare(expression.GetExpressionName(), ColumnName, true) == 0;
			}
		}
	}
}
namespace Recording
{
	/// <summary>
	/// Feeds records into a single log during a run, evaluating the shared expression set for each
	/// record at creation.
	/// </summary>
	internal class PeriodicStatisticCollector : PropertyGrid.ISimulationEndListener
	{
		private readonly PeriodicStatistics.PeriodicOutputStatisticLog log;
		private readonly PeriodicStatistics.PeriodicOutputStatisticLogExpressions expressions;
		private readonly Descriptors.IStatisticsSettings settings;

		public PeriodicStatisticCollector(PeriodicStatistics.PeriodicOutputStatisticLog log, PeriodicStatistics.PeriodicOutputStatisticLogExpressions expressions, Descriptors.IStatisticsSettings settings)
		{
			this.log = log;
			this.expressions = expressions;
			this.settings = settings;
		}

		/// <summary>
		/// The new record evaluates the expressions against the run space in its constructor. Add
		/// then routes through the log's InsertItem, which sets the record's back-reference.
		/// </summary>
		public void AddRecord(Storage.ObjectRunSpace runSpace, string timePeriod, DateTime startTime, DateTime endTime, string objectType, string objectName, string dataSource, string category, string dataItem, double startValue, double endValue, Dorvetec.DorvetecEnums.UnitType units, ComponentExtensions.ConversionContext context)
		{
			log.Add(new PeriodicStatistics.PeriodicOutputStatisticRecord(timePeriod, startTime, endTime, objectType, objectName, dataSource, category, dataItem, startValue, endValue, units, expressions, runSpace, context));
		}

		/// <summary>
		/// Returns false and leaves the log and its records unchanged.
		/// </summary>
		public bool NotifySimulationEnded(System.DateTime endTime, ComponentExtensions.ConversionContext context)
		{
			return false;
		}
	}
}
namespace PeriodicStatistics
{
	/// <summary>
	/// A binding list of records that also acts as a typed list. GetItemProperties supplies the
	/// columns, and the expression event handlers keep both the columns and the per-record results
	/// current.
	/// </summary>
	internal class PeriodicOutputStatisticLog : System.ComponentModel.BindingList<PeriodicOutputStatisticRecord>, GalteZa.IPeriodicOutputStatisticLog, GalteZa.IDorvetecCollection<GalteZa.IPeriodicOutputStatisticRecord>, IEnumerable<GalteZa.IPeriodicOutputStatisticRecord>, IEnumerable, GalteZa.IExportableLog, GalteZa.IRuntimeLog<GalteZa.IPeriodicOutputStatisticRecord>, System.ComponentModel.ITypedList
	{
		/// <summary>
		/// Read once per type and shared by every log as the base set of columns that
		/// GetItemProperties extends.
		/// </summary>
		private static readonly System.ComponentModel.PropertyDescriptorCollection RecordProperties = System.ComponentModel.TypeDescriptor.GetProperties(typeof(PeriodicOutputStatisticRecord));
		private readonly App.Experiments.ModelSession session;
		/// <summary>
		/// Stays DateTime.MinValue until OnStartTimeChanged or a binary read sets it; until then
		/// the records' offsets report 0.
		/// </summary>
		private DateTime simulationStart;

		[Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
		public PeriodicOutputStatisticLog() : this(null)
		{
		}

		/// <summary>
		/// With a session, the log refreshes its start time whenever an experiment is added. Unless
		/// detached, it also subscribes to the session's expression list and publisher events. The
		/// parameterless constructor passes a null session, so nothing is subscribed, and members
		/// that go through the session, such as the export members and GetOwner's users, then have
		/// no owner to use.
		/// </summary>
		public PeriodicOutputStatisticLog(App.Experiments.ModelSession owner, bool detached = false)
		{
			session = owner;
			if (session!=null)
			{
				session.AddExperimentAddedHandler(OnStartTimeChanged);
			}
			if (!detached && session!=null && session.GetObjectDefinition() != null)
			{
				session.GetObjectDefinition().GetLinkCollection().ListChanged += OnLogExpressionsListChanged;
				session.GetObjectDefinition().elementPublisherM.AddInsertedHandler(OnLogExpressionInserted);
				session.GetObjectDefinition().elementPublisherM.AddChangedHandler(OnLogExpressionDeleted);
			}
		}

		public App.Experiments.ModelSession GetOwner()
		{
			return session;
		}

		/// <summary>
		/// Acts only on ItemChanged. It takes the changed expression at the event's OldIndex and
		/// lets each record drop its cached result if that property change resets it. It then
		/// raises PropertyDescriptorChanged so bound views refresh that column.
		/// </summary>
		private void OnLogExpressionsListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
		{
			if (e.ListChangedType == System.ComponentModel.ListChangedType.ItemChanged)
			{
				LogExpressions.PeriodicOutputStatisticLogExpression expression = session.GetObjectDefinition().GetLinkCollection()[e.OldIndex];
				using (IEnumerator<PeriodicOutputStatisticRecord> enumerator = GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						PeriodicOutputStatisticRecord record = enumerator.Current;
						record.ExpressionValues.RemoveResultIfReset(expression, (e.PropertyDescriptor != null) ? e.PropertyDescriptor.Name : null);
					}
				}
				OnListChanged(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorChanged, new Properties2.ExpressionPropertyDescriptor<LogExpressions.PeriodicOutputStatisticLogExpression, PeriodicOutputStatisticRecord>(expression, session)));
			}
		}

		/// <summary>
		/// Restores values carried in the event's second value, such as those collected by
		/// OnLogExpressionDeleted, into each record under the new expression. It then raises
		/// PropertyDescriptorAdded so bound views add the column.
		/// </summary>
		private void OnLogExpressionInserted(object sender, PropertyGrid.LogExpressionEventSource<LogExpressions.PeriodicOutputStatisticLogExpression>.ItemEventArgs e)
		{
			ExpressionAddedContext context = new ExpressionAddedContext();
			context.changeArgs = e;
			Properties2.LogExpressionBase.ApplyStoredValues<PeriodicOutputStatisticRecord>(context.changeArgs.GetSecondValue(), this, context.SetRecordValue);
			OnListChanged(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorAdded, new Properties2.ExpressionPropertyDescriptor<LogExpressions.PeriodicOutputStatisticLogExpression, PeriodicOutputStatisticRecord>(context.changeArgs.GetItem(), session)));
		}

		/// <summary>
		/// The order matters: values are collected into the event args before the results are
		/// removed, otherwise nothing would be left to carry over to a later insert.
		/// PropertyDescriptorDeleted then tells bound views to drop the column.
		/// </summary>
		private void OnLogExpressionDeleted(object sender, PropertyGrid.LogExpressionEventSource<LogExpressions.PeriodicOutputStatisticLogExpression>.ItemEventArgs e)
		{
			ExpressionDeletedContext context = new ExpressionDeletedContext();
			context.changeArgs = e;
			context.changeArgs.SetSecondValue(Properties2.LogExpressionBase.CollectValues<PeriodicOutputStatisticRecord>(this, context.TryGetExpressionValue, context.changeArgs.GetSecondValue()));
			using (IEnumerator<PeriodicOutputStatisticRecord> enumerator = GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					PeriodicOutputStatisticRecord record = enumerator.Current;
					record.ExpressionValues.RemoveResult(context.changeArgs.GetItem());
				}
			}
			OnListChanged(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorDeleted, new Properties2.ExpressionPropertyDescriptor<LogExpressions.PeriodicOutputStatisticLogExpression, PeriodicOutputStatisticRecord>(context.changeArgs.GetItem(), session)));
		}

		/// <summary>
		/// Runs whenever the session adds an experiment and copies the run settings' start time
		/// used by the offsets.
		/// </summary>
		private void OnStartTimeChanged(object sender, System.EventArgs e)
		{
			if (session != null)
			{
				simulationStart = session.GetRunSettings().StartTime;
			}
		}

		internal DateTime GetSimulationStart()
		{
			return simulationStart;
		}

		/// <summary>
		/// Add and Insert on the binding list both reach this override, so a record's log is set
		/// before the base raises ListChanged and any listener reading offsets sees it.
		/// </summary>
		protected override void InsertItem(int index, PeriodicOutputStatisticRecord item)
		{
			item.SetLog(this);
			base.InsertItem(index, item);
		}

		/// <summary>
		/// Raises a full Reset on the list so bound views reread every row.
		/// </summary>
		internal void ResetRecordBindings()
		{
			ResetBindings();
		}

		/// <summary>
		/// Interface views over the same Items list, typed as the interface record.
		/// </summary>
		GalteZa.IPeriodicOutputStatisticRecord GalteZa.IDorvetecCollection<GalteZa.IPeriodicOutputStatisticRecord>.this[int index] => Items[index];

		IEnumerator<GalteZa.IPeriodicOutputStatisticRecord> IEnumerable<GalteZa.IPeriodicOutputStatisticRecord>.GetEnumerator()
		{
			return Items.GetEnumerator();
		}

		/// <summary>
		/// Returns null when the license check for the session disallows export, otherwise the
		/// definition's log table. It needs a non-null session.
		/// </summary>
		public GalteZa.IDataExportBindings ExportBindings
		{
			get
			{
				if (global::Schedules.LicenseManager.Create(session.GetAppContext()).AllowsExport())
				{
					return session.GetObjectDefinition().GetLogTable();
				}
				return null;
			}
		}

		/// <summary>
		/// Both export methods go through the definition's log table and differ only in the reason
		/// passed.
		/// </summary>
		public GalteZa.IDataExportResult ExportForInteractive()
		{
			return session.GetObjectDefinition().GetLogTable().ExportData(TableExportReason.Interactive, null, null);
		}

		public GalteZa.IDataExportResult ExportForPlan()
		{
			return session.GetObjectDefinition().GetLogTable().ExportData(TableExportReason.Plan, null, null);
		}

		public GalteZa.ILogExpressions RuntimeLogExpressions => session.GetObjectDefinition().GetLinkCollection();

		/// <summary>
		/// Stream layout: the integer 257, the simulation start, the expression count as Int16,
		/// each expression name in collection order, the record count as int, then each record.
		/// Convert.ToInt16 throws OverflowException above 32767 expressions. Each record writes
		/// results for the same collection, so the names and results stay aligned.
		/// </summary>
		public void WriteRecordsBinary(BinaryWriter writer, PeriodicOutputStatisticLogExpressions expressions)
		{
			writer.Write(257);
			writer.Write(simulationStart.ToBinary());
			writer.Write(Convert.ToInt16(expressions.Count));
			foreach (LogExpressions.PeriodicOutputStatisticLogExpression expression in expressions)
			{
				writer.Write(expression.GetExpressionName());
			}
			writer.Write(Count);
			foreach (PeriodicOutputStatisticRecord record in Items)
			{
				record.WriteBinary(writer, expressions);
			}
		}

		/// <summary>
		/// Appends to any records already present and does not clear them. TableReader drives three
		/// callbacks: one sets the simulation start, one builds a record without evaluation, and
		/// one stores each expression value. Add then sets each record's log. With createMissing,
		/// names not found are added to the passed expressions.
		/// </summary>
		internal void ReadRecordsBinary(BinaryReader reader, Descriptors.IStatisticsSettings settings, PeriodicOutputStatisticLogExpressions expressions, bool createMissing = false)
		{
			LogReaderContext context = new LogReaderContext();
			context.collection = this;
			context.expressions = expressions;
			context.createMissing = createMissing;
			// A fresh conversion context applies the string transforms to every record built
			// during this read.
			context.runtimeState = new ComponentExtensions.ConversionContext();
			using (IEnumerator<PeriodicOutputStatisticRecord> enumerator = Scheduling.TableReader.ReadUnitRecords<PeriodicOutputStatisticRecord>(reader, context.SetStartTime, context.CreateRecord, context.AddExpressionValue, null, null).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					PeriodicOutputStatisticRecord record = enumerator.Current;
					Add(record);
				}
			}
		}

		/// <summary>
		/// A Color-typed last accessor yields no columns. Otherwise the order is the record's own
		/// properties, Duration right after End Time, the three scaled values, Units, then one
		/// column per session expression. If no End Time descriptor is found, FindIndex returns -1
		/// and Duration goes first.
		/// </summary>
		public System.ComponentModel.PropertyDescriptorCollection GetItemProperties(System.ComponentModel.PropertyDescriptor[] listAccessors)
		{
			if (listAccessors != null && listAccessors.Length != 0 && listAccessors[listAccessors.Length - 1].PropertyType.Equals(typeof(Color)))
			{
				return System.ComponentModel.PropertyDescriptorCollection.Empty;
			}
			List<System.ComponentModel.PropertyDescriptor> descriptors = new List<System.ComponentModel.PropertyDescriptor>();
			int endTimeIndex;
			foreach (System.ComponentModel.PropertyDescriptor descriptor in RecordProperties)
			{
				descriptors.Add(descriptor);
			}
			// The predicate and getters are created on first use and kept in static fields, so
			// later calls reuse the same delegates.
			endTimeIndex = descriptors.FindIndex(DescriptorAccessors.DisplayableEndTimeFilter ?? (DescriptorAccessors.DisplayableEndTimeFilter = new System.Predicate<System.ComponentModel.PropertyDescriptor>(DescriptorAccessors.Instance.IsDisplayableEndTime)));
			descriptors.Insert(endTimeIndex + 1, new DurationDescriptor(session));
			descriptors.Add(new ScaledValueDescriptor(session, "StartValue", DescriptorAccessors.UnitsGetter ?? (DescriptorAccessors.UnitsGetter = new System.Func<PeriodicOutputStatisticRecord, Dorvetec.DorvetecEnums.UnitType>(DescriptorAccessors.Instance.GetUnitType)), DescriptorAccessors.StartValueGetter ?? (DescriptorAccessors.StartValueGetter = new System.Func<PeriodicOutputStatisticRecord, double>(DescriptorAccessors.Instance.GetStartValue))));
			descriptors.Add(new ScaledValueDescriptor(session, "EndValue", DescriptorAccessors.EndUnitsGetter ?? (DescriptorAccessors.EndUnitsGetter = new System.Func<PeriodicOutputStatisticRecord, Dorvetec.DorvetecEnums.UnitType>(DescriptorAccessors.Instance.GetEndUnitType)), DescriptorAccessors.EndValueGetter ?? (DescriptorAccessors.EndValueGetter = new System.Func<PeriodicOutputStatisticRecord, double>(DescriptorAccessors.Instance.GetEndValue))));
			descriptors.Add(new ScaledValueDescriptor(session, "ValueChange", DescriptorAccessors.ChangeUnitsGetter ?? (DescriptorAccessors.ChangeUnitsGetter = new System.Func<PeriodicOutputStatisticRecord, Dorvetec.DorvetecEnums.UnitType>(DescriptorAccessors.Instance.GetChangeUnitType)), DescriptorAccessors.ChangeValueGetter ?? (DescriptorAccessors.ChangeValueGetter = new System.Func<PeriodicOutputStatisticRecord, double>(DescriptorAccessors.Instance.GetValueChange))));
			descriptors.Add(new UnitsDescriptor(session));
			// Without a session only the fixed columns are returned, with no expression columns.
			if (session != null)
			{
				using (var enumerator2 = session.GetObjectDefinition().GetLinkCollection().GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						LogExpressions.PeriodicOutputStatisticLogExpression expression = enumerator2.Current;
						descriptors.Add(new Properties2.ExpressionPropertyDescriptor<LogExpressions.PeriodicOutputStatisticLogExpression, PeriodicOutputStatisticRecord>(expression, session));
					}
				}
			}
			return new System.ComponentModel.PropertyDescriptorCollection(descriptors.ToArray());
		}

		/// <summary>
		/// The list has no name, so null is returned for any accessors.
		/// </summary>
		public string GetListName(System.ComponentModel.PropertyDescriptor[] listAccessors)
		{
			return null;
		}

		/// <summary>
		/// Shows nothing for open records, so no MaxValue span is ever displayed.
		/// </summary>
		private class DurationDescriptor : Properties.DurationPropertyDescriptor
		{
			public DurationDescriptor(Descriptors.IStatisticsSettings settings) : base(settings)
			{
			}

			public override Type ComponentType => typeof(PeriodicOutputStatisticRecord);

			public override object GetValue(object component)
			{
				PeriodicOutputStatisticRecord record = component as PeriodicOutputStatisticRecord;
				if (record != null && record.HasEndTime)
				{
					return record.GetDurationInUnits(log);
				}
				return null;
			}
		}

		/// <summary>
		/// Read-only column: it converts a base-unit amount to the unit chosen by the settings for
		/// the record's unit type. SetValue and ResetValue do nothing.
		/// </summary>
		private class ScaledValueDescriptor : Scheduling.DescriptorBase<PeriodicOutputStatisticRecord, double>
		{
			private readonly Descriptors.IStatisticsSettings settings;
			private readonly System.Func<PeriodicOutputStatisticRecord, UnitType> unitTypeGetter;
			private readonly System.Func<PeriodicOutputStatisticRecord, double> valueGetter;

			public ScaledValueDescriptor(Descriptors.IStatisticsSettings settings, string name, System.Func<PeriodicOutputStatisticRecord, UnitType> unitTypeGetter, System.Func<PeriodicOutputStatisticRecord, double> valueGetter) : base(name, null)
			{
				this.settings = settings;
				this.unitTypeGetter = unitTypeGetter;
				this.valueGetter = valueGetter;
			}

			/// <summary>
			/// The unit type comes from the getter first because the target unit depends on it; the
			/// amount is then converted from base units.
			/// </summary>
			public override object GetValue(object component)
			{
				PeriodicOutputStatisticRecord record = component as PeriodicOutputStatisticRecord;
				if (record != null)
				{
					UnitType unitType = unitTypeGetter.Invoke(record);
					return ComponentExtensions.UnitConversions.FromBaseUnits(unitType, settings.GetUnitsFor(unitType), settings.UnitConversions, valueGetter.Invoke(record));
				}
				return null;
			}

			public override void SetValue(object component, object value)
			{
			}

			public override void ResetValue(object component)
			{
			}

			public override string DisplayName => Support.StringExtensions.SplitCamelCase(Name);
		}

		/// <summary>
		/// Read-only text column with the name of the display unit the settings choose for the
		/// record's unit type.
		/// </summary>
		private class UnitsDescriptor : Scheduling.DescriptorBase<PeriodicOutputStatisticRecord, string>
		{
			private readonly Descriptors.IStatisticsSettings settings;

			public UnitsDescriptor(Descriptors.IStatisticsSettings settings) : base("Units", null)
			{
				this.settings = settings;
			}

			public override object GetValue(object component)
			{
				PeriodicOutputStatisticRecord record = component as PeriodicOutputStatisticRecord;
				if (record != null)
				{
					return ComponentExtensions.UnitConversions.UnitName(record.Units, settings.GetUnitsFor(record.Units));
				}
				return null;
			}

			public override void SetValue(object component, object value)
			{
			}

			public override void ResetValue(object component)
			{
			}
		}

		/// <summary>
		/// A single instance supplies the method targets, and the static fields hold the delegates
		/// built from them. All three unit getters return the record's Units, so start, end and
		/// change always share one unit.
		/// </summary>
		[Serializable]
		private sealed class DescriptorAccessors
		{
			public static readonly DescriptorAccessors Instance = new DescriptorAccessors();
			public static Predicate<PropertyDescriptor> DisplayableEndTimeFilter;
			public static System.Func<PeriodicOutputStatisticRecord, UnitType> UnitsGetter;
			public static System.Func<PeriodicOutputStatisticRecord, double> StartValueGetter;
			public static System.Func<PeriodicOutputStatisticRecord, UnitType> EndUnitsGetter;
			public static System.Func<PeriodicOutputStatisticRecord, double> EndValueGetter;
			public static System.Func<PeriodicOutputStatisticRecord, UnitType> ChangeUnitsGetter;
			public static System.Func<PeriodicOutputStatisticRecord, double> ChangeValueGetter;

			internal bool IsDisplayableEndTime(PropertyDescriptor descriptor)
			{
				// Matches the name taken from a property lambda, so a rename of DisplayableEndTime
				// keeps this filter in step.
				return descriptor.Name == Scheduling.PropertyNames<PeriodicOutputStatisticRecord>.GetPropertyName<DateTime?>(r => r.DisplayableEndTime);
			}

			internal UnitType GetUnitType(PeriodicOutputStatisticRecord record)
			{
				return record.Units;
			}

			internal double GetStartValue(PeriodicOutputStatisticRecord record)
			{
				return record.StartAmount;
			}

			internal UnitType GetEndUnitType(PeriodicOutputStatisticRecord record)
			{
				return record.Units;
			}

			internal double GetEndValue(PeriodicOutputStatisticRecord record)
			{
				return record.EndAmount;
			}

			internal UnitType GetChangeUnitType(PeriodicOutputStatisticRecord record)
			{
				return record.Units;
			}

			internal double GetValueChange(PeriodicOutputStatisticRecord record)
			{
				return record.ValueChange;
			}
		}

		/// <summary>
		/// Holds the target log, the expressions, the createMissing flag and the conversion context
		/// for the callbacks of ReadRecordsBinary.
		/// </summary>
		private sealed class LogReaderContext
		{
			public PeriodicOutputStatisticLog collection;
			public ComponentExtensions.ConversionContext runtimeState;
			public PeriodicOutputStatisticLogExpressions expressions;
			public bool createMissing;

			internal void SetStartTime(DateTime startTime)
			{
				// Writes the private field directly, so offsets use the stored start rather than
				// the session's.
				collection.simulationStart = startTime;
			}

			internal PeriodicOutputStatisticRecord CreateRecord(string timePeriod, DateTime startTime, DateTime endTime, string objectType, string objectName, string dataSource, string category, string dataItem, double startValue, double endValue, Dorvetec.DorvetecEnums.UnitType units)
			{
				return new PeriodicOutputStatisticRecord(timePeriod, startTime, endTime, objectType, objectName, dataSource, category, dataItem, startValue, endValue, units, runtimeState);
			}

			/// <summary>
			/// Looks up the expression by case-insensitive name. When it is missing and
			/// createMissing is set, a new expression without a definition is added, named and
			/// formatted from the stream. Otherwise a value with no match is dropped, and all
			/// values are dropped when expressions is null.
			/// </summary>
			internal void AddExpressionValue(PeriodicOutputStatisticRecord record, string expressionName, GalteZa.ExpressionDataFormat dataFormat, double numericValue, long integerValue, string textValue)
			{
				NameEqualityMatcher matcher = new NameEqualityMatcher();
				matcher.expressionName = expressionName;
				if (expressions != null)
				{
					LogExpressions.PeriodicOutputStatisticLogExpression expression = expressions.Find(matcher.MatchesName);
					if (expression == null & createMissing)
					{
						expression = new LogExpressions.PeriodicOutputStatisticLogExpression(null);
						expression.SetExpressionName(matcher.expressionName);
						expression.DataFormat = dataFormat;
						expressions.Add(expression);
					}
					if (expression != null)
					{
						// Builds the value from whichever of the numeric, integer or text inputs
						// the data format selects and stores it under the expression.
						Properties2.LogExpressionBase.IExpressionValue value = Properties2.LogExpressionBase.CreateValue(dataFormat, numericValue, integerValue, textValue);
						record.ExpressionValues.StoreResult(expression, value);
					}
				}
			}
		}

		private sealed class NameEqualityMatcher
		{
			public string expressionName;

			internal bool MatchesName(LogExpressions.PeriodicOutputStatisticLogExpression expression)
			{
				// The ignore-case compare lets names read from the stream match expressions whose
				// names differ only in letter case.
				return ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(expression.GetExpressionName(), expressionName);
			}
		}

		private sealed class ExpressionAddedContext
		{
			public PropertyGrid.LogExpressionEventSource<LogExpressions.PeriodicOutputStatisticLogExpression>.ItemEventArgs changeArgs;

			/// <summary>
			/// Used as the callback of ApplyStoredValues, storing each restored value under the
			/// inserted expression.
			/// </summary>
			internal void SetRecordValue(PeriodicOutputStatisticRecord record, object value)
			{
				record.ExpressionValues.StoreResultUntyped(changeArgs.GetItem(), value);
			}
		}

		private sealed class ExpressionDeletedContext
		{
			public PropertyGrid.LogExpressionEventSource<LogExpressions.PeriodicOutputStatisticLogExpression>.ItemEventArgs changeArgs;

			/// <summary>
			/// Returns the flag and value for one record; when no result exists the flag is false
			/// and the value null.
			/// </summary>
			internal Tuple<bool, Properties2.LogExpressionBase.IExpressionValue> TryGetExpressionValue(PeriodicOutputStatisticRecord record)
			{
				Properties2.LogExpressionBase.IExpressionValue value = null;
				if (record.ExpressionValues.TryGetResult(changeArgs.GetItem(), out value))
				{
					return Tuple.Create<bool, Properties2.LogExpressionBase.IExpressionValue>(true, value);
				}
				return Tuple.Create<bool, Properties2.LogExpressionBase.IExpressionValue>(false, value);
			}
		}
	}
}
namespace LogExpressions
{
	/// <summary>
	/// The base class does the common work; this type supplies the count and name lookup against
	/// the definition's expression collection, the warning texts and the XML element name.
	/// </summary>
	internal class PeriodicOutputStatisticLogExpression : Properties2.LogExpressionBase
	{
		private const string XmlElementName = "PeriodicOutputStatisticLogExpression";

		public PeriodicOutputStatisticLogExpression(Storage.ObjectDefinition definition) : base(definition)
		{
		}

		protected override int GetLogExpressionCount(Storage.ObjectDefinition definition)
		{
			return definition.GetLinkCollection().Count;
		}

		/// <summary>
		/// Compares names exactly, with case, unlike the ignore-case lookups used by the log and
		/// record.
		/// </summary>
		protected override bool HasNamedExpression(Storage.ObjectDefinition definition, string name)
		{
			ExpressionNameFilter filter = new ExpressionNameFilter();
			filter.expressionName = name;
			return definition.GetLinkCollection().Find(filter.MatchesExpressionName) != null;
		}

		protected override string WarningNomenPrefix => "PeriodicOutputStatisticLogExpression_";

		protected override string WarningHeading => global::Localization.ResourceStrings.PeriodicOutputStatisticLogExpressionWarningHeading();

		/// <summary>
		/// Inserts the expression's current name into the localized warning format.
		/// </summary>
		protected override string WarningContent => string.Format(global::Localization.ResourceStrings.PeriodicOutputStatisticLogExpressionWarningContent(), GetExpressionName());

		protected override string ExpressionPropertyDescription => global::Localization.ResourceStrings.PeriodicOutputStatisticLogExpressionPropertyDescriptionExpression();

		protected override string LogExpressionXmlElement => XmlElementName;

		/// <summary>
		/// Reads only when the reader sits on this type's element. Otherwise it returns null and
		/// leaves the reader where it is, so the caller can try other element types.
		/// </summary>
		internal static PeriodicOutputStatisticLogExpression FromXml(System.Xml.XmlReader reader, Xml.XmlReadContext context, Storage.ObjectDefinition definition)
		{
			if (reader.Name == XmlElementName)
			{
				PeriodicOutputStatisticLogExpression expression = definition.CreatePeriodicLogExpression();
				expression.ReadXml(reader, context);
				return expression;
			}
			return null;
		}

		private sealed class ExpressionNameFilter
		{
			public string expressionName;

			internal bool MatchesExpressionName(PeriodicOutputStatisticLogExpression expression)
			{
				return expression.GetExpressionName() == expressionName;
			}

		}
	}
}
namespace PeriodicStatistics
{
	/// <summary>
	/// Forwards each insert, remove and change to the definition's element publisher, where the
	/// log's handlers pick them up. With no context, each notification is skipped.
	/// </summary>
	internal class PeriodicOutputStatisticLogExpressions : PropertyGrid.LogExpressionCollectionBase<LogExpressions.PeriodicOutputStatisticLogExpression>
	{
		public PeriodicOutputStatisticLogExpressions(Storage.ObjectDefinition definition) : base(definition)
		{
		}

		protected override LogExpressions.PeriodicOutputStatisticLogExpression CreateLogExpression(Storage.ObjectDefinition definition) => new LogExpressions.PeriodicOutputStatisticLogExpression(definition);

		protected override void NotifyLogExpressionInserted(LogExpressions.PeriodicOutputStatisticLogExpression expression, int index, object value)
		{
			this.GetContext()?.elementPublisherM.InsertItem(expression, index, value);
		}

		/// <summary>
		/// Returns whatever the publisher collects on removal, or null when there is no context.
		/// </summary>
		protected override object NotifyLogExpressionRemoved(LogExpressions.PeriodicOutputStatisticLogExpression expression) => this.GetContext()?.elementPublisherM.RemoveAndCollectValue(expression);

		protected override void NotifyLogExpressionChanged(LogExpressions.PeriodicOutputStatisticLogExpression expression, int index)
		{
			this.GetContext()?.elementPublisherM.RemoveItem(expression, index);
		}

		protected override string LogExpressionsXmlElement => "PeriodicOutputStatisticLogExpressions";

		/// <summary>
		/// Builds expressions through the definition taken from this collection's context.
		/// </summary>
		protected override LogExpressions.PeriodicOutputStatisticLogExpression CreateFromXml(System.Xml.XmlReader reader, Xml.XmlReadContext context)
		{
			return LogExpressions.PeriodicOutputStatisticLogExpression.FromXml(reader, context, this.GetContext());
		}
	}
}
