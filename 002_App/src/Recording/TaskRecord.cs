/*
 * Records one task's run for statistics logging: identity strings, a start and end time, a list of
 * timed state intervals and per-record log-expression results. A record is built either from live
 * model objects, resolving display names through ApplyTransform, or from plain strings, which is
 * the path taken by copies and XML reading. While the task runs, RecordState appends or merges
 * state intervals and TrySetEndTime closes both the record and its last state. DateTime.MaxValue
 * marks an open end on records and states alike. Both record and state list serialize to XML and
 * to binary, and the nested StateChangeList exposes states to data binding with an extra duration
 * column.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using Dorvetec;
using Dorvetec.Engine.TaskSequences;
using Dorvetec.DorvetecEnums;
using Dorvetec.Utils;
using GalteZa;

namespace Recording
{
	/// <summary>
	/// Implementation of an <see cref="ITaskRecord"/> that holds all attributes of a task completion
	/// </summary>
	internal class TaskRecord : ITaskRecord, IRuntimeLogRecord, Localization.IEntityNamed, PropertyGrid.IExpressionEvaluator<LogExpressions.TaskLogExpression>, Allocation.ITimeSpan<TaskRecord>
	{
		/// <summary>
		/// Every name goes through ApplyTransform with the given context; a null constraint,
		/// station or sequence passes null in its place. facilityLocation is dereferenced without a
		/// check, so it must not be null. The end time keeps its MaxValue initializer, so the
		/// record starts open.
		/// </summary>
		public TaskRecord(int taskId, Nodes.TravelingEntity constraint, Storage.ObjectRunSpace facilityLocation, Definitions.Station2 station, Storage.IModelScope taskSequence, string task, DateTime startTime, Descriptors.IStatisticsSettings dravoTra, ComponentExtensions.ConversionContext names)
		{
			this.taskId = taskId;
			entityId = Support.StringExtensions.ApplyTransform((constraint != null) ? constraint.HierarchicalName : null, names);
			entityName = Support.StringExtensions.ApplyTransform((constraint != null) ? ((LogExpressions.ElementRunSpace)constraint).GetDisplayPath() : null, names);
			facilityLocationId = Support.StringExtensions.ApplyTransform(facilityLocation.HierarchicalName, names);
			facilityLocationName = Support.StringExtensions.ApplyTransform(((LogExpressions.ElementRunSpace)facilityLocation).GetDisplayPath(), names);
			stationName = Support.StringExtensions.ApplyTransform((station != null) ? station.DisplayName : null, names);
			taskSequenceName = Support.StringExtensions.ApplyTransform((taskSequence != null) ? taskSequence.DisplayName : null, names);
			taskName = task;
			this.startTime = startTime;
			// A volume is computed only when the constraint's element definition is a
			// VolumeElement, by evaluating its tertiary source in a trace context of facility
			// location and constraint; otherwise it stays null.
			double? volume = (((constraint != null) ? ((LogExpressions.ElementRunSpace)constraint).ElementDefinition : null) is Nodes.VolumeElement volumeElement) ? (double?)(double)volumeElement.GetTertiarySource().Evaluate(new ModelElements.ExecutionTraceContext(facilityLocation, constraint), facilityLocation) : null;
			// True only when a volume exists and is positive: no volume element, or a volume of 0,
			// gives false. The non-short-circuit & is harmless here because GetValueOrDefault
			// yields 0 for null.
			showEntityInGantt = volume.GetValueOrDefault() > 0.0 & volume.HasValue;
			stateChanges = new StateChangeList(dravoTra);
		}

		/// <summary>
		/// Unlike the other strings, a null facilityLocationId becomes an empty string before the
		/// transform. The state list always starts empty, whatever the source record had.
		/// </summary>
		public TaskRecord(int taskId, string entityId, string entityName, string facilityLocationId, string facilityLocationName, string station, string taskSequenceName, string taskName, DateTime startTime, DateTime endTime, Descriptors.IStatisticsSettings dravoTra, bool showEntity, ComponentExtensions.ConversionContext names)
		{
			this.taskId = taskId;
			this.entityId = Support.StringExtensions.ApplyTransform(entityId, names);
			this.entityName = Support.StringExtensions.ApplyTransform(entityName, names);
			this.facilityLocationId = Support.StringExtensions.ApplyTransform(facilityLocationId ?? string.Empty, names);
			this.facilityLocationName = Support.StringExtensions.ApplyTransform(facilityLocationName, names);
			stationName = Support.StringExtensions.ApplyTransform(station, names);
			this.taskSequenceName = Support.StringExtensions.ApplyTransform(taskSequenceName, names);
			this.taskName = taskName;
			this.startTime = startTime;
			this.endTime = endTime;
			showEntityInGantt = showEntity;
			stateChanges = new StateChangeList(dravoTra);
		}

		/// <summary>
		/// The copy keeps identity strings and the Gantt flag, gets an open end (MaxValue) and
		/// fresh, empty states and column values. The stored strings pass through ApplyTransform
		/// again with the given context.
		/// </summary>
		internal TaskRecord CopyWithStartTime(DateTime startTime, Descriptors.IStatisticsSettings dravoTra, ComponentExtensions.ConversionContext names)
		{
			return new TaskRecord(taskId, entityId, entityName, facilityLocationId, facilityLocationName, stationName, taskSequenceName, taskName, startTime, DateTime.MaxValue, dravoTra, showEntityInGantt, names);
		}

		/// <summary>
		/// Until an owner is set, both time offsets report 0.
		/// </summary>
		internal void SetOwner(PeriodicStatistics.TaskLog taskLog)
		{
			owner = taskLog;
		}

		/// <summary>
		/// A record whose end would equal its start is refused and left unchanged. Otherwise the
		/// last state is dropped if it began exactly at the end time, but never when it is the only
		/// one, and the remaining last state is closed there. Example: Busy@10, Idle@12, end 12 →
		/// Idle removed, Busy closed at 12.
		/// </summary>
		internal bool TrySetEndTime(DateTime newEndTime)
		{
			if (startTime == newEndTime)
			{
				return false;
			}
			endTime = newEndTime;
			if (stateChanges.Count > 1 && stateChanges[stateChanges.Count - 1].StartTime == endTime)
			{
				stateChanges.RemoveAt(stateChanges.Count - 1);
			}
			if (stateChanges.Count > 0)
			{
				stateChanges[stateChanges.Count - 1].SetEndTime(endTime);
			}
			return true;
		}

		[DisplayName("Task Id")]
		[Obfuscation(Exclude = true)]
		public int TaskId => taskId;

		[DisplayName("Entity Id")]
		[Obfuscation(Exclude = true)]
		public string EntityId => entityId;

		[DisplayName("Entity")]
		[Obfuscation(Exclude = true)]
		public string EntityName => entityName;

		[Browsable(false)]
		[Obfuscation(Exclude = true)]
		public bool ShowEntityInGantt => showEntityInGantt;

		[DisplayName("Facility Location Id")]
		[Obfuscation(Exclude = true)]
		public string FacilityLocationId => facilityLocationId;

		[DisplayName("Facility Location")]
		[Obfuscation(Exclude = true)]
		public string FacilityLocationName => facilityLocationName;

		/// <summary>
		/// The stored value stays null, so WriteXml skips the Station attribute; only this display
		/// shows the placeholder.
		/// </summary>
		[DisplayName("Station")]
		[Obfuscation(Exclude = true)]
		public string StationName => stationName ?? "[None]";

		[DisplayName("Task Sequence")]
		[Obfuscation(Exclude = true)]
		public string TaskSequenceName => taskSequenceName;

		[DisplayName("Task")]
		[Obfuscation(Exclude = true)]
		public string TaskName => taskName;

		[DisplayName("Start Time")]
		[Obfuscation(Exclude = true)]
		public DateTime StartTime => startTime;

		[DisplayName("End Time")]
		[Obfuscation(Exclude = true)]
		public DateTime? DisplayableEndTime
		{
			get
			{
				// MaxValue means still running and is shown as a blank rather than as a far-future
				// date.
				if (!(endTime == DateTime.MaxValue))
				{
					return endTime;
				}
				return null;
			}
		}

		[Browsable(false)]
		[Obfuscation(Exclude = true)]
		public DateTime EndTime => endTime;

		[Browsable(false)]
		public bool HasEnded => endTime != DateTime.MaxValue;

		[ColumnOptions(Visible = false)]
		[Obfuscation(Exclude = true)]
		public double StartTimeOffset
		{
			get
			{
				// Falls back to 0 when there is no owner or its last update time is MinValue.
				if (owner == null || owner.GetLastUpdateTime() == DateTime.MinValue)
				{
					return 0.0;
				}
				// Hours relative to the owner's last update: start 08:00, update 10:00 → -2.0.
				return (startTime - owner.GetLastUpdateTime()).TotalHours;
			}
		}

		[ColumnOptions(Visible = false)]
		[Obfuscation(Exclude = true)]
		public double EndTimeOffset
		{
			get
			{
				if (owner == null || owner.GetLastUpdateTime() == DateTime.MinValue)
				{
					return 0.0;
				}
				// For an open record endTime is MaxValue, so the offset is very large.
				return (endTime - owner.GetLastUpdateTime()).TotalHours;
			}
		}

		/// <summary>
		/// Raw hours are converted into the settings' time unit; null settings return hours.
		/// Example: 09:00 to 10:30 gives 1.5 before conversion. An open record yields a huge value
		/// because endTime is MaxValue.
		/// </summary>
		public double GetDurationHours(Descriptors.IStatisticsSettings settings)
		{
			double hours = (endTime - startTime).TotalHours;
			if (settings != null)
			{
				return ComponentExtensions.UnitConversions.FromBaseUnits(UnitType.Time, settings.GetUnitsFor(UnitType.Time), (ComponentExtensions.ICurrencyAware)settings.UnitConversions, hours);
			}
			return hours;
		}

		[DisplayName("Task State Details")]
		[Obfuscation(Exclude = true)]
		public StateChangeList StateChanges => stateChanges;

		/// <summary>
		/// A state arriving at the same instant as the last one supersedes it. Otherwise the last
		/// state is closed at this time and a new open state is appended.
		/// </summary>
		internal void RecordState(TaskState state, DateTime time)
		{
			string Name = ComponentExtensions.TaskStateNames.GetStateName(state);
			if (stateChanges.Count > 0)
			{
				int index = stateChanges.Count - 1;
				if (stateChanges[index].StartTime == time)
				{
					// The last entry is replaced with a new object rather than renamed in place.
					stateChanges[index] = new TaskStateRecord(Name, time);
					// If the replacement repeats the previous state's name, it is removed so two
					// adjacent entries never share a name. Example: Busy@10, Idle@12, then Busy@12
					// → Idle replaced by Busy@12, which matches Busy@10 and is dropped.
					if (stateChanges.Count > 1 && stateChanges[index - 1].StateName == Name)
					{
						stateChanges.RemoveAt(index);
					}
					return;
				}
			}
			if (stateChanges.Count > 0)
			{
				stateChanges[stateChanges.Count - 1].SetEndTime(time);
			}
			stateChanges.Add(new TaskStateRecord(Name, time));
		}

		[Browsable(false)]
		public PropertyGrid.LogExpressionResultStore<LogExpressions.TaskLogExpression, PeriodicStatistics.TaskLogExpressionCollection> ColumnValues => columnValues;

		public object GetExpressionValue(LogExpressions.TaskLogExpression expression, Descriptors.IStatisticsSettings settings)
		{
			// HasEnded is passed through so the store can treat a running record differently from
			// a finished one.
			return columnValues.GetResultValue(expression, settings, HasEnded);
		}

		object ITaskRecord.GetCustomColumnValue(string columnName)
		{
			if (columnName == null)
			{
				throw new ArgumentNullException("columnName");
			}
			// Expressions are matched by case-insensitive name in the owner's collection, so an
			// owner must be set before this is called.
			LogExpressions.TaskLogExpression expression = owner.HostContext().GetObjectDefinition().getStateCollection().Find((LogExpressions.TaskLogExpression candidate) => string.Compare(candidate.GetExpressionName(), columnName, ignoreCase: true) == 0);
			if (expression == null)
			{
				// An unknown column throws here, whereas GetLogExpressionValue returns null for
				// the same case.
				throw new ArgumentException("Custom column not found", "columnName");
			}
			return columnValues.GetResultValue(expression, null, HasEnded);
		}

		object IRuntimeLogRecord.GetLogExpressionValue(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException("columnName");
			}
			// Same case-insensitive lookup as GetCustomColumnValue; results are read with no
			// settings, so no unit conversion applies.
			LogExpressions.TaskLogExpression expression = owner.HostContext().GetObjectDefinition().getStateCollection().Find((LogExpressions.TaskLogExpression candidate) => string.Compare(candidate.GetExpressionName(), name, ignoreCase: true) == 0);
			if (expression == null)
			{
				return null;
			}
			return columnValues.GetResultValue(expression, null, HasEnded);
		}

		internal void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("ConstraintRecord");
			// Times use the round-trip "o" format with the invariant culture, so reading back does
			// not depend on locale.
			Xml.XmlFormatter.WriteAttribute(writer, "StartTime", startTime.ToString("o", CultureInfo.InvariantCulture));
			// An open end is omitted; ReadXml maps the missing attribute back to MaxValue.
			if (endTime != DateTime.MaxValue)
			{
				Xml.XmlFormatter.WriteAttribute(writer, "EndTime", endTime.ToString("o", CultureInfo.InvariantCulture));
			}
			// A task id of 0 is omitted and matches ReadXml's default of 0. Column values are not
			// written to XML, only to binary.
			Xml.XmlFormatter.WriteIntAttributeIfChanged(writer, "TaskId", taskId, 0);
			Xml.XmlFormatter.WriteAttributeIfNotEmpty(writer, "EntityId", entityId);
			Xml.XmlFormatter.WriteAttributeIfNotEmpty(writer, "EntityName", entityName);
			Xml.XmlFormatter.WriteAttributeIfNotEmpty(writer, "FacilityLocationId", facilityLocationId);
			Xml.XmlFormatter.WriteAttributeIfNotEmpty(writer, "FacilityLocation", facilityLocationName);
			Xml.XmlFormatter.WriteAttributeIfNotEmpty(writer, "Station", stationName);
			Xml.XmlFormatter.WriteAttributeIfNotEmpty(writer, "TaskSequence", taskSequenceName);
			Xml.XmlFormatter.WriteAttributeIfNotEmpty(writer, "Task", taskName);
			Xml.XmlFormatter.WriteBoolAttributeIfTrue(writer, "ShowEntityInGantt", showEntityInGantt);
			if (stateChanges.Count > 0)
			{
				stateChanges.WriteXml(writer);
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Returns null when the reader is not on a ConstraintRecord, when element parsing fails,
		/// or when any of EntityId, EntityName, FacilityLocationId, FacilityLocation, TaskSequence,
		/// Task or StartTime is missing; Station is optional.
		/// </summary>
		internal static TaskRecord ReadXml(XmlReader reader, Descriptors.IStatisticsSettings dravoTra, ComponentExtensions.ConversionContext names)
		{
			if (reader.Name == "ConstraintRecord")
			{
				DateTime? startTime = null;
				DateTime? endTime = null;
				int taskId = 0;
				string entityId = null;
				string entityName = null;
				string facilityLocationId = null;
				string facilityLocation = null;
				string stationName = null;
				string taskSequenceName = null;
				string taskName = null;
				bool showEntityInGantt = false;
				StateChangeList stateChanges = new StateChangeList(dravoTra);
				// Values land in the captured locals via the callbacks, and the record is built
				// only after the whole element has been read.
				if (Xml.XmlFormatter.ReadSimpleElement(reader, "ConstraintRecord", delegate
				{
					Xml.XmlFormatter.ReadBoolAttribute(reader, "StartTime", delegate(DateTime value)
					{
						startTime = value;
					});
					Xml.XmlFormatter.ReadBoolAttribute(reader, "EndTime", delegate(DateTime value)
					{
						endTime = value;
					});
					Xml.XmlFormatter.ReadBoolAttribute(reader, "TaskId", delegate(int value)
					{
						taskId = value;
					});
					Xml.XmlFormatter.ReadBoolAttribute(reader, "EntityId", delegate(string value)
					{
						entityId = value;
					});
					Xml.XmlFormatter.ReadBoolAttribute(reader, "EntityName", delegate(string value)
					{
						entityName = value;
					});
					Xml.XmlFormatter.ReadBoolAttribute(reader, "FacilityLocationId", delegate(string value)
					{
						facilityLocationId = value;
					});
					Xml.XmlFormatter.ReadBoolAttribute(reader, "FacilityLocation", delegate(string value)
					{
						facilityLocation = value;
					});
					Xml.XmlFormatter.ReadBoolAttribute(reader, "Station", delegate(string value)
					{
						stationName = value;
					});
					Xml.XmlFormatter.ReadBoolAttribute(reader, "TaskSequence", delegate(string value)
					{
						taskSequenceName = value;
					});
					Xml.XmlFormatter.ReadBoolAttribute(reader, "Task", delegate(string value)
					{
						taskName = value;
					});
					Xml.XmlFormatter.ReadBoolAttribute(reader, "ShowEntityInGantt", delegate(bool value)
					{
						showEntityInGantt = value;
					});
				}, delegate(XmlReader bodyReader)
				{
					// Only the nested state list is handled in the body; other child elements make
					// the callback return false.
					if (stateChanges.ReadXml(bodyReader))
					{
						return true;
					}
					return false;
				}) && entityId != null && entityName != null && facilityLocationId != null && facilityLocation != null && taskSequenceName != null && taskName != null && startTime.HasValue)
				{
					// No conversion context is passed. States parsed into the temporary list are
					// copied across because the constructor creates its own list.
					TaskRecord record = new TaskRecord(taskId, entityId, entityName, facilityLocationId, facilityLocation, stationName, taskSequenceName, taskName, startTime.Value, endTime ?? DateTime.MaxValue, dravoTra, showEntityInGantt, null);
					{
						foreach (TaskStateRecord stateChange in stateChanges)
						{
							record.stateChanges.Add(stateChange);
						}
						return record;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Fields go out in a fixed order: the constant 257, start and end as ToBinary values (end
		/// is MaxValue while open), the task id, seven strings, the flag, then the states and
		/// column values. Any reader must consume them in this order.
		/// </summary>
		internal void WriteBinary(BinaryWriter writer, PeriodicStatistics.TaskLogExpressionCollection expressions)
		{
			writer.Write(257);
			writer.Write(startTime.ToBinary());
			writer.Write(endTime.ToBinary());
			writer.Write(taskId);
			// BinaryWriter cannot write a null string, so nulls become empty strings; null and
			// empty are then indistinguishable.
			writer.Write(entityId ?? string.Empty);
			writer.Write(entityName ?? string.Empty);
			writer.Write(facilityLocationId ?? string.Empty);
			writer.Write(facilityLocationName ?? string.Empty);
			writer.Write(stationName ?? string.Empty);
			writer.Write(taskSequenceName ?? string.Empty);
			writer.Write(taskName ?? string.Empty);
			writer.Write(showEntityInGantt);
			stateChanges.WriteBinary(writer);
			columnValues.WriteResults(writer, expressions);
		}

		/// <summary>
		/// MemberwiseClone is shallow: the clone shares the state list, column-value store and
		/// owner with the original, so state changes on one show on the other.
		/// </summary>
		public TaskRecord WithStartEndTime(DateTime start, DateTime end)
		{
			TaskRecord record = (TaskRecord)MemberwiseClone();
			record.startTime = start;
			record.endTime = end;
			return record;
		}

		/// <summary>
		/// MaxValue is the open-end marker that HasEnded, DisplayableEndTime and both writers
		/// check.
		/// </summary>
		private DateTime endTime = DateTime.MaxValue;

		/// <summary>
		/// Per-record results of the owner's log expressions; they are read through
		/// GetExpressionValue and persisted only by WriteBinary.
		/// </summary>
		private readonly PropertyGrid.LogExpressionResultStore<LogExpressions.TaskLogExpression, PeriodicStatistics.TaskLogExpressionCollection> columnValues = new PropertyGrid.LogExpressionResultStore<LogExpressions.TaskLogExpression, PeriodicStatistics.TaskLogExpressionCollection>();

		private readonly int taskId;

		private readonly string entityId;

		private readonly string entityName;

		private readonly string facilityLocationId;

		private readonly string facilityLocationName;

		private readonly string stationName;

		private readonly string taskSequenceName;

		private readonly string taskName;

		private readonly bool showEntityInGantt;

		/// <summary>
		/// Not readonly so that WithStartEndTime can reset it on a clone.
		/// </summary>
		private DateTime startTime;

		private PeriodicStatistics.TaskLog owner;

		/// <summary>
		/// Internal so that ReadXml can fill the list of a newly built record.
		/// </summary>
		internal readonly StateChangeList stateChanges;

		private const string ElementName = "ConstraintRecord";

		/// <summary>
		/// Implementation of an <see cref="ITaskStateRecord"/> for use in task recordings <see cref="StateChangeList"/>
		/// </summary>
		public class TaskStateRecord : ITaskStateRecord, IRuntimeLogRecord, INotifyPropertyChanged
		{
			/// <summary>
			/// The state name text from TaskStateNames; it is the value compared when RecordState
			/// merges adjacent entries.
			/// </summary>
			private string stateName;

			private DateTime startTime;

			private DateTime endTime;

			private const string ElementName = "StateDetail";

			/// <summary>
			/// A new state is open until SetEndTime closes it.
			/// </summary>
			internal TaskStateRecord(string stateName, DateTime startTime)
				: this(stateName, startTime, DateTime.MaxValue)
			{
			}

			internal TaskStateRecord(string stateName, DateTime startTime, DateTime endTime)
			{
				this.stateName = stateName;
				this.startTime = startTime;
				this.endTime = endTime;
			}

			[DisplayName("State")]
			[Obfuscation(Exclude = true)]
			public string StateName => stateName;

			[DisplayName("Start Time")]
			[Obfuscation(Exclude = true)]
			public string StartTimeString => startTime.ToString(CultureInfo.CurrentCulture);

			[Browsable(false)]
			[Obfuscation(Exclude = true)]
			public DateTime StartTime => startTime;

			/// <summary>
			/// Raises only "EndTime", although EndTimeString and the duration column also depend on
			/// this value.
			/// </summary>
			public void SetEndTime(DateTime endTime)
			{
				this.endTime = endTime;
				OnPropertyChanged("EndTime");
			}

			[DisplayName("End Time")]
			[Obfuscation(Exclude = true)]
			public string EndTimeString
			{
				get
				{
					if (!(endTime == DateTime.MaxValue))
					{
						return endTime.ToString(CultureInfo.CurrentCulture);
					}
					return null;
				}
			}

			[Browsable(false)]
			[Obfuscation(Exclude = true)]
			public DateTime EndTime => endTime;

			[Browsable(false)]
			[Obfuscation(Exclude = true)]
			public TimeSpan ActualDuration => endTime - startTime;

			/// <summary>
			/// State records carry no task identity, so the ITaskStateRecord identity members
			/// return fixed empty values.
			/// </summary>
			[Browsable(false)]
			[Obfuscation(Exclude = true)]
			public int TaskId => 0;

			[Browsable(false)]
			[Obfuscation(Exclude = true)]
			public string EntityId => null;

			[Browsable(false)]
			[Obfuscation(Exclude = true)]
			public string EntityName => null;

			public bool HasEnded() => endTime != DateTime.MaxValue;

			/// <summary>
			/// Uses the same conversion as TaskRecord.GetDurationHours; null settings return raw
			/// hours.
			/// </summary>
			internal double GetDurationHours(Descriptors.IStatisticsSettings settings)
			{
				double hours = (endTime - startTime).TotalHours;
				if (settings != null)
				{
					return ComponentExtensions.UnitConversions.FromBaseUnits(UnitType.Time, settings.GetUnitsFor(UnitType.Time), (ComponentExtensions.ICurrencyAware)settings.UnitConversions, hours);
				}
				return hours;
			}

			public event PropertyChangedEventHandler PropertyChanged;

			private void OnPropertyChanged(string propertyName)
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}

			/// <summary>
			/// Follows the same conventions as TaskRecord.WriteXml: "o" invariant times, and an
			/// open end omitted.
			/// </summary>
			internal void WriteXml(XmlWriter writer)
			{
				writer.WriteStartElement("StateDetail");
				Xml.XmlFormatter.WriteAttribute(writer, "StartTime", startTime.ToString("o", CultureInfo.InvariantCulture));
				if (endTime != DateTime.MaxValue)
				{
					Xml.XmlFormatter.WriteAttribute(writer, "EndTime", endTime.ToString("o", CultureInfo.InvariantCulture));
				}
				Xml.XmlFormatter.WriteAttributeIfNotEmpty(writer, "State", stateName);
				writer.WriteEndElement();
			}

			/// <summary>
			/// Requires State and StartTime; a missing EndTime means the state was still open and
			/// becomes MaxValue.
			/// </summary>
			internal static TaskStateRecord ReadXml(XmlReader reader)
			{
				if (reader.Name == "StateDetail")
				{
					string stateName = null;
					DateTime? startTime = null;
					DateTime? endTime = null;
					if (Xml.XmlFormatter.ReadSimpleElement(reader, "StateDetail", delegate
					{
						Xml.XmlFormatter.ReadBoolAttribute(reader, "StartTime", delegate(DateTime value)
						{
							startTime = value;
						});
						Xml.XmlFormatter.ReadBoolAttribute(reader, "EndTime", delegate(DateTime value)
						{
							endTime = value;
						});
						Xml.XmlFormatter.ReadBoolAttribute(reader, "State", delegate(string value)
						{
							stateName = value;
						});
					}, null) && stateName != null && startTime.HasValue)
					{
						return new TaskStateRecord(stateName, startTime.Value, endTime.HasValue ? endTime.Value : DateTime.MaxValue);
					}
				}
				return null;
			}

			/// <summary>
			/// State records expose no log expressions, so every name yields null.
			/// </summary>
			public object GetLogExpressionValue(string name)
			{
				return null;
			}

			internal void WriteBinary(BinaryWriter writer)
			{
				writer.Write(257);
				writer.Write(startTime.ToBinary());
				writer.Write(endTime.ToBinary());
				// Unlike the record's strings, the state name is written without a null
				// substitute.
				writer.Write(stateName);
			}
		}

		/// <summary>
		/// Implementation of an <see cref="IBindingList"/> used to hold the task state details for <see cref="TaskRecord"/>
		/// </summary>
		public class StateChangeList : BindingList<TaskStateRecord>, ITypedList
		{
			/// <summary>
			/// Reflected once per type and reused by every list.
			/// </summary>
			private static readonly PropertyDescriptorCollection stateRecordProperties = TypeDescriptor.GetProperties(typeof(TaskStateRecord));

			private Descriptors.IStatisticsSettings settings;

			private const string ElementName = "StateDetails";

			public StateChangeList(Descriptors.IStatisticsSettings dravoTra)
			{
				settings = dravoTra;
			}

			internal Descriptors.IStatisticsSettings GetOwner()
			{
				return settings;
			}

			/// <summary>
			/// The accessors are ignored, so every binding sees the same column set built for this
			/// list's settings.
			/// </summary>
			public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
			{
				return GetItemDescriptors(settings);
			}

			public static PropertyDescriptorCollection GetItemDescriptors(Descriptors.IStatisticsSettings statisticsSettings)
			{
				List<PropertyDescriptor> list = new List<PropertyDescriptor>();
				foreach (PropertyDescriptor item in stateRecordProperties)
				{
					list.Add(item);
				}
				// The duration column is placed right after EndTimeString. Should that property
				// not be found, FindIndex returns -1 and the column goes first.
				int endTimeIndex = list.FindIndex((PropertyDescriptor descriptor) => descriptor.Name == Scheduling.PropertyNames<TaskStateRecord>.GetPropertyName((TaskStateRecord record) => record.EndTimeString));
				list.Insert(endTimeIndex + 1, new StateChangeDescriptor(statisticsSettings));
				return new PropertyDescriptorCollection(list.ToArray());
			}

			public string GetListName(PropertyDescriptor[] listAccessors)
			{
				return null;
			}

			internal void WriteXml(XmlWriter writer)
			{
				// An empty list writes no StateDetails element at all.
				if (Count == 0)
				{
					return;
				}
				writer.WriteStartElement("StateDetails");
				foreach (TaskStateRecord stateRecord in base.Items)
				{
					stateRecord.WriteXml(writer);
				}
				writer.WriteEndElement();
			}

			internal bool ReadXml(XmlReader reader)
			{
				// Each StateDetail child is parsed and added in document order; the result is
				// whatever ReadSimpleElement reports for the whole element.
				return Xml.XmlFormatter.ReadSimpleElement(reader, "StateDetails", null, delegate(XmlReader bodyReader)
				{
					TaskStateRecord stateRecord = TaskStateRecord.ReadXml(reader);
					if (stateRecord != null)
					{
						Add(stateRecord);
						return true;
					}
					// A child that does not parse as a state adds nothing and returns false.
					return false;
				});
			}

			internal void WriteBinary(BinaryWriter writer)
			{
				writer.Write(257);
				// The count precedes the records so the list length is known before they are read.
				writer.Write(Count);
				foreach (TaskStateRecord stateRecord in base.Items)
				{
					stateRecord.WriteBinary(writer);
				}
			}

			/// <summary>
			/// Property descriptor that shows the duration of a finished task state
			/// </summary>
			private class StateChangeDescriptor : Properties.DurationPropertyDescriptor
			{
				public StateChangeDescriptor(Descriptors.IStatisticsSettings dravoTra)
					: base(dravoTra)
				{
				}

				public override System.Type ComponentType => typeof(TaskStateRecord);

				/// <summary>
				/// Only finished states get a duration; open ones return null, so no MaxValue-based
				/// figure is shown.
				/// </summary>
				public override object GetValue(object component)
				{
					TaskStateRecord stateRecord = component as TaskStateRecord;
					if (stateRecord != null && stateRecord.HasEnded())
					{
						return stateRecord.GetDurationHours(log);
					}
					return null;
				}
			}
		}
	}
}
