using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Xml;
using GalteZa;
using AllocationModel;
using ComponentExtensions;
using Descriptors;
using Properties;
using PropertyGrid;
using Scheduling;
using Tables;
using Xml;
using UnitType = Dorvetec.DorvetecEnums.UnitType;
using ColumnOptions = Dorvetec.Utils.ColumnOptionsAttribute;

namespace Bindings
{
	/// <summary>
	/// One entry of the resource state log: the state a resource was in from its start time until
	/// its end time, with the values of the log's runtime expressions. An open entry has
	/// DateTime.MaxValue as its end time.
	/// </summary>
	class ResourceStateRecord : IResourceStateRecord, IRuntimeLogRecord, IExpressionEvaluator<ResourceStateLogExpression>, Allocation.ITimeSpan<ResourceStateRecord>
	{
		private const string LogRecordXmlElement = "ResourceStateRecord";
		private const string StartTimeXmlAttribute = "StartTime";
		private const string EndTimeXmlAttribute = "EndTime";
		private const string ResourceIdXmlAttribute = "ResourceId";
		private const string ResourceNameXmlAttribute = "Resource";
		private const string CategoryXmlAttribute = "Category";
		private const string StateXmlAttribute = "State";
		private const string DescriptionXmlAttribute = "Description";
		private const string StateValueXmlAttribute = "StateValue";
		private const int ItemVersion = 257;

		private readonly string resourceId;
		private readonly string resourceName;
		private readonly string category;
		private readonly string resourceState;
		private readonly string description;
		private readonly int stateValue;
		private DateTime startTime;
		private DateTime endTime;
		private ResourceStateLog log;
		private readonly LogExpressionResultStore<ResourceStateLogExpression, ResourceStateLogExpressionList> logExpressionValues = new LogExpressionResultStore<ResourceStateLogExpression, ResourceStateLogExpressionList>();

		/// <summary>
		/// A record as stored in a log file or built by the state tracker. The names pass through
		/// the conversion context, as the other logs' names do.
		/// </summary>
		public ResourceStateRecord(string resourceId, string resourceName, string category, string resourceState, string description, int stateValue, DateTime startTime, DateTime endTime, ConversionContext conversion)
		{
			this.resourceId = Support.StringExtensions.ApplyTransform(resourceId, conversion);
			this.resourceName = Support.StringExtensions.ApplyTransform(resourceName, conversion);
			this.category = category ?? string.Empty;
			this.resourceState = resourceState ?? string.Empty;
			this.description = description ?? string.Empty;
			this.stateValue = stateValue;
			this.startTime = startTime;
			this.endTime = endTime;
		}

		internal void SetOwner(ResourceStateLog owner)
		{
			this.log = owner;
		}

		#region Displayable Properties

		[DisplayName("Resource Id")]
		public string ResourceId { get { return resourceId; } }

		[DisplayName("Resource")]
		public string ResourceName { get { return resourceName; } }

		[DisplayName("Category")]
		public string Category { get { return category; } }

		[DisplayName("Resource State")]
		public string ResourceState { get { return resourceState; } }

		[DisplayName("Description")]
		public string Description { get { return description; } }

		[DisplayName("Start Time")]
		public DateTime StartTime { get { return startTime; } }

		[DisplayName("End Time")]
		public DateTime? DisplayableEndTime
		{
			get
			{
				// An open record shows an empty end time instead of DateTime.MaxValue.
				if (endTime != DateTime.MaxValue)
				{
					return endTime;
				}
				return null;
			}
		}

		#endregion

		#region Non-Displayable Properties

		/// <summary>
		/// The numeric value of the resource state.
		/// </summary>
		[Browsable(false)]
		public int StateValue { get { return stateValue; } }

		[Browsable(false)]
		public DateTime EndTime { get { return endTime; } }

		[Browsable(false)]
		public bool HasEndTime { get { return endTime != DateTime.MaxValue; } }

		[ColumnOptions(Visible = false)]
		public double StartTimeOffset
		{
			get
			{
				// Offsets are hours from the log's start time, and zero while it has none.
				if (log == null || log.GetStartTime() == DateTime.MinValue)
					return 0;
				return (startTime - log.GetStartTime()).TotalHours;
			}
		}

		[ColumnOptions(Visible = false)]
		public double EndTimeOffset
		{
			get
			{
				if (log == null || log.GetStartTime() == DateTime.MinValue)
					return 0;
				return (endTime - log.GetStartTime()).TotalHours;
			}
		}

		[Browsable(false)]
		public LogExpressionResultStore<ResourceStateLogExpression, ResourceStateLogExpressionList> LogExpressionValues { get { return logExpressionValues; } }

		/// <summary>
		/// The duration in the time unit of the settings, or in hours without settings. For
		/// example, 90 minutes is 1.5 in hours.
		/// </summary>
		public double GetDurationInUnits(IStatisticsSettings settings)
		{
			double hours = (endTime - startTime).TotalHours;
			return settings != null
				? UnitConversions.FromBaseUnits(UnitType.Time, settings.GetUnitsFor(UnitType.Time), settings.UnitConversions, hours)
				: hours;
		}

		#endregion

		/// <summary>
		/// Closes an open record at the given time.
		/// </summary>
		internal void SetEndTime(DateTime time)
		{
			endTime = time;
		}

		/// <summary>
		/// A copy of this record spanning the given times (a time bucket's share of it). The copy
		/// is shallow, so it shares the expression store and the log with the original.
		/// </summary>
		public ResourceStateRecord WithStartEndTime(DateTime startTime, DateTime endTime)
		{
			var copy = (ResourceStateRecord)MemberwiseClone();
			copy.startTime = startTime;
			copy.endTime = endTime;
			return copy;
		}

		public object GetExpressionValue(ResourceStateLogExpression expression, IStatisticsSettings settings)
		{
			return logExpressionValues.GetResultValue(expression, settings, HasEndTime);
		}

		object IRuntimeLogRecord.GetLogExpressionValue(string columnName)
		{
			if (columnName == null)
				throw new ArgumentNullException("columnName");

			// Column names match the defined expressions without regard to case; an unknown name
			// yields null.
			if (log == null || log.GetOwner() == null)
				return null;
			ResourceStateLogExpression columnDef = log.GetOwner().GetObjectDefinition().getTagCollection().Find(expression => string.Compare(expression.GetExpressionName(), columnName, true) == 0);
			if (columnDef == null)
				return null;
			return logExpressionValues.GetResultValue(columnDef, null, HasEndTime);
		}

		#region Serialization

		internal void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement(LogRecordXmlElement);
			XmlFormatter.WriteAttribute(writer, StartTimeXmlAttribute, startTime.ToString("o", CultureInfo.InvariantCulture));
			// The end time is left out for an open record, which reads back as open.
			if (endTime != DateTime.MaxValue)
			{
				XmlFormatter.WriteAttribute(writer, EndTimeXmlAttribute, endTime.ToString("o", CultureInfo.InvariantCulture));
			}
			XmlFormatter.WriteAttributeIfNotEmpty(writer, ResourceIdXmlAttribute, resourceId);
			XmlFormatter.WriteAttributeIfNotEmpty(writer, ResourceNameXmlAttribute, resourceName);
			XmlFormatter.WriteAttributeIfNotEmpty(writer, CategoryXmlAttribute, category);
			XmlFormatter.WriteAttributeIfNotEmpty(writer, StateXmlAttribute, resourceState);
			XmlFormatter.WriteAttributeIfNotEmpty(writer, DescriptionXmlAttribute, description);
			XmlFormatter.WriteIntAttribute(writer, StateValueXmlAttribute, stateValue);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads a record written by WriteXml. A record needs a resource name and a start time;
		/// otherwise null is returned.
		/// </summary>
		internal static ResourceStateRecord ReadXml(XmlReader reader, ConversionContext conversion)
		{
			if (reader.Name == LogRecordXmlElement)
			{
				string readResourceId = null;
				string readResourceName = null;
				string readCategory = null;
				string readState = null;
				string readDescription = null;
				int readStateValue = 0;
				DateTime? readStartTime = default(DateTime?);
				DateTime? readEndTime = default(DateTime?);

				if (XmlFormatter.ReadSimpleElement(reader, LogRecordXmlElement,
					(x) =>
					{
						XmlFormatter.ReadBoolAttribute(reader, StartTimeXmlAttribute, (DateTime c) => readStartTime = c);
						XmlFormatter.ReadBoolAttribute(reader, EndTimeXmlAttribute, (DateTime c) => readEndTime = c);
						XmlFormatter.ReadBoolAttribute(reader, ResourceIdXmlAttribute, (string c) => readResourceId = c);
						XmlFormatter.ReadBoolAttribute(reader, ResourceNameXmlAttribute, (string c) => readResourceName = c);
						XmlFormatter.ReadBoolAttribute(reader, CategoryXmlAttribute, (string c) => readCategory = c);
						XmlFormatter.ReadBoolAttribute(reader, StateXmlAttribute, (string c) => readState = c);
						XmlFormatter.ReadBoolAttribute(reader, DescriptionXmlAttribute, (string c) => readDescription = c);
						XmlFormatter.ReadBoolAttribute(reader, StateValueXmlAttribute, (int c) => readStateValue = c);
					},
					null)
					&& readResourceName != null
					&& readStartTime.HasValue)
				{
					return new ResourceStateRecord(readResourceId ?? readResourceName, readResourceName, readCategory, readState, readDescription, readStateValue,
						readStartTime.Value, readEndTime ?? DateTime.MaxValue, conversion);
				}
			}
			return null;
		}

		/// <summary>
		/// Writes the record in the layout TableReader.ReadDatedRecords reads: item version, start
		/// and end time, id, name, category, state, description, state value, then the expression
		/// results against the log's expression list.
		/// </summary>
		internal void WriteBinary(BinaryWriter writer, ResourceStateLogExpressionList expressions)
		{
			writer.Write(ItemVersion);
			writer.Write(startTime.ToBinary());
			writer.Write(endTime.ToBinary());
			writer.Write(resourceId ?? string.Empty);
			writer.Write(resourceName ?? string.Empty);
			writer.Write(category);
			writer.Write(resourceState);
			writer.Write(description);
			writer.Write(stateValue);
			logExpressionValues.WriteResults(writer, expressions);
		}

		#endregion
	}
}
