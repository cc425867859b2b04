/*
 * Records one trip of a transporter carrying one rider. The record is created at the start time
 * and captures names, colors, table rows and start-time log expression results from the running
 * model. Later calls fill in the ride start, the destination node, the ride end and the end time,
 * and the end-time call also evaluates end-time log expressions. Times not yet set hold
 * DateTime.MaxValue: the display properties turn that into null, and the XML writer leaves those
 * times out. Records can be copied, shown in a property grid with table-row properties, and
 * written to and read from XML, or written to a binary stream.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Dorvetec.Utils;
using GalteZa;
using Allocation;
using App.Experiments;
using ComponentExtensions;
using Descriptors;
using Hosting;
using Localization;
using ModelElements;
using ModelHelpers;
using Nodes;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Storage;
using Support;
using ValueProviders;
using Xml;
using TransporterLogExpression = Tables.TransporterLogExpression;
using StringExtensions = Support.StringExtensions;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using BoundTable = Tables.BoundTable;
using ResourceUsageRecord = Tables.ResourceUsageRecord;

namespace DataTable2
{
	/// <summary>
	/// Identity fields are fixed at construction, while toNodeName, the four times, tableRows and
	/// the usage log link can change afterwards.
	/// </summary>
	internal class TransporterUsageRecord : ITransporterUsageRecord, IRuntimeLogRecord, IResourceNamed, IEntityNamed, IGridObject, IGridPropertyBuilder, IExpressionEvaluator<TransporterLogExpression>, ITimeSpan<TransporterUsageRecord>
	{
		/// <summary>
		/// Hierarchical name after conversion; WriteBinary stores it but WriteXml does not, so
		/// records read from XML reuse the name here.
		/// </summary>
		private readonly string transporterId;

		private readonly string transporterName;

		/// <summary>
		/// Same handling as transporterId, applied to the rider.
		/// </summary>
		private readonly string riderId;

		private readonly string riderName;

		private readonly int taskId;

		private readonly string fromNodeName;

		/// <summary>
		/// Not readonly because SetToNode fills it after the trip starts; it stays empty until
		/// then, or for good if the rider has no destination.
		/// </summary>
		private string toNodeName;

		private readonly Color transporterColor;

		private readonly Color riderColor;

		/// <summary>
		/// When false, ResourceName reports an empty string instead of the transporter name.
		/// </summary>
		private readonly bool usesResourceLogic;

		private readonly bool showRiderInGantt;

		/// <summary>
		/// Not readonly so WithStartEndTime can change it on a member-wise copy.
		/// </summary>
		private DateTime startTime;

		/// <summary>
		/// The rider's table row references, or null when there are none; GetRiderColor,
		/// EnumerateRowValues, the property grid and both writers read it.
		/// </summary>
		internal TableReference[] tableRows;

		/// <summary>
		/// Set by SetTimeOrigin; the offset properties and the log expression lookup by column name
		/// depend on it.
		/// </summary>
		private UsageLog usageLog;

		private const string RecordElementName = "TransportRecord";

		/// <summary>
		/// Captures the trip at its start from the live transporter and rider. Each name passes
		/// through the conversion before being stored, and the from-node is the rider's current
		/// node, or empty when it has none.
		/// </summary>
		public TransporterUsageRecord(TransporterRunSpace transporter, TravelingEntity rider, int taskId, ObjectRunSpace context, DateTime startTime, TransporterLogExpressions logExpressions, ConversionContext conversion) {
			transporterId = StringExtensions.ApplyTransform(transporter.HierarchicalName, conversion);
			transporterName = StringExtensions.ApplyTransform(((ElementRunSpace)transporter).GetDisplayPath(), conversion);
			riderId = StringExtensions.ApplyTransform(rider.HierarchicalName, conversion);
			riderName = StringExtensions.ApplyTransform(((ElementRunSpace)rider).GetDisplayPath(), conversion);
			this.taskId = taskId;
			fromNodeName = StringExtensions.ApplyTransform((rider.CurrentNode != null ? ((ElementRunSpace)rider.CurrentNode).GetDisplayPath() : string.Empty), conversion);
			toNodeName = string.Empty;
			this.startTime = startTime;
			// DateTime.MaxValue marks ride start, ride end and end as not yet happened.
			startRideTime = DateTime.MaxValue;
			endRideTime = DateTime.MaxValue;
			endTime = DateTime.MaxValue;
			VolumeElement riderElement = rider.ElementDefinition as VolumeElement;
			// The rider is shown in the Gantt view only when its tertiary source evaluates to a
			// positive number: for example 1.0 shows it and 0.0 hides it.
			showRiderInGantt = (double)riderElement.GetTertiarySource().Evaluate(new ExecutionTraceContext(context, rider), context) > 0.0;
			// tableRows must be filled before GetRiderColor runs, because that method tries the
			// row colors first.
			tableRows = rider.tableRowReferences.CollectEntries();
			transporterColor = GetTransporterColor(transporter);
			riderColor = GetRiderColor(rider, context);
			Storage.ObjectDefinition transporterDefinition = transporter.ElementDefinition.Definition as Storage.ObjectDefinition;
			usesResourceLogic = transporterDefinition.ResourceLogic;
			// Start-time log expressions are evaluated now with the live objects; end-time ones
			// wait for CompleteEndTime.
			expressionValues.EvaluateAll(LogExpressionEvaluationType.AtStart, logExpressions, context, transporter, rider, null, null);
		}

		private DateTime startRideTime = DateTime.MaxValue;

		private DateTime endRideTime = DateTime.MaxValue;

		private DateTime endTime = DateTime.MaxValue;

		/// <summary>
		/// Field initializers run for both constructors, so each new record, including
		/// CopyWithStartTime copies, starts with its own empty result store.
		/// </summary>
		private readonly LogExpressionResultStore<TransporterLogExpression, TransporterLogExpressions> expressionValues = new LogExpressionResultStore<TransporterLogExpression, TransporterLogExpressions>();

		/// <summary>
		/// Rebuilds a record from stored values instead of live objects. Null node names become
		/// empty, every name is still passed through the conversion, and colors left null keep the
		/// default empty color.
		/// </summary>
		internal TransporterUsageRecord(string transporterId, string transporterName, string riderId, string riderName, int taskId, string fromNodeName, string toNodeName, DateTime startTime, DateTime startRideTime, DateTime endRideTime, DateTime endTime, bool usesResourceLogic, bool showRider, ConversionContext conversion, Color? transporterColor = null, Color? riderColor = null) {
			this.transporterId = StringExtensions.ApplyTransform(transporterId, conversion);
			this.transporterName = StringExtensions.ApplyTransform(transporterName, conversion);
			this.riderId = StringExtensions.ApplyTransform(riderId, conversion);
			this.riderName = StringExtensions.ApplyTransform(riderName, conversion);
			this.taskId = taskId;
			this.fromNodeName = StringExtensions.ApplyTransform((fromNodeName ?? string.Empty), conversion);
			this.toNodeName = StringExtensions.ApplyTransform((toNodeName ?? string.Empty), conversion);
			this.startTime = startTime;
			this.startRideTime = startRideTime;
			this.endRideTime = endRideTime;
			this.endTime = endTime;
			if (transporterColor.HasValue) {
				this.transporterColor = transporterColor.Value;
			}
			if (riderColor.HasValue) {
				this.riderColor = riderColor.Value;
			}
			this.usesResourceLogic = usesResourceLogic;
			showRiderInGantt = showRider;
		}

		/// <summary>
		/// Starts a new trip for the same pair at arriveTime. Ride and end times reset to unset,
		/// the row array is cloned so replacing entries in the copy's array leaves this one alone,
		/// and log expression results are not carried over.
		/// </summary>
		internal TransporterUsageRecord CopyWithStartTime(DateTime arriveTime, ConversionContext conversion) {
			return new TransporterUsageRecord(transporterId, transporterName, riderId, riderName, taskId, fromNodeName, toNodeName, arriveTime, DateTime.MaxValue, DateTime.MaxValue, DateTime.MaxValue, usesResourceLogic, showRiderInGantt, conversion, transporterColor, riderColor)
			{
				tableRows = tableRows?.Clone() as TableReference[]
			};
		}

		/// <summary>
		/// Marks when the rider gets on; until this is called, StartRideTimeDisplay is null.
		/// </summary>
		internal void SetStartRideTime(DateTime time) {
			startRideTime = time;
		}

		/// <summary>
		/// Leaves toNodeName unchanged when the rider has no destination.
		/// </summary>
		internal void SetToNode(TravelingEntity rider, ConversionContext conversion) {
			if (rider.DestinationNode != null) {
				toNodeName = StringExtensions.ApplyTransform(((ElementRunSpace)rider.DestinationNode).GetDisplayPath(), conversion);
			}
		}

		/// <summary>
		/// Marks when the rider gets off; until this is called, EndRideTimeDisplay is null.
		/// </summary>
		internal void SetEndRideTime(DateTime time) {
			endRideTime = time;
		}

		/// <summary>
		/// Sets the end time and evaluates end-time log expressions with the given objects;
		/// afterwards HasEndTime is true unless time itself is DateTime.MaxValue.
		/// </summary>
		internal void CompleteEndTime(DateTime time, TransporterLogExpressions logExpressions, ObjectRunSpace context, ObjectRunSpace transporter, ObjectRunSpace rider) {
			endTime = time;
			expressionValues.EvaluateAll(LogExpressionEvaluationType.AtEnd, logExpressions, context, transporter, rider, null, null);
		}

		/// <summary>
		/// Links the record to its log. The offset properties return only zero until this runs, and
		/// IRuntimeLogRecord.GetLogExpressionValue needs it to find the expressions.
		/// </summary>
		internal void SetTimeOrigin(UsageLog log) {
			usageLog = log;
		}

		[DisplayName("Transporter Id")]
		[Obfuscation(Exclude = true)]
		public string TransporterId {
			get {
				return transporterId;
			}
		}

		[DisplayName("Transporter")]
		[Obfuscation(Exclude = true)]
		public string TransporterName {
			get {
				return transporterName;
			}
		}

		/// <summary>
		/// Hidden column that repeats the transporter name only for resource-logic transporters.
		/// </summary>
		[DisplayName("Resource")]
		[ColumnOptions(Visible = false)]
		[Obfuscation(Exclude = true)]
		public string ResourceName {
			get {
				return usesResourceLogic ? transporterName : string.Empty;
			}
		}

		[DisplayName("Rider Id")]
		[Obfuscation(Exclude = true)]
		public string RiderId {
			get {
				return riderId;
			}
		}

		[DisplayName("Rider")]
		[Obfuscation(Exclude = true)]
		public string RiderName {
			get {
				return riderName;
			}
		}

		[DisplayName("Task Id")]
		[Obfuscation(Exclude = true)]
		public int TaskId {
			get {
				return taskId;
			}
		}

		/// <summary>
		/// Hidden column that repeats the rider name; the property grid also passes it as the owner
		/// name of the rider's table-row items.
		/// </summary>
		[DisplayName("Entity")]
		[ColumnOptions(Visible = false)]
		[Obfuscation(Exclude = true)]
		public string EntityName {
			get {
				return riderName;
			}
		}

		[DisplayName("From Node")]
		[Obfuscation(Exclude = true)]
		public string FromNodeName {
			get {
				return fromNodeName;
			}
		}

		[DisplayName("To Node")]
		[Obfuscation(Exclude = true)]
		public string ToNodeName {
			get {
				return toNodeName;
			}
		}

		[Browsable(false)]
		[Obfuscation(Exclude = true)]
		public bool ShowRiderInGantt {
			get {
				return showRiderInGantt;
			}
		}

		[Browsable(false)]
		public Color TransporterColor {
			get {
				return transporterColor;
			}
		}

		[Browsable(false)]
		public Color RiderColor {
			get {
				return riderColor;
			}
		}

		[DisplayName("Start Time")]
		[Obfuscation(Exclude = true)]
		public DateTime StartTimeDisplay {
			get {
				return startTime;
			}
		}

		public bool UsesResourceLogic() {
			return usesResourceLogic;
		}

		/// <summary>
		/// The Comparer attribute sorts this column by the raw DateTime, so unset values, held as
		/// MaxValue, sort after every set time in ascending order.
		/// </summary>
		[DisplayName("Start Ride Time")]
		[Comparer(typeof(StartRideTimeComparer))]
		[Obfuscation(Exclude = true)]
		public DateTime? StartRideTimeDisplay {
			get {
				// An unset time shows as an empty cell instead of the MaxValue date; the two
				// properties below follow the same rule.
				if (!(startRideTime == DateTime.MaxValue)) {
					return startRideTime;
				}
				return null;
			}
		}

		[DisplayName("End Ride Time")]
		[Comparer(typeof(EndRideTimeComparer))]
		[Obfuscation(Exclude = true)]
		public DateTime? EndRideTimeDisplay {
			get {
				if (!(endRideTime == DateTime.MaxValue)) {
					return endRideTime;
				}
				return null;
			}
		}

		[DisplayName("End Time")]
		[Comparer(typeof(EndTimeComparer))]
		[Obfuscation(Exclude = true)]
		public DateTime? EndTimeDisplay {
			get {
				if (!(endTime == DateTime.MaxValue)) {
					return endTime;
				}
				return null;
			}
		}

		[Browsable(false)]
		[Obfuscation(Exclude = true)]
		public DateTime StartTime {
			get {
				return startTime;
			}
		}

		[Browsable(false)]
		[Obfuscation(Exclude = true)]
		public DateTime StartRideTime {
			get {
				return startRideTime;
			}
		}

		[Browsable(false)]
		[Obfuscation(Exclude = true)]
		public DateTime EndRideTime {
			get {
				return endRideTime;
			}
		}

		[Browsable(false)]
		[Obfuscation(Exclude = true)]
		public DateTime EndTime {
			get {
				return endTime;
			}
		}

		[ColumnOptions(Visible = false)]
		[Obfuscation(Exclude = true)]
		public double StartTimeOffset {
			get {
				// Hours from the log's current time to the start: for example, a start at 10:30
				// with current time 08:00 gives 2.5, and a start before the current time gives a
				// negative value. Returns 0.0 when no log is linked or the log's time is
				// DateTime.MinValue.
				if (usageLog == null || usageLog.GetCurrentTime() == DateTime.MinValue) {
					return 0.0;
				}
				return (startTime - usageLog.GetCurrentTime()).TotalHours;
			}
		}

		[ColumnOptions(Visible = false)]
		[Obfuscation(Exclude = true)]
		public double StartRideTimeOffset {
			get {
				// Same rule as StartTimeOffset, applied to the ride start.
				if (usageLog == null || usageLog.GetCurrentTime() == DateTime.MinValue) {
					return 0.0;
				}
				return (startRideTime - usageLog.GetCurrentTime()).TotalHours;
			}
		}

		[ColumnOptions(Visible = false)]
		[Obfuscation(Exclude = true)]
		public double EndRideTimeOffset {
			get {
				// Same rule as StartTimeOffset, applied to the ride end.
				if (usageLog == null || usageLog.GetCurrentTime() == DateTime.MinValue) {
					return 0.0;
				}

				return (endRideTime - usageLog.GetCurrentTime()).TotalHours;
			}
		}

		[ColumnOptions(Visible = false)]
		[Obfuscation(Exclude = true)]
		public double EndTimeOffset {
			get {
				// Same rule as StartTimeOffset, applied to the end time.
				if (usageLog == null || usageLog.GetCurrentTime() == DateTime.MinValue) {
					return 0.0;
				}

				return (endTime - usageLog.GetCurrentTime()).TotalHours;
			}
		}

		[Browsable(false)]
		public bool HasEndTime {
			get {
				return endTime != DateTime.MaxValue;
			}
		}

		/// <summary>
		/// Takes the raw span in hours (for example, 08:00 to 09:30 gives 1.5), then converts it
		/// from base time units into the time units chosen in settings; with null settings the
		/// hours are returned as they are.
		/// </summary>
		public double GetDurationHours(IStatisticsSettings settings) {
			double num = (endTime - startTime).TotalHours;
			if (settings != null) {
				return UnitConversions.FromBaseUnits(Dorvetec.DorvetecEnums.UnitType.Time, settings.GetUnitsFor(Dorvetec.DorvetecEnums.UnitType.Time), (ICurrencyAware)settings.UnitConversions, num);
			}
			return num;
		}

		/// <summary>
		/// Chooses the rider color in three steps. First comes the first non-empty row color from
		/// the rider's table rows, then the first color property on the rider's definition whose
		/// source gives a non-empty color, and finally a color derived from the rider name.
		/// </summary>
		private Color GetRiderColor(ObjectRunSpace rider, ObjectRunSpace context) {
			TableReference[] rows = tableRows;
			if (rows != null) {
				foreach (TableReference reference in rows) {
					Color result = reference.AsTable().GetRowColor(reference.Count(), context);
					if (!result.IsEmpty) {
						return result;
					}
				}
			}
			IExportContext2 definition = rider.ElementDefinition as IExportContext2;
			using (List<PropertyDefinition>.Enumerator enumerator = (definition.Definition as Storage.ObjectDefinition).GetRootPropertyGroup().GetDefinitionEnumerator()) {
				while (enumerator.MoveNext()) {
					ColorProperty colorProperty = enumerator.Current as ColorProperty;
					if (colorProperty != null) {
						IPartColorSource colorSource = definition.PropertyValues[colorProperty.PropertyIndex] as IPartColorSource;
						if (colorSource != null) {
							Color result2 = colorSource.GetColor(null, rider);
							if (result2 != Color.Empty) {
								return result2;
							}
						}
					}
				}
			}
			return ResourceUsageRecord.ColorFromName(riderName);
		}

		/// <summary>
		/// Same search as GetRiderColor without the table-row step, falling back to a color derived
		/// from the transporter name.
		/// </summary>
		private Color GetTransporterColor(ObjectRunSpace transporter) {
			IExportContext2 definition = transporter.ElementDefinition as IExportContext2;
			using (List<PropertyDefinition>.Enumerator enumerator = (definition.Definition as Storage.ObjectDefinition).GetRootPropertyGroup().GetDefinitionEnumerator()) {
				while (enumerator.MoveNext()) {
					ColorProperty colorProperty = enumerator.Current as ColorProperty;
					if (colorProperty != null) {
						IPartColorSource colorSource = definition.PropertyValues[colorProperty.PropertyIndex] as IPartColorSource;
						if (colorSource != null) {
							Color result = colorSource.GetColor(null, transporter);
							if (result != Color.Empty) {
								return result;
							}
						}
					}
				}
			}
			return ResourceUsageRecord.ColorFromName(transporterName);
		}

		/// <summary>
		/// Lazily yields one bound result per target of each referenced table, taken at that
		/// reference's row; yields nothing when tableRows is null.
		/// </summary>
		public IEnumerable<TargetResult> EnumerateRowValues() {
			if (tableRows == null) {
				yield break;
			}
			foreach (TableReference reference in tableRows) {
				foreach (TableTarget target in reference.AsTable().GetModel().GetTargets()) {
					yield return reference.AsTable().GetBindingHub().GetResult(reference.Count(), target);
				}
			}
		}

		/// <summary>
		/// Fills the instance-name format with the rider name first and the transporter name
		/// second.
		/// </summary>
		public string GetGridObjectClassName() {
			return string.Format(ResourceStrings.TransporterUsageRecordInstanceNameFormat(), RiderName, TransporterName);
		}

		public string GetGridObjectDescription() {
			return ResourceStrings.TransporterUsageRecordClassDescription();
		}

		public string GetGridObjectInstanceName() {
			return null;
		}

		public TreeItemList GetGridPropertyItemList(TreeItemList itemlist, Bindings.ObjectDefinition propertyBagDefinition) {
			return GetGridPropertyItemList(itemlist, propertyBagDefinition, true);
		}

		/// <summary>
		/// Adds table-row properties of both the rider and the transporter to the grid list. The
		/// list comes back unchanged without a property bag definition or without an active or
		/// trial license.
		/// </summary>
		public TreeItemList GetGridPropertyItemList(TreeItemList itemlist, Bindings.ObjectDefinition propertyBagDefinition, bool includeTableRows) {
			if (propertyBagDefinition == null) {
				return itemlist;
			}
			if (!Schedules.LicenseManager.Create(propertyBagDefinition.Context).IsActiveOrTrial()) {
				return itemlist;
			}
			Storage.ObjectDefinition definition = propertyBagDefinition as Storage.ObjectDefinition;
			List<string> names = new List<string>();
			if (tableRows != null) {
				foreach (TableReference reference in tableRows) {
					reference.AsTable().GetTableInfo().CollectCategories(propertyBagDefinition, names);
				}
			}
			// The transporter's rows come from a table run space built from its name by the
			// schedule helper, and only when the bag is a Storage object definition.
			if (definition != null) {
				RunSpaceTableCache tableRowSetForField = definition.GetScheduleHelper().CreateTableRunSpace(TransporterName);
				if (tableRowSetForField.CollectEntries() != null) {
					foreach (TableReference reference2 in tableRowSetForField.CollectEntries()) {
						reference2.AsTable().GetTableInfo().CollectCategories(propertyBagDefinition, names);
					}
				}
			}
			// Categories are sorted and added before any items, so they appear in alphabetical
			// order ahead of the property items built below.
			names.Sort();
			names.ForEach(delegate(string name) {
				itemlist.FindOrAdd(name);
			});
			// One counter is passed by reference through every BuildPropertyItems call, so the
			// transporter's items are ordered after the rider's, counting on from 1000.
			int order = 1000;
			if (tableRows != null) {
				foreach (TableReference reference3 in tableRows) {
					// includeTableRows picks interactive values when true and plan values when
					// false; the two-argument overload always asks for interactive values.
					reference3.AsTable().GetTableInfo().BuildPropertyItems(itemlist, propertyBagDefinition, reference3.Count(), EntityName, includeTableRows ? TableBinder.ValueKind.Interactive : TableBinder.ValueKind.Plan, ref order);
				}
			}
			if (definition != null) {
				RunSpaceTableCache tableRowSetForField2 = definition.GetScheduleHelper().CreateTableRunSpace(TransporterName);
				if (tableRowSetForField2.CollectEntries() != null) {
					foreach (TableReference reference4 in tableRowSetForField2.CollectEntries()) {
						reference4.AsTable().GetTableInfo().BuildPropertyItems(itemlist, propertyBagDefinition, reference4.Count(), TransporterName, includeTableRows ? TableBinder.ValueKind.Interactive : TableBinder.ValueKind.Plan, ref order);
					}
				}
			}
			return itemlist;
		}

		[Browsable(false)]
		public LogExpressionResultStore<TransporterLogExpression, TransporterLogExpressions> ExpressionValues {
			get {
				return expressionValues;
			}
		}

		/// <summary>
		/// Looks up the stored result for the expression, passing the settings and whether the end
		/// time is set.
		/// </summary>
		public object GetExpressionValue(TransporterLogExpression expression, IStatisticsSettings settings) {
			return expressionValues.GetResultValue(expression, settings, HasEndTime);
		}

		/// <summary>
		/// Finds the expression by name among the transporter log expressions of the host's object
		/// definition, ignoring case, and returns null when none matches. The lookup goes through
		/// usageLog, so SetTimeOrigin must have run first.
		/// </summary>
		object IRuntimeLogRecord.GetLogExpressionValue(string columnName) {
			if (columnName == null) {
				throw new ArgumentNullException("columnName");
			}

			var v = usageLog.GetHost().GetObjectDefinition().getResourceSettings().Find(delegate(TransporterLogExpression x) {
				return string.Compare(x.GetExpressionName(), columnName, true) == 0;
			});

			return v == null ? null : expressionValues.GetResultValue(v, null, HasEndTime);
		}

		/// <summary>
		/// Writes one TransportRecord element. Times use the round-trip "o" format with invariant
		/// culture so ReadRecord can parse them back, and unset times are left out. Only names,
		/// colors and table rows are written, not ids, task id, nodes or log expression results.
		/// </summary>
		internal void WriteXml(XmlWriter writer) {
			writer.WriteStartElement(RecordElementName);
			XmlFormatter.WriteAttribute(writer, "StartTime", startTime.ToString("o", global::System.Globalization.CultureInfo.InvariantCulture));
			if (startRideTime != DateTime.MaxValue) {
				XmlFormatter.WriteAttribute(writer, "StartRideTime", startRideTime.ToString("o", global::System.Globalization.CultureInfo.InvariantCulture));
			}
			if (endRideTime != DateTime.MaxValue) {
				XmlFormatter.WriteAttribute(writer, "EndRideTime", endRideTime.ToString("o", global::System.Globalization.CultureInfo.InvariantCulture));
			}
			if (endTime != DateTime.MaxValue) {
				XmlFormatter.WriteAttribute(writer, "EndTime", endTime.ToString("o", global::System.Globalization.CultureInfo.InvariantCulture));
			}
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "Transporter", transporterName);
			XmlFormatter.WriteColorAttribute(writer, "TransporterColor", transporterColor);
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "Rider", riderName);
			XmlFormatter.WriteColorAttribute(writer, "RiderColor", riderColor);
			// The TableRows element is written only when there is at least one row; each row
			// stores its table name and its row number, which is omitted when it is 0.
			if (tableRows != null && tableRows.Count() != 0) {
				writer.WriteStartElement("TableRows");
				TableReference[] rows = tableRows;
				foreach (TableReference reference in rows) {
					writer.WriteStartElement("TableRow");
					XmlFormatter.WriteAttributeIfNotEmpty(writer, "Table", reference.AsTable().Name);
					XmlFormatter.WriteIntAttributeIfChanged(writer, "Row", reference.Count(), 0);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads one TransportRecord element back. Returns null unless the reader is on that
		/// element, the element reads successfully, and the transporter, rider and start time are
		/// all present.
		/// </summary>
		internal static TransporterUsageRecord ReadRecord(XmlReader reader, TableCollection model, ConversionContext conversion) {
			DateTime? startTime = default(DateTime?);
			DateTime? startRideTime = default(DateTime?);
			DateTime? endRideTime = default(DateTime?);
			DateTime? endTime = default(DateTime?);
			string transporterName = null;
			string riderName = null;
			Color? transporterColor = default(Color?);
			Color? riderColor = default(Color?);
			List<Tuple<string, int>> rows = new List<Tuple<string, int>>();
			if (reader.Name == RecordElementName && XmlFormatter.ReadSimpleElement(reader, RecordElementName, delegate(XmlReader attributesReader) {
				XmlFormatter.ReadBoolAttribute(reader, "StartTime", delegate(DateTime x) {
					startTime = x;
				});
				XmlFormatter.ReadBoolAttribute(reader, "StartRideTime", delegate(DateTime x) {
					startRideTime = x;
				});
				XmlFormatter.ReadBoolAttribute(reader, "EndRideTime", delegate(DateTime x) {
					endRideTime = x;
				});
				XmlFormatter.ReadBoolAttribute(reader, "EndTime", delegate(DateTime x) {
					endTime = x;
				});
				XmlFormatter.ReadBoolAttribute(reader, "Transporter", delegate(string x) {
					transporterName = x;
				});
				XmlFormatter.ReadBoolAttribute(reader, "TransporterColor", delegate(Color x) {
					transporterColor = x;
				});
				XmlFormatter.ReadBoolAttribute(reader, "Rider", delegate(string x) {
					riderName = x;
				});
				XmlFormatter.ReadBoolAttribute(reader, "RiderColor", delegate(Color x) {
					riderColor = x;
				});
			}, delegate(XmlReader bodyReader) {
				return XmlFormatter.ReadSimpleElement(bodyReader, "TableRows", null, delegate(XmlReader rowsReader) {
					return XmlFormatter.ReadSimpleElement(rowsReader, "TableRow", delegate(XmlReader rowReader) {
						string table = null;
						int? row = 0;
						XmlFormatter.ReadBoolAttribute(rowsReader, "Table", delegate(string x) {
							table = x;
						});
						XmlFormatter.ReadBoolAttribute(rowsReader, "Row", delegate(int x) {
							row = x;
						});
						// A row entry needs a table. A missing row number means row 0. Entries
						// without a table are skipped.
						if (table != null && row.HasValue) {
							rows.Add(new Tuple<string, int>(table, row.Value));
						}
					}, null);
				});
			}) && transporterName != null && riderName != null && startTime.HasValue) {
				// Names are used as both id and name, the task id is 0, nodes are empty, resource
				// logic is off and the rider is shown; missing ride and end times become
				// DateTime.MaxValue.
				TransporterUsageRecord record = new TransporterUsageRecord(transporterName, transporterName, riderName, riderName, 0, string.Empty, string.Empty, startTime.Value, startRideTime ?? DateTime.MaxValue, endRideTime ?? DateTime.MaxValue, endTime ?? DateTime.MaxValue, false, true, conversion, transporterColor, riderColor);
				List<TableReference> list = new List<TableReference>();
				foreach (Tuple<string, int> item in rows) {
					string tableName = item.Item1;
					int rowIndex = item.Item2;
					// Without a table model a row keeps only its table name; with one, rows that
					// name an unknown table are dropped.
					if (model == null) {
						list.Add(new TableReference(tableName, rowIndex));
						continue;
					}
					BoundTable table = model.FindTable(tableName);
					if (table != null) {
						list.Add(new TableReference(table, rowIndex));
					}
				}
				// tableRows stays null rather than an empty array when no row survives.
				if (list.Count > 0) {
					record.tableRows = list.ToArray();
				}
				return record;
			}
			return null;
		}

		/// <summary>
		/// Writes every field in a fixed order that a reader must follow field by field, including
		/// the ids, task id and node names that the XML form leaves out. Times are stored with
		/// ToBinary so their Kind is kept, and colors as ARGB integers.
		/// </summary>
		internal void WriteBinary(BinaryWriter writer, TransporterLogExpressions logExpressions) {
			writer.Write(257);
			writer.Write(startTime.ToBinary());
			writer.Write(startRideTime.ToBinary());
			writer.Write(endRideTime.ToBinary());
			writer.Write(endTime.ToBinary());
			writer.Write(transporterId);
			writer.Write(transporterName);
			writer.Write(transporterColor.ToArgb());
			writer.Write(riderId);
			writer.Write(riderName);
			writer.Write(riderColor.ToArgb());
			writer.Write(taskId);
			writer.Write(usesResourceLogic);
			writer.Write(fromNodeName);
			writer.Write(toNodeName);
			writer.Write(showRiderInGantt);
			writer.Write(257);
			// A null or empty row list is written as a count of 0; otherwise the count is followed
			// by a name and a row number per reference, with a null name written as empty.
			if (tableRows == null || tableRows.Length == 0) {
				writer.Write(0);
			}
			else {
				writer.Write(tableRows.Length);
				TableReference[] rows = tableRows;
				foreach (TableReference reference in rows) {
					writer.Write(reference.AsName() ?? string.Empty);
					writer.Write(reference.Count());
				}
			}
			// Log expression results go last, written against the given expression list.
			expressionValues.WriteResults(writer, logExpressions);
		}

		/// <summary>
		/// Shallow copy with new start and end times. Ride times, names and colors are kept, and
		/// the copy shares this record's tableRows array and log expression result store.
		/// </summary>
		public TransporterUsageRecord WithStartEndTime(DateTime arriveTime, DateTime endTime) {
			TransporterUsageRecord record = (TransporterUsageRecord)MemberwiseClone();
			record.startTime = arriveTime;
			record.endTime = endTime;
			return record;
		}

		/// <summary>
		/// Compares raw ride start times, so records whose ride has not started, held as MaxValue,
		/// sort after all others; the two comparers below do the same for ride end and end time.
		/// </summary>
		public class StartRideTimeComparer : System.Collections.IComparer {
			public int Compare(object x, object y) {
				TransporterUsageRecord first = x as TransporterUsageRecord;
				TransporterUsageRecord second = y as TransporterUsageRecord;
				return first.StartRideTime.CompareTo(second.StartRideTime);
			}
		}

		public class EndRideTimeComparer : System.Collections.IComparer {
			public int Compare(object x, object y) {
				TransporterUsageRecord first = x as TransporterUsageRecord;
				TransporterUsageRecord second = y as TransporterUsageRecord;
				return first.EndRideTime.CompareTo(second.EndRideTime);
			}
		}

		public class EndTimeComparer : System.Collections.IComparer {
			public int Compare(object x, object y) {
				TransporterUsageRecord first = x as TransporterUsageRecord;
				TransporterUsageRecord second = y as TransporterUsageRecord;
				return first.EndTime.CompareTo(second.EndTime);
			}
		}
	}
}
