/*
 * Represents one interval of a resource's capacity: scheduled, allocated and utilized amounts
 * between a start and an end time, plus results of the capacity log expressions. An open record
 * uses DateTime.MaxValue as its end. CloseRecord evaluates exit expressions and sets the real end,
 * and ClearEndTime reopens the record. A record may point to the record it was split from. Its log
 * reference, set when the log inserts it, supplies time zero for hour offsets and expression
 * definitions for lookups by name. Records are written to XML or binary and rebuilt from XML, and
 * WithStartEndTime makes shallow copies with new bounds.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml;
using GalteZa;
using Dorvetec.DorvetecEnums;
using Dorvetec.Utils;
using Allocation;
using AllocationModel;
using ComponentExtensions;
using Descriptors;
using Localization;
using PropertyGrid;
using Scheduling;
using Storage;
using Tables;
using Xml;

namespace Q
{
	/// <summary>
	/// Represents a runtime record from the ResourceCapacityLog
	/// </summary>
	class ResourceCapacityRecord : IResourceCapacityRecord, IRuntimeLogRecord, IResourceNamed, INotifyPropertyChanged, IExpressionEvaluator<ResourceCapacityLogExpression>, ITimeSpan<ResourceCapacityRecord>
	{
		/// <summary>
		/// Element and attribute names shared by WriteXml and ReadXml; changing one breaks reading
		/// of records written before.
		/// </summary>
		private const string LogRecordXmlElement = "ResourceCapacityRecord";
		private const string StartTimeXmlAttribute = "StartTime";
		private const string EndTimeXmlAttribute = "EndTime";
		private const string ResourceNameXmlAttribute = "Resource";
		private const string CapacityScheduledXmlAttribute = "CapacityScheduled";
		private const string CapacityAllocatedXmlAttribute = "CapacityAllocated";
		private const string CapacityUtilizedXmlAttribute = "CapacityUtilized";

		/// <summary>
		/// Set once through ApplyTransform with the conversion context and never changed
		/// afterwards.
		/// </summary>
		private readonly string _ResourceId;
		private readonly string _ResourceName;
		private double _CapacityScheduled;
		private double _CapacityAllocated;
		private double _CapacityUtilized;
		private DateTime _StartTime;
		/// <summary>
		/// DateTime.MaxValue marks an open record; HasEndTime, DisplayableEndTime, WriteXml and the
		/// duration column all test against it.
		/// </summary>
		private DateTime _EndTime;
		/// <summary>
		/// The record this one continued from; null for a first record and for records rebuilt from
		/// XML or binary.
		/// </summary>
		private ResourceCapacityRecord _SplitFrom;
		/// <summary>
		/// Set by ResourceCapacityLog.InsertItem and null until the record is added to a log.
		/// </summary>
		private ResourceCapacityLog _log;
		private readonly LogExpressionResultStore<ResourceCapacityLogExpression, ResourceCapacityLogExpressionList> _resourceAllLogExpressions = new LogExpressionResultStore<ResourceCapacityLogExpression, ResourceCapacityLogExpressionList>();


		/// <summary>
		/// Constructor
		/// </summary>
		public ResourceCapacityRecord(string _resourceId, string _resource, double _capacityScheduled, double _capacityAllocated, double _capacityUtilized, DateTime _startTime, ResourceCapacityRecord _splitFrom, ConversionContext scopeStrings)
			: this(_resourceId, _resource, _capacityScheduled, _capacityAllocated, _capacityUtilized, _startTime, DateTime.MaxValue, scopeStrings)
		{
			// Delegates to the full constructor with an open end, which resets the split source to
			// null, so the split source must be assigned afterwards.
			_SplitFrom = _splitFrom;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public ResourceCapacityRecord(string _resourceId, string _resource, double _capacityScheduled, double _capacityAllocated, double _capacityUtilized, DateTime _startTime, DateTime _endTime, ConversionContext scopeStrings)
		{
			// Both strings are passed through ApplyTransform with the given context before
			// storage.
			_ResourceId = Support.StringExtensions.ApplyTransform(_resourceId, scopeStrings);
			_ResourceName = Support.StringExtensions.ApplyTransform(_resource, scopeStrings);
			_CapacityScheduled = _capacityScheduled;
			_CapacityAllocated = _capacityAllocated;
			_CapacityUtilized = _capacityUtilized;
			_StartTime = _startTime;
			_EndTime = _endTime;

			_SplitFrom = null;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		internal ResourceCapacityRecord(ObjectRunSpace _resource, double scheduled, double allocated, double utilized, DateTime _startTime, ResourceCapacityLogExpressionList _logExpressions, ObjectRunSpace _sourceResource, ResourceCapacityRecord splitFrom, ConversionContext _scopeStrings)
		{
			// Runtime constructor. The resource's hierarchical name becomes the id and its display
			// name the name. The record starts open, and entry expressions are evaluated right
			// away against the source resource and the resource.
			_resourceAllLogExpressions = new LogExpressionResultStore<ResourceCapacityLogExpression, ResourceCapacityLogExpressionList>();

			_ResourceId = Support.StringExtensions.ApplyTransform(_resource.HierarchicalName, _scopeStrings);
			_ResourceName = Support.StringExtensions.ApplyTransform(_resource.DisplayName, _scopeStrings);
			_CapacityScheduled = scheduled;
			_CapacityAllocated = allocated;
			_CapacityUtilized = utilized;
			_StartTime = _startTime;
			_EndTime = DateTime.MaxValue;

			_SplitFrom = splitFrom;

			// Entry results are taken here and exit results in CloseRecord, so a closed record
			// holds results from both ends of its interval.
			_resourceAllLogExpressions.EvaluateAll(LogExpressionEvaluationType.Entry, _logExpressions, _sourceResource, _resource, null, null, null);
		}

		internal void SetLog(ResourceCapacityLog log)
		{
			// Replacing the log moves both offset and name lookups to the new log.
			_log = log;
		}

		#region Displayable Properties

		/// <summary>
		/// Gets the resourceId of the requesting resource.
		/// </summary>
		[DisplayName("Resource Id")]
		public string ResourceId { get { return _ResourceId; } }

		/// <summary>
		/// Gets the resourceName of the requesting resource.
		/// </summary>
		[DisplayName("Resource")]
		public string ResourceName { get { return _ResourceName; } }

		/// <summary>
		/// Gets the _CapacityScheduled of this runtime entity.
		/// </summary>
		[DisplayName("Scheduled")]
		public double CapacityScheduled { get { return _CapacityScheduled; } }

		/// <summary>
		/// Gets the _CapacityAllocated of this runtime entity.
		/// </summary>
		[DisplayName("Allocated")]
		public double CapacityAllocated { get { return _CapacityAllocated; } }

		/// <summary>
		/// Gets the _CapacityUtilized of this runtime entity.
		/// </summary>
		[DisplayName("Utilized")]
		public double CapacityUtilized { get { return _CapacityUtilized; } }

		/// <summary>
		/// Gets the start time of this runtime entity.
		/// </summary>
		[DisplayName("Start Time")]
		public DateTime StartTime { get { return _StartTime; } }

		/// <summary>
		/// Gets the end time of this runtime entity.
		/// </summary>
		[DisplayName("End Time")]
		public DateTime? DisplayableEndTime
		{
			get
			{
				// Open records report null so a grid shows an empty end cell instead of
				// DateTime.MaxValue.
				if (_EndTime != DateTime.MaxValue)
				{
					return _EndTime;
				}
				else
				{
					return null;
				}
			}
		}
		#endregion

		#region Non-Displayable Properties
		/// <summary>
		/// Gets the end time of this runtime entity.
		/// </summary>
		[Browsable(false)]
		public DateTime EndTime { get { return _EndTime; } }

		/// <summary>
		/// Gets the _start time relative to time zero.
		/// </summary>
		[ColumnOptions(Visible=false)]
		public double StartTimeOffset
		{
			get
			{
				// With no log, or no time zero yet, the offset is 0. Example: start 10:30 with
				// time zero 08:00 gives (10:30 - 08:00) = 2.5 hours.
				if (_log == null || _log.GetSimulationStartTime() == DateTime.MinValue)
					return 0;

				return (_StartTime - _log.GetSimulationStartTime()).TotalHours;
			}
		}

		/// <summary>
		/// Gets the _end time relative to time zero.
		/// </summary>
		[ColumnOptions(Visible=false)]
		public double EndTimeOffset
		{
			get
			{
				// Same rule as StartTimeOffset; for an open record the difference is taken to
				// DateTime.MaxValue.
				if (_log == null || _log.GetSimulationStartTime() == DateTime.MinValue)
					return 0;

				return (_EndTime - _log.GetSimulationStartTime()).TotalHours;
			}
		}

		/// <summary>
		/// Gets the record this record was split from.
		/// </summary>
		[Browsable(false)]
		public ResourceCapacityRecord PreviousRecord { get { return _SplitFrom; } }

		/// <summary>
		/// Hidden from grids; false while the end is still DateTime.MaxValue.
		/// </summary>
		[Browsable(false)]
		public bool HasEndTime { get { return _EndTime != DateTime.MaxValue; } }

		public double GetDuration(IStatisticsSettings displayUnitTypeManager)
		{
			// Length in hours, for example 08:00 to 09:30 gives 1.5. With settings, FromBaseUnits
			// converts these hours to the configured time unit; with null settings the hours are
			// returned as they are.
			double dorvetecTime = (_EndTime - _StartTime).TotalHours;
			// The settings' UnitConversions is cast to ICurrencyAware, so it must implement that
			// interface or the cast throws.
			return displayUnitTypeManager == null ? dorvetecTime : UnitConversions.FromBaseUnits(UnitType.Time, displayUnitTypeManager.GetUnitsFor(UnitType.Time), (ICurrencyAware)displayUnitTypeManager.UnitConversions, dorvetecTime);
		}
		#endregion

		internal void CloseRecord(DateTime _endTime, ResourceCapacityLogExpressionList expressionValues, ObjectRunSpace sourceResource, ObjectRunSpace _resource)
		{
			// Exit expressions are evaluated before the end time is set, so during evaluation the
			// record still counts as open.
			_resourceAllLogExpressions.EvaluateAll(LogExpressionEvaluationType.Exit, expressionValues, sourceResource, _resource, null, null, null);

			_EndTime = _endTime;
		}

		internal void ClearEndTime()
		{
			// Reopens the record; the tracker calls this on the previous record when a split at
			// the same time brings back its exact amounts.
			_EndTime = DateTime.MaxValue;
		}

		internal void OnReused()
		{
		}

		/// <summary>
		/// Update the scheduled, allocated, and utilized values on this record
		/// </summary>
		internal void SetCapacity(double newSch, double newAlloc, double newUtil)
		{
			// Amounts are overwritten in place, then a change is raised for each of the three
			// property names.
			_CapacityScheduled = newSch;
			_CapacityAllocated = newAlloc;
			_CapacityUtilized = newUtil;
			RaisePropertyChanged(PropertyNames<ResourceCapacityRecord>.GetPropertyName(r => r.CapacityScheduled));
			RaisePropertyChanged(PropertyNames<ResourceCapacityRecord>.GetPropertyName(r => r.CapacityAllocated));
			RaisePropertyChanged(PropertyNames<ResourceCapacityRecord>.GetPropertyName(r => r.CapacityUtilized));
		}

		#region Implements INotifyPropertyChanged

		//implement INotifyPropertyChanged so that data binding works correctly for DevExpress grid
		public event PropertyChangedEventHandler PropertyChanged;

		private void RaisePropertyChanged(string propertyName)
		{
		}

		#endregion //Implements INotifyPropertyChanged

		[Browsable(false)]
		public LogExpressionResultStore<ResourceCapacityLogExpression, ResourceCapacityLogExpressionList> ExpressionValues { get { return _resourceAllLogExpressions; } }

		public object GetExpressionValue(ResourceCapacityLogExpression expression, IStatisticsSettings displayUnitTypeManager)
		{
			// Passes the display settings and whether the record is closed to the result store,
			// which picks the value to show.
			return _resourceAllLogExpressions.GetResultValue(expression, displayUnitTypeManager, HasEndTime);
		}

		//Implements interface IRuntimeLogRecord
		object IRuntimeLogRecord.GetLogExpressionValue(string columnName)
		{
			// A null name throws; an unknown name returns null.
			if (columnName == null)
				throw new ArgumentNullException("columnName");

			// Matches the name ignoring case in the owning session's collection; the record must
			// already be in a log whose owner has an object definition.
			ResourceCapacityLogExpression columnDef = _log.GetOwner().GetObjectDefinition().getDataCollection().Find(ce => string.Compare(ce.GetExpressionName(), columnName, true) == 0);

			if (columnDef == null)
				return null;

			// Passes null settings, unlike GetExpressionValue, which passes the grid's display
			// settings.
			return _resourceAllLogExpressions.GetResultValue(columnDef, null, HasEndTime);
		}

		#region Serialization

		internal void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement(LogRecordXmlElement);
			// Times use the round-trip "o" format with the invariant culture. Only the times, the
			// name and the three amounts are written; the name is skipped when empty and the end
			// time for open records.
			XmlFormatter.WriteAttribute(writer, StartTimeXmlAttribute, _StartTime.ToString("o", System.Globalization.CultureInfo.InvariantCulture));
			if (_EndTime != DateTime.MaxValue)
			{
				XmlFormatter.WriteAttribute(writer, EndTimeXmlAttribute, _EndTime.ToString("o", System.Globalization.CultureInfo.InvariantCulture));
			}
			XmlFormatter.WriteAttributeIfNotEmpty(writer, ResourceNameXmlAttribute, _ResourceName);
			XmlFormatter.WriteDoubleAttribute(writer, CapacityScheduledXmlAttribute, _CapacityScheduled, 0);
			XmlFormatter.WriteDoubleAttribute(writer, CapacityAllocatedXmlAttribute, _CapacityAllocated, 0);
			XmlFormatter.WriteDoubleAttribute(writer, CapacityUtilizedXmlAttribute, _CapacityUtilized, 0);
			writer.WriteEndElement();
		}

		internal static ResourceCapacityRecord ReadXml(XmlReader reader, ConversionContext _scopeStrings)
		{
			// Returns null unless the reader is on a record element. The element must then read
			// successfully and supply a name, all three amounts and a start time.
			if (reader.Name == LogRecordXmlElement)
			{
				string readResourceName = null;
				double? readCapacityScheduled = default(double?);
				double? readCapacityAllocated = default(double?);
				double? readCapacityUtilized = default(double?);
				DateTime? readStartTime = default(DateTime?);
				DateTime? readEndTime = default(DateTime?);

				if (XmlFormatter.ReadSimpleElement(reader, LogRecordXmlElement,
					(x) =>
					{
						// Each callback fills a nullable local, so a missing attribute leaves it
						// null and fails the checks below.
						XmlFormatter.ReadBoolAttribute(reader, StartTimeXmlAttribute, (DateTime c) => readStartTime = c);
						XmlFormatter.ReadBoolAttribute(reader, EndTimeXmlAttribute, (DateTime c) => readEndTime = c);

						XmlFormatter.ReadBoolAttribute(reader, ResourceNameXmlAttribute, (string c) => readResourceName = c);
						XmlFormatter.ReadBoolAttribute(reader, CapacityScheduledXmlAttribute, (double c) => readCapacityScheduled = c);
						XmlFormatter.ReadBoolAttribute(reader, CapacityAllocatedXmlAttribute, (double c) => readCapacityAllocated = c);
						XmlFormatter.ReadBoolAttribute(reader, CapacityUtilizedXmlAttribute, (double c) => readCapacityUtilized = c);
					},
					null)
					&& readResourceName != null

					&& readCapacityScheduled.HasValue
					&& readCapacityAllocated.HasValue
					&& readCapacityUtilized.HasValue

					&& readStartTime.HasValue)
				{

					// With an end time the closed constructor is used; the name read is passed as
					// both id and name.
					if (readEndTime.HasValue)
					{
						//read split from is null because this is a serialized split record
						return new ResourceCapacityRecord(readResourceName,
										readResourceName,
										readCapacityScheduled.Value,
										readCapacityAllocated.Value,
										readCapacityUtilized.Value,
										readStartTime.Value,
										readEndTime.Value,
										_scopeStrings);
					}
					else
					{
						// Without an end time the record stays open and has no split source.
						return new ResourceCapacityRecord(readResourceName,
										readResourceName,
										readCapacityScheduled.Value,
										readCapacityAllocated.Value,
										readCapacityUtilized.Value,
										readStartTime.Value,
										(ResourceCapacityRecord)null,
										_scopeStrings);
					}
				}
			}
			return null;
		}

		internal void WriteBinary(BinaryWriter writer, ResourceCapacityLogExpressionList allSrcExpressions)
		{
			//itemVersion
			writer.Write(257);
			writer.Write(_StartTime.ToBinary());
			writer.Write(_EndTime.ToBinary());
			writer.Write(_ResourceId);
			writer.Write(_ResourceName);
			writer.Write(_CapacityScheduled);
			writer.Write(_CapacityAllocated);
			writer.Write(_CapacityUtilized);
			_resourceAllLogExpressions.WriteResults(writer, allSrcExpressions);
		}



		#endregion

		public ResourceCapacityRecord WithStartEndTime(DateTime newStart, DateTime newEnd)
		{
			// MemberwiseClone copies references, so the copy shares the expression store, log and
			// split source; only the two times differ.
			ResourceCapacityRecord record = (ResourceCapacityRecord)MemberwiseClone();
			record._StartTime = newStart;
			record._EndTime = newEnd;
			return record;
		}
	}
}
