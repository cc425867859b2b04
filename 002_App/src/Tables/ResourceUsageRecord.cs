/*
 * Keeps a record of one owner holding units of one resource over a time interval. The first
 * constructor builds the record from live run-space objects when units are seized.
 * UpdateUnitsOwned and ReleaseUnits then keep a running time-weighted average, minimum and maximum
 * of the units held, and RecordStateChange builds a list of the resource's state intervals. Gantt
 * colors and item text come from log expression results, table row colors, color properties or a
 * name-based palette. Records are saved as XML or binary and rebuilt from XML through the second
 * constructor, and SetTimeOrigin links a record to its log so time offsets, custom columns and
 * grid properties can reach it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Allocation;
using App.Experiments;
using ComponentExtensions;
using Constraints;
using Descriptors;
using Hosting;
using Localization;
using ModelElements;
using ModelHelpers;
using Nodes;
using Properties;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Scheduling;
using Schedules;
using Dorvetec.Utils;
using GalteZa;
using Storage;
using Support;
using Textures;
using Xml;
using UnitType = Dorvetec.DorvetecEnums.UnitType;
using StringExtensions = Support.StringExtensions;
using LicenseManager = Schedules.LicenseManager;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Tables
{
    /// <summary>
    /// One row of a resource usage log. Its public getters are the grid columns: DisplayName gives
    /// each header, Browsable(false) keeps a property out of the grid, and ColumnOptions(Visible =
    /// false) marks a column as hidden.
    /// </summary>
    internal class ResourceUsageRecord : IResourceUsageRecord, IRuntimeLogRecord, IResourceNamed, IEntityNamed, IGridObject, IGridPropertyBuilder, IExpressionEvaluator<ResourceLogExpression>, ITimeSpan<ResourceUsageRecord>
    {
        /// <summary>
        /// The fixed resource's hierarchical name, passed through ApplyTransform with the
        /// conversion context; resourceName holds its display path in the same form.
        /// </summary>
        private readonly string resourceId;
        private readonly string resourceName;
        /// <summary>
        /// Text of the resource's DisplayCategory property, or empty when the resource object has
        /// no such property.
        /// </summary>
        private readonly string displayCategory;
        /// <summary>
        /// Always 0 for records rebuilt by ReadXml, because neither XML method carries it.
        /// </summary>
        private readonly int taskId;
        /// <summary>
        /// The movable owner's hierarchical name and display path, transformed the same way as the
        /// resource's.
        /// </summary>
        private readonly string ownerId;
        private readonly string ownerName;
        /// <summary>
        /// Instance name of the Gantt color list config; null when that config is empty. nodeList
        /// below takes the instance name from the Gantt text config instead.
        /// </summary>
        private readonly string resourceList;
        private readonly string nodeList;
        /// <summary>
        /// Hierarchical name of the routing group and of the seize location; each is null when that
        /// object was not given.
        /// </summary>
        private readonly string routingGroup;
        private readonly string seizeLocation;
        /// <summary>
        /// Start of the interval, fixed when the record is built; WithStartEndTime returns a copy
        /// with other times instead.
        /// </summary>
        private DateTime startTime;
        /// <summary>
        /// DateTime.MaxValue while any units are still held; HasEndTime and the offsets treat
        /// MaxValue as "not yet released".
        /// </summary>
        private DateTime endTime;

        /// <summary>
        /// Most recent time when units owned changed.
        /// </summary>
        internal DateTime lastUpdateTime;
        /// <summary>
        /// Background and border colors for the owner's Gantt bar, worked out at construction and
        /// again when the last unit is released.
        /// </summary>
        private Color ownerColor;
        private Color ownerBorderColor;
        /// <summary>
        /// Internal so that ReadXml can overwrite the palette color with the saved one.
        /// </summary>
        internal Color resourceColor;
        /// <summary>
        /// Table rows tied to this record. Null when there are none; AppendTableRow never adds a
        /// second entry for the same table and row.
        /// </summary>
        internal TableReference[] tableRows;
        /// <summary>
        /// True only when the owner was a TravelingEntity or the caller said so; EntityName shows
        /// the owner only when this is set.
        /// </summary>
        private bool hasEntity;
        /// <summary>
        /// Whether the owner's bar is drawn. For a TravelingEntity owner it comes from an evaluated
        /// expression, otherwise it is true.
        /// </summary>
        private bool showOwnerInGantt;
        /// <summary>
        /// Text of the first user-defined string log expression that has a result, or null.
        /// </summary>
        private string ownerItemText;

        /// <summary>
        /// Number of units of the resource owned.
        /// </summary>
        internal int currentUnitsOwned;
        /// <summary>
        /// Time-weighted mean of units held since startTime; AdjustUnitsOwned recomputes it on each
        /// change.
        /// </summary>
        private double averageUnitsOwned;
        /// <summary>
        /// Lowest and highest non-zero unit counts seen; a release down to zero never lowers the
        /// minimum.
        /// </summary>
        private double minimumUnitsOwned;
        private double maximumUnitsOwned;
        /// <summary>
        /// Running sum of hours multiplied by the units held during those hours; divided by elapsed
        /// hours it gives the average.
        /// </summary>
        internal double timeWeightedUnits;
        /// <summary>
        /// Null until SetTimeOrigin is called; offsets, custom columns and grid properties read
        /// through it.
        /// </summary>
        private ResourceUsageLog usageLog;
        /// <summary>
        /// State intervals of the resource in time order; the last entry stays open until a new
        /// state arrives or the units are released.
        /// </summary>
        internal readonly StateDetailList stateChanges;

        private const string XmlElementName = "ResourceUsageRecord";

        /// <summary>
        /// Builds a record when an owner seizes units. Names are transformed first, then the unit
        /// statistics start at the seized count and table rows are gathered. Next the OnEntry log
        /// expressions run, so the color and text lookups can read their results. Last, the first
        /// state entry is recorded at the seize time.
        /// </summary>
        public ResourceUsageRecord(ObjectRunSpace myFixedResourceOwner, ObjectRunSpace myMovableResource, int taskId, int numberOfUnitsOwned, DateTime time,
            ExpressionPickupLog logExprColConfig, ObjectRunSpace startObj, IStatisticsSettings model, ListReference2 logExprGanttColorConfig,
            ListReference2 logExprGanttTextConfig, LogExpressions.ElementRunSpace logExprTo, ObjectRunSpace seizeLocation, ConversionContext smartObjIdMgr)
        {
            resourceId = StringExtensions.ApplyTransform(myFixedResourceOwner.HierarchicalName, smartObjIdMgr);
            resourceName = StringExtensions.ApplyTransform(((ElementRunSpace)myFixedResourceOwner).GetDisplayPath(), smartObjIdMgr);
            // GetResourcePropertyText returns null when the property is missing, so the category
            // falls back to an empty string.
            displayCategory = GetResourcePropertyText(myFixedResourceOwner, "DisplayCategory") ?? string.Empty;
            this.taskId = taskId;
            ownerId = StringExtensions.ApplyTransform(myMovableResource.HierarchicalName, smartObjIdMgr);
            ownerName = StringExtensions.ApplyTransform(((ElementRunSpace)myMovableResource).GetDisplayPath(), smartObjIdMgr);
            // An empty ListReference2 gives null, not an empty name, so WriteBinary writes it as
            // absent.
            resourceList = logExprGanttColorConfig.IsEmpty() ? null : StringExtensions.ApplyTransform(logExprGanttColorConfig.GetInstanceName(), smartObjIdMgr);
            nodeList = logExprGanttTextConfig.IsEmpty() ? null : StringExtensions.ApplyTransform(logExprGanttTextConfig.GetInstanceName(), smartObjIdMgr);
            string routingGroupName = logExprTo != null ? logExprTo.HierarchicalName : null;
            routingGroup = routingGroupName != null ? StringExtensions.ApplyTransform(routingGroupName, smartObjIdMgr) : null;
            string seizeLocationName = seizeLocation != null ? seizeLocation.HierarchicalName : null;
            this.seizeLocation = seizeLocation != null ? StringExtensions.ApplyTransform(seizeLocationName, smartObjIdMgr) : null;
            startTime = time;
            lastUpdateTime = time;
            // An open end time marks the units as still held.
            endTime = DateTime.MaxValue;
            currentUnitsOwned = numberOfUnitsOwned;
            // Minimum, maximum and average all start at the seized count, so a record released at
            // its start time reports that count for each.
            minimumUnitsOwned = (double)currentUnitsOwned;
            maximumUnitsOwned = (double)currentUnitsOwned;
            averageUnitsOwned = (double)currentUnitsOwned;
            stateChanges = new StateDetailList(model);
            // Only population agents carry table row references; for other owners tableRows stays
            // null until a config key is appended below.
            PopulationAgent populationAgent = myMovableResource as PopulationAgent;
            if (populationAgent != null)
            {
                tableRows = populationAgent.tableRowReferences.CollectEntries();
            }
            TableReference nodeGanttColor;
            // The keys of the text config and then the color config are added as table rows, so
            // their row colors and property items are used too.
            if (logExprGanttTextConfig.TryGetKey(out nodeGanttColor))
            {
                tableRows = AppendTableRow(tableRows, nodeGanttColor);
            }

            TableReference nodeBorderColor;
            if (logExprGanttColorConfig.TryGetKey(out nodeBorderColor))
            {
                tableRows = AppendTableRow(tableRows, nodeBorderColor);
            }

            // For a TravelingEntity owner, the tertiary source of its element definition is
            // evaluated in a trace context built from startObj and the owner; a result above zero
            // shows the owner in the Gantt.
            if (myMovableResource is TravelingEntity)
            {
                hasEntity = true;
                VolumeElement volumeElement = (populationAgent.ElementDefinition as VolumeElement);
                showOwnerInGantt = (double)volumeElement.GetTertiarySource().Evaluate(new ExecutionTraceContext(startObj, myMovableResource), startObj) > 0.0;
            }
            else
            {
                // Owners of any other type are always shown.
                showOwnerInGantt = true;
            }

            // OnEntry results must be stored before GetGanttColor and GetOwnerItemText run,
            // because both read only stored results.
            ExpressionValues.EvaluateAll(LogExpressionEvaluationType.OnEntry, logExprColConfig, startObj, myFixedResourceOwner, myMovableResource, null, null);
            // The same lookup runs twice, once for the background color type and once for the
            // border color type.
            ownerColor = GetGanttColor(logExprColConfig, startObj, myMovableResource, model, LogExpressionGanttColorType.Background);
            ownerBorderColor = GetGanttColor(logExprColConfig, startObj, myMovableResource, model, LogExpressionGanttColorType.Border);
            resourceColor = GetResourceColor(myFixedResourceOwner);
            ownerItemText = GetOwnerItemText(logExprColConfig, model);
            // The default passed to IsTrueText is true, so a missing or unreadable property leaves
            // the record included. Only text that parses as false or as zero excludes it.
            includeInPlanResourceConstraints = true;
            if (!IsTrueText(GetResourcePropertyText(myFixedResourceOwner, "IncludeInPlanResourceConstraints"), true))
                includeInPlanResourceConstraints = false;

            // Adds the resource's current state as the first open interval, starting at the seize
            // time.
            RecordStateChange(myFixedResourceOwner, time);
        }

        /// <summary>
        /// Returns an array that contains row, growing it only when no existing entry has the same
        /// table and the same Count(). A null input gives a one-element array, and a duplicate
        /// returns the input unchanged. For example, two rows plus a new row give a new array of
        /// three, with the new row last.
        /// </summary>
        private static TableReference[] AppendTableRow(TableReference[] rows, TableReference row)
        {
            if (rows == null)
                return new[] { row };
            foreach (TableReference existing in rows)
            {
                // Tables are compared by reference, and Count() holds the row index, the same
                // value saved as "Row" in XML.
                if (existing.AsTable() == row.AsTable() && existing.Count() == row.Count())
                    return rows;
            }
            // Arrays have fixed length, so a new one is made one slot longer and the old entries
            // are copied in.
            TableReference[] ret = new TableReference[rows.Length + 1];
            Array.Copy(rows, ret, rows.Length);
            ret[ret.Length - 1] = row;
            return ret;
        }

        /// <summary>
        /// Both constructors set this field, so the initializer only matters before a constructor
        /// body runs.
        /// </summary>
        private bool includeInPlanResourceConstraints = true;

        /// <summary>
        /// Log expression results for this record. EvaluateAll fills it on entry and on exit;
        /// color, text and custom column lookups read it, and WriteBinary saves it.
        /// </summary>
        private readonly LogExpressionResultStore<ResourceLogExpression, ExpressionPickupLog> expressionValues = new LogExpressionResultStore<ResourceLogExpression, ExpressionPickupLog>();

        /// <summary>
        /// Builds a record from saved values, with no run-space objects. The resource color comes
        /// from the name palette, no state entry is added, and tableRows stays null.
        /// currentUnitsOwned, timeWeightedUnits and lastUpdateTime keep their defaults unless the
        /// caller sets them, as ReadXml does.
        /// </summary>
        public ResourceUsageRecord(string myFixedResourceOwnerId, string myFixedResourceOwnerName,
            string myFixedResourceCategory,
            string myMovableResourceId, string myMovableResourceName,
            int taskId,
            bool movableResourceHasOwners, bool showOnGantt, DateTime startTime,
            DateTime endTime, Color myFixedResourceColor, Color myFixedResourceBorderColor,
            string ownerItemText,
            double averageUnitsOwned, double maximumUnitsOwned, double minimumUnitsOwned,
            IStatisticsSettings model, 
            string resourceGanttGroupName, 
            string nodeGanttGroupName,
            string routingGroupName,
            string seizeLocationName,
            bool includeInPlanResourceConstraints,
            ConversionContext smartObjIdMgr)
        {
            resourceId = StringExtensions.ApplyTransform(myFixedResourceOwnerId, smartObjIdMgr);
            resourceName = StringExtensions.ApplyTransform(myFixedResourceOwnerName, smartObjIdMgr);
            // Unlike the other optional names, the category is transformed without a null check.
            displayCategory = StringExtensions.ApplyTransform(myFixedResourceCategory, smartObjIdMgr);
            this.taskId = taskId;
            ownerId = StringExtensions.ApplyTransform(myMovableResourceId, smartObjIdMgr);
            ownerName = StringExtensions.ApplyTransform(myMovableResourceName, smartObjIdMgr);
            hasEntity = movableResourceHasOwners;
            showOwnerInGantt = showOnGantt;
            this.startTime = startTime;
            this.endTime = endTime;
            ownerColor = myFixedResourceColor;
            ownerBorderColor = myFixedResourceBorderColor;
            this.ownerItemText = ownerItemText;
            // The resource color parameter is not used for resourceColor; the name palette sets
            // it, and ReadXml can overwrite it afterwards.
            resourceColor = ColorFromName(resourceName);
            this.averageUnitsOwned = averageUnitsOwned;
            this.maximumUnitsOwned = maximumUnitsOwned;
            this.minimumUnitsOwned = minimumUnitsOwned;
            resourceList = resourceGanttGroupName != null ? StringExtensions.ApplyTransform(resourceGanttGroupName, smartObjIdMgr) : null;
            nodeList = nodeGanttGroupName != null ? StringExtensions.ApplyTransform(nodeGanttGroupName, smartObjIdMgr) : null;
            routingGroup = routingGroupName != null ? StringExtensions.ApplyTransform(routingGroupName, smartObjIdMgr) : null;
            seizeLocation = seizeLocationName != null ? StringExtensions.ApplyTransform(seizeLocationName, smartObjIdMgr) : null;
            this.includeInPlanResourceConstraints = includeInPlanResourceConstraints;
            // The list starts empty; ReadXml copies saved state entries into it.
            stateChanges = new StateDetailList(model);            
        }

        /// <summary>
        /// Links the record to its log. The log's start time is the origin for StartTimeOffset and
        /// EndTimeOffset, and the log's resource source supplies custom column definitions and grid
        /// services.
        /// </summary>
        internal void SetTimeOrigin(ResourceUsageLog log)
        {
            usageLog = log;
        }

        #region Browsable properties


        [DisplayName("Resource Id")]
        [Obfuscation(Exclude = true)]
        public string ResourceId
        {
            get { return resourceId; }
        }

        [DisplayName("Resource")]
        [Obfuscation(Exclude = true)]
        public string ResourceName
        {
            get { return resourceName; }
        }

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public string DisplayCategory
        {
            get { return displayCategory; }
        }

        [DisplayName("Resource List")]
        [Obfuscation(Exclude = true)]
        public string ResourceList
        {
            get { return resourceList; }
        }

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public Color ResourceColor
        {
            get { return resourceColor; }
        }

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public bool IncludeInPlanResourceConstraints
        {
            get { return includeInPlanResourceConstraints; }
        }

        [DisplayName("Node List")]
        [Obfuscation(Exclude = true)]
        public string NodeList
        {
            get { return nodeList; }
        }

        [Browsable(false)]
        [DisplayName("Routing Group")]
        [Obfuscation(Exclude = true)]
        public string RoutingGroup
        {
            get { return routingGroup; }
        }

        [Browsable(false)]
        [DisplayName("Seize Location")]
        [Obfuscation(Exclude = true)]
        public string SeizeLocation
        {
            get { return seizeLocation; }
        }

        [DisplayName("Owner Id")]
        [Obfuscation(Exclude = true)]
        public string OwnerId
        {
            get { return ownerId; }
        }

        [DisplayName("Owner")]
        [Obfuscation(Exclude = true)]
        public string OwnerName
        {
            get { return ownerName; }
        }

        [DisplayName("Task Id")]
        [Obfuscation(Exclude = true)]
        public int TaskId
        {
            get { return taskId; }
        }

        /// <summary>
        /// Empty unless the owner was flagged as an entity, so the hidden Entity column is blank
        /// for other owners.
        /// </summary>
        [DisplayName("Entity")]
        [ColumnOptions(Visible = false)]
        [Obfuscation(Exclude = true)]
        public string EntityName
        {
            get
            {
                if (!hasEntity)
                    return string.Empty;
                return ownerName;
            }
        }

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public bool ShowOwnerInGantt
        {
            get { return showOwnerInGantt; }
        }

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public Color OwnerColor
        {
            get { return ownerColor; }
        }

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public Color OwnerBorderColor
        {
            get { return ownerBorderColor; }
        }


        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public string OwnerItemText
        {
            get { return ownerItemText; }
        }

        [Obfuscation(Exclude = true)]
        public DateTime StartTime
        {
            get { return startTime; }
        }

        [Obfuscation(Exclude = true)]
        public DateTime EndTime
        {
            get { return endTime; }
        }

        /// <summary>
        /// Hours from the log's start to this record's start. It is 0 when no log is linked or the
        /// log has no start time. Example: log start 08:00 and record start 09:30 give 1.5.
        /// </summary>
        [ColumnOptions(Visible = false)]
        [Obfuscation(Exclude = true)]
        public double StartTimeOffset
        {
            get
            {
                if (usageLog == null || usageLog.GetStartTime() == DateTime.MinValue)
                    return 0;
                return (startTime - usageLog.GetStartTime()).TotalHours;                
            }
        }

        /// <summary>
        /// Same origin as StartTimeOffset. While the record is open, endTime is MaxValue, so the
        /// result is a very large number of hours.
        /// </summary>
        [ColumnOptions(Visible = false)]
        [Obfuscation(Exclude = true)]
        public double EndTimeOffset
        {
            get
            {
                if (usageLog == null || usageLog.GetStartTime() == DateTime.MinValue)
                    return 0;
                return (endTime - usageLog.GetStartTime()).TotalHours;
            }
        }

        /// <summary>
        /// Identifies whether the resource was released before the end of the replication.
        /// </summary>
        [Browsable(false)]
        public bool HasEndTime
        {
            // Compares with the MaxValue sentinel set at construction and replaced by
            // ReleaseUnits.
            get { return endTime != DateTime.MaxValue; }
        }

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public TimeSpan ActualDuration
        {
            // Spans up to DateTime.MaxValue while the record is open.
            get { return endTime - startTime; }
        }

        /// <summary>
        /// Duration in hours, which is passed as the base time unit and converted to the model's
        /// time unit. A null model returns plain hours.
        /// </summary>
        public double GetDurationInUnits(IStatisticsSettings model)
        {
            var duration = (endTime - startTime).TotalHours;
            return model != null
       ? UnitConversions.FromBaseUnits(UnitType.Time, model.GetUnitsFor(UnitType.Time), model.UnitConversions, duration)
       : duration;
        }

        /// <summary>
        /// These three values are set by AdjustUnitsOwned, or taken from saved values for records
        /// rebuilt from XML.
        /// </summary>
        [DisplayName("Avg")]
        [Obfuscation(Exclude = true)]
        public double AverageUnitsOwned
        {
            get { return averageUnitsOwned; }
        }
        
        [DisplayName("Min")]
        [Obfuscation(Exclude = true)]
        public double MinimumUnitsOwned
        {
            get { return minimumUnitsOwned; }
        }

        [DisplayName("Max")]
        [Obfuscation(Exclude = true)]
        public double MaximumUnitsOwned
        {
            get { return maximumUnitsOwned; }
        }

        #endregion

        /// <summary>
        /// May return null when the record has no table rows.
        /// </summary>
        public TableReference[] GetTableRows()
        {
            return tableRows;
        }

        public bool HasEntity()
        {
            return hasEntity;
        }

        /// <summary>
        /// Adds the hours since the last change multiplied by the old count to the running sum,
        /// then applies N. Example: 2 units from 0h, plus 3 at 1h: sum 2, count 5, max 5, average
        /// 2/1 = 2. Releasing 5 at 3h: sum 2 + 2×5 = 12, count 0, min and max unchanged, average
        /// 12/3 = 4.
        /// </summary>
        private void AdjustUnitsOwned(int N, DateTime time)
        {
            // The sum must use the count held before this change; adding N first would weight the
            // past interval with the new count.
            timeWeightedUnits += (time - lastUpdateTime).TotalHours * currentUnitsOwned;
            currentUnitsOwned += N;
            lastUpdateTime = time;
            // A count of zero is left out of min and max, so the final release does not make the
            // minimum 0.
            if (currentUnitsOwned != 0)
            {
                minimumUnitsOwned = Math.Min((double)currentUnitsOwned, minimumUnitsOwned);
                maximumUnitsOwned = Math.Max((double)currentUnitsOwned, maximumUnitsOwned);
            }

            var avgTime = (time - startTime).TotalHours;
            // A change at the start time leaves zero elapsed hours; the average then keeps its
            // previous value instead of dividing by zero.
            if (avgTime != 0)
            {
                averageUnitsOwned = timeWeightedUnits/avgTime;
            }
        }

        /// <summary>
        /// Applies a change of N units (which can have any sign) without closing the record. Only N
        /// and time are used here.
        /// </summary>
        internal void UpdateUnitsOwned(int N, DateTime time, ExpressionPickupLog logExprColConfig, ObjectRunSpace startObj, ObjectRunSpace endObj, ObjectRunSpace dorvetecObject)
        {
            AdjustUnitsOwned(N, time);
        }

        /// <summary>
        /// Removes N units and returns true only when the count reaches exactly zero. In that case
        /// the OnExit expressions run, the end time is set, colors and item text are worked out
        /// again from the exit results, and the last state interval is closed. The statistics have
        /// already been updated by AdjustUnitsOwned at that point.
        /// </summary>
        internal bool ReleaseUnits(int N, DateTime time, ExpressionPickupLog logExprColConfig, ObjectRunSpace startObj, ObjectRunSpace endObj, ObjectRunSpace dorvetecObject)
        {
            AdjustUnitsOwned(-N, time);
            if (currentUnitsOwned == 0)
            {
                // OnExit results are stored before the color and text lookups below, so those
                // lookups see the values at exit.
                ExpressionValues.EvaluateAll(LogExpressionEvaluationType.OnExit, logExprColConfig, startObj, endObj, dorvetecObject, null, null);
                endTime = time;

                // The state list's time base stands in for the model that the constructor
                // received.
                ownerColor = GetGanttColor(logExprColConfig, startObj, dorvetecObject, stateChanges.GetTimeBase(), LogExpressionGanttColorType.Background);
                ownerBorderColor = GetGanttColor(logExprColConfig, startObj, dorvetecObject, stateChanges.GetTimeBase(), LogExpressionGanttColorType.Border);
                // The resource color is taken again from endObj rather than from the original
                // fixed resource.
                resourceColor = GetResourceColor(endObj);
                ownerItemText = GetOwnerItemText(logExprColConfig, stateChanges.GetTimeBase());


                // Remove duplicate entry
                if (stateChanges != null && stateChanges.Count > 1 && stateChanges[stateChanges.Count - 1].StartTime == endTime)
                    stateChanges.RemoveAt(stateChanges.Count - 1);

                // The last remaining entry gets the release time as its end, so the state list of
                // a released record ends when the record does.
                if (stateChanges != null && stateChanges.Count > 0)
                    stateChanges[stateChanges.Count - 1].SetEndTime(time);

                return true;
            }
            return false;
        }

        // Return first applicable color
        private Color GetGanttColor(ExpressionPickupLog logExprColConfig, ObjectRunSpace startObj, ObjectRunSpace movableResource, IStatisticsSettings model, LogExpressionGanttColorType colorType)
        {
            if (logExprColConfig != null)
            {
                foreach (ResourceLogExpression exp in logExprColConfig)
                {
                    LogExpressionBase.IExpressionValue value;
                    // An expression is used only when its stored result exists, so an expression
                    // that was never evaluated is skipped.
                    if (exp.DataFormat == ExpressionDataFormat.Color && exp.GanttColorType == colorType &&
                        ExpressionValues.TryGetResult(exp, out value))
                    {
                        return (Color)value.GetValue(model, exp.GetUnitType());
                    }
                }
            }

            if (tableRows != null)
            {
                foreach (TableReference nodeColors in tableRows)
                {
                    // Count() is the row index; an empty color means that row has no color for
                    // startObj.
                    Color rowColor = nodeColors.AsTable().GetRowColor(nodeColors.Count(), startObj);
                    if (!rowColor.IsEmpty)
                        return rowColor;
                }
            }

            // Check for standard config
            IExportContext2 modelRoot = movableResource.ElementDefinition as IExportContext2;
            
            // Properties are scanned in the root group's order, and the first non-empty color
            // wins.
            foreach (PropertyDefinition property in ((Storage.ObjectDefinition)modelRoot.Definition).GetRootPropertyGroup().GetProperties())
            {
                ColorProperty colorProperty = property as ColorProperty;
                if (colorProperty != null)
                {
                    IPartColorSource colorSource = modelRoot.PropertyValues[colorProperty.PropertyIndex] as IPartColorSource;
                    if (colorSource != null)
                    {
                        Color res = colorSource.GetColor(null, movableResource);
                        if (res != Color.Empty)
                            return res;
                    }
                }
            }
            return ColorFromName(ownerName);
        }

        // Color same as resource
        private Color GetResourceColor(ObjectRunSpace resource)
        {
            IExportContext2 modelRoot = resource.ElementDefinition as IExportContext2;
            foreach (PropertyDefinition property in ((Storage.ObjectDefinition)modelRoot.Definition).GetRootPropertyGroup().GetProperties())
            {
                ColorProperty colorProperty = property as ColorProperty;
                if (colorProperty != null)
                {
                    IPartColorSource colorSource = modelRoot.PropertyValues[colorProperty.PropertyIndex] as IPartColorSource;
                    if (colorSource != null)
                    {
                        Color res = colorSource.GetColor(null, resource);
                        if (res != Color.Empty)
                            return res;
                    }
                }
            }
            return ColorFromName(resourceName);
        }

        /// <summary>
        /// Returns the first String-format expression marked as user-defined item text that has a
        /// stored result. A value that is not a string becomes null through the cast, and no match
        /// returns null.
        /// </summary>
        private string GetOwnerItemText(ExpressionPickupLog logExprColConfig, IStatisticsSettings model)
        {
            if (logExprColConfig != null)
            {
                foreach (ResourceLogExpression exp in logExprColConfig)
                {
                    LogExpressionBase.IExpressionValue value;
                    if (exp.DataFormat == ExpressionDataFormat.String && exp.GanttItemTextType == LogExpressionItemTextType.UserDefined &&
                        ExpressionValues.TryGetResult(exp, out value))
                    {
                        return value.GetValue(model, exp.GetUnitType()) as string;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Palette lookup used as the last fallback for owner and resource colors, and always used
        /// for records built from saved values.
        /// </summary>
        internal static Color ColorFromName(string name)
        {
            return ColorPalette.PickColor(name);
        }

        [DisplayName("Resource State Details")]
        [Obfuscation(Exclude = true)]
        public StateDetailList StateChanges
        {
            get { return stateChanges; }
        }

        /// <summary>
        /// Adds or changes the state entry for time. If the last entry starts at the same time, it
        /// is replaced, and the replacement is dropped when the entry before it has the same state
        /// value. If the last entry already has this state value, nothing is recorded unless force
        /// is set. Otherwise the last entry is ended at time and a new open entry is added.
        /// Example: Idle@0 then Busy@5 gives Idle 0–5 and Busy from 5.
        /// </summary>
        public void RecordStateChange(ObjectRunSpace resource, DateTime time, bool force = false)
        {
            bool addEntry = true;
            int stateValue = resource.ResourceState().CurrentStateValue();
            if (stateChanges.Count > 0)
            {
                int lastIndex = stateChanges.Count - 1;
                StateDetail last = stateChanges[lastIndex];
                // Several changes at one instant collapse into one entry holding the latest state.
                if (last.StartTime == time)
                {
                    string state = resource.ResourceState().CurrentStateName();
                    string autoState = resource.ResourceState().StateMachine().GetCurrentStateName();
                    stateChanges[lastIndex] = new StateDetail(state, autoState, stateValue, time);
                    addEntry = false;
                    // The replaced entry would repeat the state of the entry before it, so it is
                    // removed.
                    if (stateChanges.Count > 1 && stateChanges[lastIndex - 1].StateValue == stateValue)
                        stateChanges.RemoveAt(lastIndex);
                }
                else if (last.StateValue == stateValue && !force)
                {
                    // An unchanged state with force unset adds nothing and leaves the open entry
                    // as it is.
                    return;
                }
            }

            if (addEntry)
            {
                // Closing the previous entry at time keeps the entries contiguous.
                if (stateChanges.Count > 0)
                    stateChanges[stateChanges.Count - 1].SetEndTime(time);
                string state = resource.ResourceState().CurrentStateName();
                string autoState = resource.ResourceState().StateMachine().GetCurrentStateName();
                stateChanges.Add(new StateDetail(state, autoState, stateValue, time));
            }
        }

        /// <summary>
        /// One interval in which the resource had a state. It holds the display state name, the
        /// state machine's name, the numeric state value, a start time and an end time. The end is
        /// MaxValue while open. SetEndTime raises PropertyChanged for EndTime, so bound grids
        /// refresh when an interval closes.
        /// </summary>
        public class StateDetail : INotifyPropertyChanged
        {
            private const string XmlElementName = "StateDetail";

            private readonly string state;
            private readonly string autoState;
            private readonly int stateValue;
            private readonly DateTime startTime;
            private DateTime endTime;

            public StateDetail(string state, string autoState, int stateValue, DateTime startTime) : this(state, autoState, stateValue, startTime, DateTime.MaxValue)
            {
            }

            public StateDetail(string state, string autoState, int stateValue, DateTime startTime, DateTime endTime)
            {
                this.state = state;
                this.autoState = autoState;
                this.stateValue = stateValue;
                this.startTime = startTime;
                this.endTime = endTime;
            }

            [DisplayName("State")]
            [Obfuscation(Exclude = true)]
            public string State
            {
                get { return state; }
            }

            [DisplayName("Auto State")]
            [Obfuscation(Exclude = true)]
            public string AutoState
            {
                get { return autoState; }
            }

            [DisplayName("Start Time")]
            [Obfuscation(Exclude = true)]
            public string StartTimeString
            {
                // Display strings use the current culture, while the XML uses the invariant
                // round-trip format.
                get { return startTime.ToString(CultureInfo.CurrentCulture); }
            }

            [Browsable(false)]
            [Obfuscation(Exclude = true)]
            public DateTime StartTime
            {
                get { return startTime; }
            }

            public void SetEndTime(DateTime time)
            {
                endTime = time;
                OnPropertyChanged("EndTime");
            }

            [DisplayName("End Time")]
            [Obfuscation(Exclude = true)]
            public string EndTimeString
            {
                // Returns null while the interval is open, so the grid cell stays blank instead of
                // showing MaxValue.
                get { return endTime == DateTime.MaxValue ? null : endTime.ToString(CultureInfo.CurrentCulture); }
            }

            [Browsable(false)]
            [Obfuscation(Exclude = true)]
            public DateTime EndTime
            {
                get { return endTime; }
            }

            [Browsable(false)]
            [Obfuscation(Exclude = true)]
            public int StateValue
            {
                get { return stateValue; }
            }

            [Browsable(false)]
            [Obfuscation(Exclude = true)]
            public TimeSpan ActualDuration
            {
                // Runs up to DateTime.MaxValue for an open interval; the duration column avoids
                // this by checking HasEnded.
                get { return endTime - startTime; }
            }

            public bool HasEnded()
            {
                return endTime != DateTime.MaxValue;
            }

            /// <summary>
            /// Hours converted to the model's time unit, or plain hours when model is null, the
            /// same as the record's own GetDurationInUnits.
            /// </summary>
            internal double GetDurationInUnits(IStatisticsSettings model)
            {
                var duration = (endTime - startTime).TotalHours;
                return model != null ? UnitConversions.FromBaseUnits(UnitType.Time, model.GetUnitsFor(UnitType.Time), model.UnitConversions, duration) : duration;
            }

            #region INotifyPropertyChanged implementation

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// The handler is read once, checked and invoked, so no event is raised when nothing is
            /// subscribed.
            /// </summary>
            private void OnPropertyChanged(string name)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
            }

            #endregion

            /// <summary>
            /// Times are written in invariant round-trip form. EndTime is left out for an open
            /// interval, State and AutoState go through the writer that skips empty values, and
            /// StateValue is given 0 as its default.
            /// </summary>
            internal void WriteXml(XmlWriter writer)
            {
                writer.WriteStartElement(XmlElementName);
                XmlFormatter.WriteAttribute(writer, "StartTime", startTime.ToString("o", CultureInfo.InvariantCulture));
                if (endTime != DateTime.MaxValue)
                    XmlFormatter.WriteAttribute(writer, "EndTime", endTime.ToString("o", CultureInfo.InvariantCulture));
                XmlFormatter.WriteAttributeIfNotEmpty(writer, "State", state);
                XmlFormatter.WriteAttributeIfNotEmpty(writer, "AutoState", autoState);
                XmlFormatter.WriteIntAttributeIfChanged(writer, "StateValue", stateValue, 0);
                writer.WriteEndElement();
            }

            /// <summary>
            /// Returns null unless the reader is on a StateDetail element whose StartTime, State
            /// and AutoState were all read. A missing EndTime gives an open interval ending at
            /// MaxValue.
            /// </summary>
            internal static StateDetail ReadXml(XmlReader reader)
            {
                if (reader.Name == XmlElementName)
                {
                    string readState = null;
                    string readAutoState = null;
                    int? readStateValue = 0;
                    DateTime? readStartTime = null;
                    DateTime? readEndTime = null;
                    if (XmlFormatter.ReadSimpleElement(reader, XmlElementName, attributes =>
                        {
                            XmlFormatter.ReadBoolAttribute(reader, "StartTime", (DateTime value) => readStartTime = value);
                            XmlFormatter.ReadBoolAttribute(reader, "EndTime", (DateTime value) => readEndTime = value);
                            XmlFormatter.ReadBoolAttribute(reader, "State", (string value) => readState = value);
                            XmlFormatter.ReadBoolAttribute(reader, "AutoState", (string value) => readAutoState = value);
                            XmlFormatter.ReadBoolAttribute(reader, "StateValue", (int value) => readStateValue = value);
                        }, null)
                        && readState != null && readAutoState != null && readStateValue != null && readStartTime != null)
                    {
                        return readEndTime != null
                        ? new StateDetail(readState, readAutoState, readStateValue.Value, readStartTime.Value, readEndTime.Value)
                        : new StateDetail(readState, readAutoState, readStateValue.Value, readStartTime.Value);
                    }
                }
                return null;
            }

            /// <summary>
            /// Starts with the 257 marker, then start and end as DateTime.ToBinary values, the two
            /// names and the state value. BinaryWriter.Write(string) throws on null, so both names
            /// must be set.
            /// </summary>
            internal void WriteBinary(BinaryWriter bin)
            {
                bin.Write(257);
                bin.Write(startTime.ToBinary());
                bin.Write(endTime.ToBinary());
                bin.Write(state);
                bin.Write(autoState);
                bin.Write(stateValue);
            }
        }

        /// <summary>
        /// Bindable list of state intervals. Through ITypedList it shows StateDetail's properties
        /// plus a duration column, with durations converted using the time base it was built with.
        /// </summary>
        public class StateDetailList : BindingList<StateDetail>, ITypedList
        {
            private const string XmlElementName = "StateDetails";
            /// <summary>
            /// StateDetail's property descriptors are read once and shared by every list.
            /// </summary>
            private static readonly PropertyDescriptorCollection ItemProperties = TypeDescriptor.GetProperties(typeof (StateDetail));

            /// <summary>
            /// Settings used to convert durations. ReleaseUnits also passes them to the color and
            /// text lookups as the model.
            /// </summary>
            private readonly IStatisticsSettings timeBase;

            public StateDetailList(IStatisticsSettings model)
            {
                timeBase = model;
            }

            internal IStatisticsSettings GetTimeBase()
            {
                return timeBase;
            }

            #region ITypedList implementation

            public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
            {
                return GetItemPropertyDescriptors(timeBase);
            }

            /// <summary>
            /// Copies StateDetail's descriptors and inserts the duration descriptor right after
            /// EndTimeString. For example, if EndTimeString is at index 3, the duration goes to
            /// index 4. If it is not found, FindIndex gives -1 and the duration goes first.
            /// </summary>
            public static PropertyDescriptorCollection GetItemPropertyDescriptors(IStatisticsSettings model)
            {
                var descriptors = new List<PropertyDescriptor>();
                foreach (PropertyDescriptor descriptor in ItemProperties)
                {
                    descriptors.Add(descriptor);
                }

                var index = descriptors.FindIndex(r => r.Name == PropertyNames<StateDetail>.GetPropertyName(r2 => r2.EndTimeString));
                descriptors.Insert(index + 1, new StateDetailDescriptor(model));
                return new PropertyDescriptorCollection(descriptors.ToArray());
            }

            /// <summary>
            /// No list name is given, so binders use their own default.
            /// </summary>
            public string GetListName(PropertyDescriptor[] listAccessors)
            {
                return null;
            }

            #endregion

            /// <summary>
            /// An empty list writes no element at all; ReadXml then leaves the list empty.
            /// </summary>
            internal void WriteXml(XmlWriter writer)
            {
                if (Count == 0)
                    return;
                writer.WriteStartElement(XmlElementName);
                foreach (StateDetail detail in Items)
                {
                    detail.WriteXml(writer);
                }
                writer.WriteEndElement();
            }

            /// <summary>
            /// Each child element goes through StateDetail.ReadXml. Valid entries are appended and
            /// the callback returns true; it returns false for anything it could not read.
            /// </summary>
            internal bool ReadXml(XmlReader reader)
            {
                bool retval = XmlFormatter.ReadSimpleElement(reader, XmlElementName, null, body =>
                {
                    StateDetail detail = StateDetail.ReadXml(reader);
                    if (detail != null)
                    {
                        Add(detail);
                        return true;
                    }

                    return false;
                });
                return retval;
            }

            /// <summary>
            /// Writes the same header as WriteBinary with a count of 0, so readers see one layout
            /// whether or not the list exists.
            /// </summary>
            internal static void WriteEmpty(BinaryWriter bin)
            {
                bin.Write(257);
                bin.Write(0); // No state change details
            }

            /// <summary>
            /// The 257 marker and the count come first, followed by each interval in list order.
            /// </summary>
            internal void WriteBinary(BinaryWriter bin)
            {
                bin.Write(257);
                bin.Write(Count);
                foreach (StateDetail detail in Items)
                {
                    detail.WriteBinary(bin);
                }
            }

            /// <summary>
            /// Duration column for the state grid. It returns the interval's duration in model time
            /// units once the interval has ended, and null while it is still open.
            /// </summary>
            private class StateDetailDescriptor : DurationPropertyDescriptor
            {
                public StateDetailDescriptor(IStatisticsSettings model) : base(model)
                {
                }

                public override Type ComponentType
                {
                    get
                    {
                        return typeof(StateDetail);
                    }
                }

                public override object GetValue(object component)
                {
                    StateDetail detail = component as StateDetail;
                    if (detail != null && detail.HasEnded())
                    {
                        return detail.GetDurationInUnits(log);
                    }

                    return null;
                }
            }
        }


        #region IGridPropertyBuilder implementation

        /// <summary>
        /// Defaults specificCommitGroup to true, which selects the Interactive value kind.
        /// </summary>
        public TreeItemList GetGridPropertyItemList(TreeItemList returnList, Bindings.ObjectDefinition propertyBagDefinition)
        {
            return GetGridPropertyItemList(returnList, propertyBagDefinition, true);
        }

        /// <summary>
        /// Services come from the definition's context, or else from the linked log's resource
        /// source. Without services, or when the license is neither active nor a trial, the list
        /// comes back unchanged. Property items are built first for this record's rows, labelled
        /// with OwnerName, then for the resource's own table rows not already present, labelled
        /// with ResourceName.
        /// </summary>
        public TreeItemList GetGridPropertyItemList(TreeItemList returnList, Bindings.ObjectDefinition propertyBagDefinition, bool specificCommitGroup)
        {
            ServiceContainer services = propertyBagDefinition?.Context ?? usageLog?.GetResourceSource()?.GetAppContext();
            if (services == null)
                return returnList;

            if (!LicenseManager.Create(services).IsActiveOrTrial())
                return returnList;

            // Passed by ref so items from each later row keep counting up from where the previous
            // row stopped.
            var sortOrder = 1000;

            if (tableRows != null)
            {
                foreach (TableReference row in tableRows)
                {
                    row.AsTable().GetTableInfo().BuildPropertyItems(returnList, propertyBagDefinition, row.Count(), OwnerName, 
                        specificCommitGroup ? TableBinder.ValueKind.Interactive : TableBinder.ValueKind.Plan, ref sortOrder);
                }
            }
            // Resource tables can be looked up only through a storage object definition; other
            // definitions get the record's own rows only.
            if (propertyBagDefinition is Storage.ObjectDefinition objectDefinition)
            {
                RunSpaceTableCache resourceTables = objectDefinition.GetScheduleHelper().CreateTableRunSpace(ResourceName);
                if (resourceTables.CollectEntries() != null)
                {
                    foreach (TableReference row in resourceTables.CollectEntries())
                    {
                        // A resource row that is already among the record's rows is skipped so its
                        // items are not built twice.
                        if (tableRows == null || !tableRows.Contains(row))
                        {
                            row.AsTable().GetTableInfo().BuildPropertyItems(returnList, propertyBagDefinition, row.Count(), ResourceName,
                                specificCommitGroup ? TableBinder.ValueKind.Interactive : TableBinder.ValueKind.Plan, ref sortOrder);
                        }
                    }
                }
            }
                
            return returnList;
        }

        #endregion

        #region Save

        /// <summary>
        /// Writes times in invariant round-trip form, the names, colors and unit statistics, then
        /// the state intervals and the table rows as table name plus row index. The ids, task id,
        /// entity flag and group names are not written, so ReadXml fills them from the names or
        /// from defaults.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(XmlElementName);
            XmlFormatter.WriteAttribute(writer, "StartTime", startTime.ToString("o", CultureInfo.InvariantCulture));
            XmlFormatter.WriteAttribute(writer, "EndTime", endTime.ToString("o", CultureInfo.InvariantCulture));
            XmlFormatter.WriteAttribute(writer, "LastUpdateTime", lastUpdateTime.ToString("o", CultureInfo.InvariantCulture));
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Resource", resourceName);
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "ResourceCategory", displayCategory);
            XmlFormatter.WriteColorAttribute(writer, "ResourceColor", resourceColor);
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Owner", ownerName);
            XmlFormatter.WriteColorAttribute(writer, "OwnerColor", ownerColor);
            XmlFormatter.WriteColorAttribute(writer, "OwnerBorderColor", ownerBorderColor);
            XmlFormatter.WriteIntAttributeIfChanged(writer, "CurrentUnitsOwned", currentUnitsOwned, 0);
            XmlFormatter.WriteDoubleAttribute(writer, "AverageUnitsOwned", averageUnitsOwned, 0);
            XmlFormatter.WriteDoubleAttribute(writer, "MinimumUnitsOwned", minimumUnitsOwned, 0);
            XmlFormatter.WriteDoubleAttribute(writer, "MaximumUnitsOwned", maximumUnitsOwned, 0);
            XmlFormatter.WriteDoubleAttribute(writer, "TimeWeightedCumulativeUnitsOwned", timeWeightedUnits, 0);
            // Only a non-empty state list is written; the list's own WriteXml checks for this as
            // well.
            if (stateChanges.Count > 0)
                stateChanges.WriteXml(writer);
            if (tableRows != null && tableRows.Count() != 0)
            {
                writer.WriteStartElement("TableRows");
                foreach (TableReference row in tableRows)
                {
                    writer.WriteStartElement("TableRow");
                    XmlFormatter.WriteAttributeIfNotEmpty(writer, "Table", row.AsTable().Name);
                    XmlFormatter.WriteIntAttributeIfChanged(writer, "Row", row.Count(), 0);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

            writer.WriteEndElement();

        }

        /// <summary>
        /// Returns null unless the reader is on a ResourceUsageRecord element that has Resource,
        /// Owner and StartTime. The record is rebuilt with the names used as ids, task id 0, no
        /// entity flag, shown in the Gantt and included in plan constraints. A missing EndTime
        /// leaves the record open.
        /// </summary>
        internal static ResourceUsageRecord ReadXml(XmlReader reader, IStatisticsSettings defaultModel, TableCollection modifiedProcessTables, ConversionContext smartObjIdMgr)
        {
            if (reader.Name == XmlElementName)
            {
                DateTime? readStartTime = null;
                DateTime? readEndTime = null;
                DateTime? readLastUpdateTime = null;
                string readResource = null;
                string readCategory = string.Empty;
                int readPopulationIndex = 0;
                Color? readResourceColor = Color.Empty;
                string readOwner = null;
                Color myFixedResourceColor = Color.Empty;
                Color myFixedResourceBorderColor = Color.Empty;
                int readCurrentUnits = 0;
                double readAverageUnits = 0;
                double readMinimumUnits = 0;
                double readMaximumUnits = 0;
                double readTimeWeightedUnits = 0;
                // Table rows are first collected as name and index pairs and resolved only after
                // the element has been read in full.
                var rowLabelsToAdd = new List<Tuple<string, int>>();
                var readStateChanges = new StateDetailList(defaultModel);
                if (XmlFormatter.ReadSimpleElement(reader, XmlElementName, attributes =>
                    {
                        XmlFormatter.ReadBoolAttribute(reader, "StartTime", (DateTime value) => readStartTime = value);
                        XmlFormatter.ReadBoolAttribute(reader, "EndTime", (DateTime value) => readEndTime = value);
                        XmlFormatter.ReadBoolAttribute(reader, "LastUpdateTime", (DateTime value) => readLastUpdateTime = value);
                        XmlFormatter.ReadBoolAttribute(reader, "Resource", (string value) => readResource = value);
                        XmlFormatter.ReadBoolAttribute(reader, "ResourceCategory", (string value) => readCategory = value);
                        XmlFormatter.ReadBoolAttribute(reader, "ResourcePopulationIndex", (int value) => readPopulationIndex = value);
                        XmlFormatter.ReadBoolAttribute(reader, "ResourceColor", (Color value) => readResourceColor = value);
                        XmlFormatter.ReadBoolAttribute(reader, "Owner", (string value) => readOwner = value);
                        XmlFormatter.ReadBoolAttribute(reader, "OwnerColor", (Color value) => myFixedResourceColor = value);
                        XmlFormatter.ReadBoolAttribute(reader, "OwnerBorderColor", (Color value) => myFixedResourceBorderColor = value);
                        XmlFormatter.ReadBoolAttribute(reader, "CurrentUnitsOwned", (int value) => readCurrentUnits = value);
                        XmlFormatter.ReadBoolAttribute(reader, "AverageUnitsOwned", (double value) => readAverageUnits = value);
                        XmlFormatter.ReadBoolAttribute(reader, "MinimumUnitsOwned", (double value) => readMinimumUnits = value);
                        XmlFormatter.ReadBoolAttribute(reader, "MaximumUnitsOwned", (double value) => readMaximumUnits = value);
                        XmlFormatter.ReadBoolAttribute(reader, "TimeWeightedCumulativeUnitsOwned", (double value) => readTimeWeightedUnits = value);
                    },
                    body => readStateChanges.ReadXml(body) || XmlFormatter.ReadSimpleElement(body, "TableRows", null, rows =>
                        XmlFormatter.ReadSimpleElement(rows, "TableRow", rowAttributes =>
                        {
                            string tableName = null;
                            int? rowIndex = 0;
                            XmlFormatter.ReadBoolAttribute(rows, "Table", (string value) => tableName = value);
                            XmlFormatter.ReadBoolAttribute(rows, "Row", (int value) => rowIndex = value);
                            // A row without a Table attribute is skipped.
                            if (tableName != null && rowIndex != null)
                                rowLabelsToAdd.Add(new Tuple<string, int>(tableName, rowIndex.Value));
                        }, null)))
                    && readResource != null && readOwner != null && readStartTime != null)
                {
                    // Older saves may lack a border color; the owner color is used in its place.
                    if (myFixedResourceBorderColor == Color.Empty)
                        myFixedResourceBorderColor = myFixedResourceColor;
                    // The object initializer sets the unit count and running sum after the
                    // constructor has run, because the constructor has no parameters for them.
                    var result = new ResourceUsageRecord(readResource, readResource, readCategory, readOwner, readOwner, 0, false, true,
                        readStartTime.Value, readEndTime ?? DateTime.MaxValue,
                        myFixedResourceColor, myFixedResourceBorderColor, null,
                        readAverageUnits, readMaximumUnits, readMinimumUnits,
                        defaultModel, null, null, null, null,
                true /* always include usage statistics from resource leftovers at end */,
                smartObjIdMgr)
                    {
                        currentUnitsOwned = readCurrentUnits,
                        timeWeightedUnits = readTimeWeightedUnits
                    };
                    // Without a saved LastUpdateTime the field keeps its default.
                    if (readLastUpdateTime != null)
                        result.lastUpdateTime = readLastUpdateTime.Value;
                    if (readResourceColor != null)
                        result.resourceColor = readResourceColor.Value;
                
                    // Entries are copied into the record's own list, which the constructor created
                    // with the same default model.
                    foreach (var detail in readStateChanges)
                    {
                        result.stateChanges.Add(detail);
                    }

                    var labels = new List<TableReference>();
                    foreach (var element in rowLabelsToAdd)
                    {
                        var labelWithoutIndex = element.Item1;
                        var rowIndex = element.Item2;
                        // Without a table collection, rows are kept by name. With one, each name
                        // is looked up and rows of tables not found are dropped.
                        if (modifiedProcessTables == null)
                        {
                            labels.Add(new TableReference(labelWithoutIndex, rowIndex));
                        }
                        else
                        {
                            var table = modifiedProcessTables.FindTable(labelWithoutIndex);
                            if (table != null)
                            {
                                labels.Add(new TableReference(table, rowIndex));
                            }
                        }
                    }
                    // tableRows stays null rather than becoming an empty array when no rows
                    // resolved.
                    if (labels.Count > 0)
                        result.tableRows = labels.ToArray();
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Binary layout: the 257 marker, the three times, the ids and names with colors as ARGB,
        /// the unit statistics and the flags, then optional strings each as a bool flag and value,
        /// the state list, a second 257 marker with the table rows, and the expression results. A
        /// reader must follow this exact order. BinaryWriter.Write(string) throws on null, so the
        /// strings written without a check must be set.
        /// </summary>
        internal void WriteBinary(BinaryWriter bin, ExpressionPickupLog logExprColConfig)
        {
            bin.Write(257);
            bin.Write(startTime.ToBinary());
            bin.Write(endTime.ToBinary());
            bin.Write(lastUpdateTime.ToBinary());
            bin.Write(resourceId);
            bin.Write(resourceName);
            bin.Write(displayCategory);
            bin.Write(resourceColor.ToArgb());
            bin.Write(taskId);
            bin.Write(ownerId);
            bin.Write(ownerName);
            bin.Write(ownerColor.ToArgb());
            bin.Write(ownerBorderColor.ToArgb());
            bin.Write(currentUnitsOwned);
            bin.Write(averageUnitsOwned);
            bin.Write(minimumUnitsOwned);
            bin.Write(maximumUnitsOwned);
            bin.Write(timeWeightedUnits);
            bin.Write(hasEntity);
            bin.Write(showOwnerInGantt);
            bin.Write(includeInPlanResourceConstraints);
            // IsNullOrWhiteSpace means an empty or whitespace-only name is written as absent.
            if (string.IsNullOrWhiteSpace(resourceList))
            {
                bin.Write(false);
            }
            else
            {
                bin.Write(true);
                bin.Write(resourceList);
            }
            if (string.IsNullOrWhiteSpace(nodeList))
            {
                bin.Write(false);
            }
            else
            {
                bin.Write(true);
                bin.Write(nodeList);
            }
            if (string.IsNullOrWhiteSpace(routingGroup))
            {
                bin.Write(false);
            }
            else
            {
                bin.Write(true);
                bin.Write(routingGroup);
            }
            if (string.IsNullOrWhiteSpace(seizeLocation))
            {
                bin.Write(false);
            }
            else
            {
                bin.Write(true);
                bin.Write(seizeLocation);
            }
            if (string.IsNullOrWhiteSpace(ownerItemText))
            {
                bin.Write(false);
            }
            else
            {
                bin.Write(true);
                bin.Write(ownerItemText);
            }
            // A missing state list is still written with the same header and a zero count, so the
            // layout stays fixed.
            if (stateChanges == null)
                StateDetailList.WriteEmpty(bin);
            else
                stateChanges.WriteBinary(bin);

            bin.Write(257);
            // An empty or missing row set is written as a zero count.
            if (tableRows == null || tableRows.Length == 0)
                bin.Write(0);
            else
            {
                bin.Write(tableRows.Length);
                foreach (TableReference row in tableRows)
                {
                    // Each row is written as its name, or empty text when it has none, followed by
                    // its row index.
                    bin.Write(row.AsName() ?? string.Empty);
                    bin.Write(row.Count());
                }
            }
            // Results are written against logExprColConfig, which the caller must supply.
            expressionValues.WriteResults(bin, logExprColConfig);
        }

        /// <summary>
        /// Returns a shallow MemberwiseClone with new times. The state list, the expression store
        /// and the tableRows array are shared with the original, so changes to them show up in both
        /// records.
        /// </summary>
        public ResourceUsageRecord WithStartEndTime(DateTime myStartTime, DateTime myEndTime)
        {
            ResourceUsageRecord usageRecord = (ResourceUsageRecord)this.MemberwiseClone();
            usageRecord.startTime = myStartTime;
            usageRecord.endTime = myEndTime;
            return usageRecord;
        }

        #endregion

        [Browsable(false)]
        public LogExpressionResultStore<ResourceLogExpression, ExpressionPickupLog> ExpressionValues
        {
            get { return expressionValues; }
        }

        #region IResourceUsageRecord implementation

        /// <summary>
        /// Finds the column by case-insensitive name among the animation settings of the linked
        /// log's resource source. It throws when the name is null or no column matches, and it
        /// needs SetTimeOrigin to have been called. HasEndTime is passed along with the lookup.
        /// </summary>
        object IResourceUsageRecord.GetCustomColumnValue(string columnName)
        {
            if (columnName == null)
                throw new ArgumentNullException(nameof(columnName));
            ResourceLogExpression column = usageLog.GetResourceSource().GetObjectDefinition().getAnimationSettings().Find(p => string.Compare(p.GetExpressionName(), columnName, true) == 0);
            if (column == null)
                throw new ArgumentException("Custom column not found", nameof(columnName));
            return expressionValues.GetResultValue(column, null, HasEndTime);
        }

        /// <summary>
        /// Same result lookup as the custom column, with the caller's model.
        /// </summary>
        public object GetExpressionValue(ResourceLogExpression t, IStatisticsSettings model)
        {
            return expressionValues.GetResultValue(t, model, HasEndTime);
        }
        #endregion

        #region IRuntimeLogRecord implementation
        /// <summary>
        /// Same lookup as GetCustomColumnValue, except that an unknown name returns null instead of
        /// throwing.
        /// </summary>
        object IRuntimeLogRecord.GetLogExpressionValue(string logExpressionName)
        {
            if (logExpressionName == null)
                throw new ArgumentNullException("columnName");
            ResourceLogExpression column = usageLog.GetResourceSource().GetObjectDefinition().getAnimationSettings().Find(p => string.Compare(p.GetExpressionName(), logExpressionName, true) == 0);
            if (column == null)
                return null;
            return expressionValues.GetResultValue(column, null, HasEndTime);
        }

        #endregion

        /// <summary>
        /// Lazy iterator that yields, for each table row and each target of that table's model, the
        /// binding hub's result for the row index. It yields nothing when tableRows is null.
        /// </summary>
        public IEnumerable<TargetResult> EnumerateLogExpressions()
        {
            if (tableRows != null)
            {
                foreach (var row in tableRows)
                {
                    foreach (var target in row.AsTable().GetModel().GetTargets())
                    {
                        yield return row.AsTable().GetBindingHub().GetResult(row.Count(), target);
                    }
                }
            }
        }

        /// <summary>
        /// True when any of the record's rows points at nodeDefinition. The table's model must be
        /// initialized and the row index must be within the table's rows; the row itself is
        /// compared by reference.
        /// </summary>
        public bool ReferencesObject(Bindings.TableRow nodeDefinition)
        {
            if (tableRows != null)
            {
                foreach (TableReference node in tableRows)
                {
                    if (node.AsTable() != null && node.AsTable().GetModel().IsInitialized() &&
                        node.Count() < node.AsTable().GetTableInfo().Rows.Count &&
                        node.AsTable().GetTableInfo().Rows[node.Count()] == nodeDefinition)
                        return true;
                }
            }
            return false;
        }


        /// <summary>
        /// The text of a property of the resource object (a reference to a property of the
        /// object that contains it is followed); null when the object has no such property.
        /// </summary>
        private static string GetResourcePropertyText(ObjectRunSpace resource, string propertyName)
        {
            PropertyInstance property = (resource.ElementDefinition as IExportContext2)?.PropertyValues?.FindProperty(propertyName, true);
            // The expression text is read in the parent run space of the resource.
            return property?.GetExpressionText(null, resource.ParentRunSpace);
        }

        /// <summary>
        /// A boolean property's text: "False" (any case) or a zero number is false, "True" or any
        /// other number true; empty or other text gives the default.
        /// </summary>
        private static bool IsTrueText(string text, bool defaultValue)
        {
            if (string.IsNullOrWhiteSpace(text))
                return defaultValue;
            // Text is trimmed before parsing, so " True " gives true. The number parse uses the
            // invariant culture: "0" gives false, "2.5" gives true, and text such as "yes" gives
            // the default.
            if (bool.TryParse(text.Trim(), out bool flag))
                return flag;
            if (double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                return number != 0.0;
            return defaultValue;
        }

        #region IGridObject implementation
        public string GetGridObjectClassName()
        {
            // The format string receives the owner name first and the resource name second.
            return string.Format(ResourceStrings.ResourceUsageRecord_InstanceNameFormat, OwnerName, ResourceName);
        }

        public string GetGridObjectDescription()
        {
            return ResourceStrings.ResourceUsageRecord_ClassDescription;
        }

        /// <summary>
        /// Returns no instance name, so the class name built above is the grid's only label for the
        /// record.
        /// </summary>
        public string GetGridObjectInstanceName()
        {
            return null;
        }
        #endregion
    }
}
