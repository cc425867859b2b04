/*
 * Records one interval during which a simulated entity waits on a constraint: which entity, where,
 * which constraint item and type, from when to when, and expression values captured at start and
 * end. A record is built either from live run objects when the wait begins, or from plain values
 * by CopyWithStartTime and ReadXml. An open record keeps DateTime.MaxValue as its end until
 * TrySetEndTime closes it, and SetTimeOrigin attaches the owning log that the hour offsets and
 * by-name expression lookup read.
 */
using Dorvetec.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GalteZa;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Xml;
using Xml;
using Dorvetec.Containers;
using Allocation;
using ComponentExtensions;
using Descriptors;
using Experimentation;
using Localization;
using LogExpressions;
using ModelElements;
using Nodes;
using Properties2;
using PropertyGrid;
using Storage;
using Support;
using Tables;
using UnitType = Dorvetec.DorvetecEnums.UnitType;
using StringExtensions = Support.StringExtensions;
using ConstraintType = Dorvetec.DorvetecEnums.ConstraintType;

namespace Recording
{
    class ConstraintRecord : IConstraintRecord, IRuntimeLogRecord, IEntityNamed, IExpressionEvaluator<ConstraintExpression>, ITimeSpan<ConstraintRecord>
    {
        
        readonly string m_constrainedEntityId;
        readonly string m_constrainedEntityName;

        readonly int m_taskId;

        readonly string m_locationName;
        readonly string m_stationName;
        readonly string m_constraintType;
        readonly string m_constraintItemId;
        readonly string m_constraintItem;
        readonly string m_constraintDescription;
        /// <summary>
        /// Only these two fields change after construction, through TrySetEndTime or on a
        /// WithStartEndTime copy; DateTime.MaxValue in m_endTime marks a record that has not ended.
        /// </summary>
        DateTime m_startTime;
        DateTime m_endTime;
        readonly bool m_showEntityInGantt;
        /// <summary>
        /// Table references that getColorFor tries in order before other color sources; filled from
        /// the entity by the live constructor, cloned by CopyWithStartTime, otherwise null.
        /// </summary>
        internal TableReference[] colorRules;
        readonly Color m_color;
        /// <summary>
        /// Null until SetTimeOrigin runs; the offset properties then return 0, and
        /// GetLogExpressionValue needs it set.
        /// </summary>
        ConstraintLog m_constraintLog;

        /// <summary>
        /// Builds an open record from live run objects at the start of a wait; the entity's element
        /// definition must be a VolumeElement, as its tertiary source is read without a null check.
        /// </summary>
        public ConstraintRecord(TravelingEntity entity, int taskId,
            ObjectRunSpace location,
            string stationNodeName,
            string constraintType,
            string constraintItemId,
            string constraintItem,
            string constraintDescription,
            DateTime startTime,
            ConstraintExpressionList logExpressions,
            ConversionContext context)
        {
            m_constrainedEntityId = StringExtensions.ApplyTransform(entity.HierarchicalName, context);
            m_constrainedEntityName = StringExtensions.ApplyTransform(((ElementRunSpace)entity).GetDisplayPath(), context);
            m_taskId = taskId;
            m_locationName = StringExtensions.ApplyTransform(((ElementRunSpace)location).GetDisplayPath(), context);
            // For the root location the definition's name replaces the display path, and that name
            // is not passed through ApplyTransform.
            if (((ElementRunSpace)location).IsRoot())
            {
                m_locationName = location.ElementDefinition.Definition.Name;
            }
            m_stationName = StringExtensions.ApplyTransform(stationNodeName, context);
            m_constraintType = StringExtensions.ApplyTransform(constraintType, context);
            m_constraintItemId = StringExtensions.ApplyTransform(constraintItemId, context);
            m_constraintItem = StringExtensions.ApplyTransform(constraintItem, context);
            m_constraintDescription = StringExtensions.ApplyTransform(constraintDescription, context);

            m_startTime = startTime;
            m_endTime = DateTime.MaxValue;

            VolumeElement entityElement = entity.ElementDefinition as VolumeElement;
            // The entity is shown in Gantt views only when its tertiary source evaluates above
            // zero for this location and entity; zero or negative hides it.
            m_showEntityInGantt = entityElement.GetTertiarySource().Evaluate(new ExecutionTraceContext(location, entity), location) > 0d;
            // colorRules must be set before getColorFor runs, since that method reads it first;
            // m_constrainedEntityName, its last fallback, is already set above.
            colorRules = entity.tableRowReferences.CollectEntries();
            m_color = getColorFor(entity, location);

            // Start values are evaluated now, against the site objects run space of the location's
            // run context, so AtStart results reflect state when the wait begins.
            m_derivedStartColumns.EvaluateAll(LogExpressionEvaluationType.AtStart, logExpressions, (ObjectRunSpace)((ElementRunSpace)location).GetRunContext().SiteObjectsRunSpace(), entity, null, null, null);
        }

        /// <summary>
        /// Builds a record from already known values, as CopyWithStartTime and ReadXml do; nothing
        /// is evaluated, colorRules stays null, and DateTime.MaxValue as endTime leaves the record
        /// open.
        /// </summary>
        public ConstraintRecord(string constrainedEntityId,
            string constrainedEntityName,
            int taskId,
            string locationName,
            string stationName,
            string constraintType,
            string constraintItemId,
            string constraintItem,
            string constraintDescription,
            DateTime startTime,
            DateTime endTime,
            bool showEntityInGantt,
            ConversionContext context,
            Color? color = null)
        {
            m_constrainedEntityId = StringExtensions.ApplyTransform(constrainedEntityId, context);
            m_constrainedEntityName = StringExtensions.ApplyTransform(constrainedEntityName, context);
            m_taskId = taskId;
            m_locationName = StringExtensions.ApplyTransform(locationName, context);
            m_stationName = StringExtensions.ApplyTransform(stationName, context);
            m_constraintType = StringExtensions.ApplyTransform(constraintType, context);
            m_constraintItemId = StringExtensions.ApplyTransform(constraintItemId, context);
            m_constraintItem = StringExtensions.ApplyTransform(constraintItem, context);
            m_constraintDescription = StringExtensions.ApplyTransform(constraintDescription, context);
            m_startTime = startTime;
            m_endTime = endTime;
            m_showEntityInGantt = showEntityInGantt;
            if (color.HasValue)
            {
                m_color = color.Value;
            }
        }

        /// <summary>
        /// Returns an open copy starting at startTime that keeps identity, task, color and Gantt
        /// flag; colorRules gets a new shallow-cloned array, while captured expression results and
        /// the log reference are not carried over.
        /// </summary>
        internal ConstraintRecord CopyWithStartTime(DateTime startTime, ConversionContext context)
        {
            return new ConstraintRecord(m_constrainedEntityId, m_constrainedEntityName, m_taskId, m_locationName, m_stationName, m_constraintType, m_constraintItemId, m_constraintItem, m_constraintDescription, startTime, DateTime.MaxValue, m_showEntityInGantt, context, m_color)
            {
                colorRules = colorRules == null ? null : colorRules.Clone() as TableReference[]
            };
        }

        #region "StartTime and EndTime" 
        /// <summary>
        /// As a field initializer it exists before the live constructor's body uses it; it holds
        /// the AtStart results from that constructor and the AtEnd results from TrySetEndTime.
        /// </summary>
        readonly LogExpressionResultStore<ConstraintExpression, ConstraintExpressionList> m_derivedStartColumns = new LogExpressionResultStore<ConstraintExpression, ConstraintExpressionList>();

        /// <summary>
        /// Ends the record at the given time and evaluates the logged expressions for the end.
        /// </summary>
        /// <returns>false if the end time equals the start time, true otherwise</returns>
        public bool TrySetEndTime(DateTime currentTime, ConstraintExpressionList logExpressions, ObjectRunSpace locationFacilityObject, ObjectRunSpace constrainedEntity)
        {
            // Only an exactly zero-length interval is refused: the record stays open with no end
            // values, and ConstraintRecordRegistry.EndRecord then drops it from the log. An end
            // earlier than the start is accepted and gives a negative WaitTime.
            if (m_startTime == currentTime)
            {
                return false;
            }
            else
            {
                m_endTime = currentTime;
                m_derivedStartColumns.EvaluateAll(LogExpressionEvaluationType.AtEnd, logExpressions, (ObjectRunSpace)((ElementRunSpace)locationFacilityObject).GetRunContext().SiteObjectsRunSpace(), constrainedEntity, null, null, null);
                return true;
            }
        }

        /// <summary>
        /// Attaches the owning log, whose run start time anchors StartTimeOffset and EndTimeOffset
        /// and whose run context supplies the expressions searched by GetLogExpressionValue.
        /// </summary>
        internal void SetTimeOrigin(ConstraintLog constraintLog)
        {
            m_constraintLog = constraintLog;
        }

        #endregion

        #region "Public Properties"
        [DisplayName("Entity Id")]
        [Obfuscation(Exclude = true)]
        public string ConstrainedEntityId => m_constrainedEntityId;
        [DisplayName("Entity")]
        [Obfuscation(Exclude = true)]
        public string EntityName => m_constrainedEntityName;
        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public string ConstrainedEntityName => m_constrainedEntityName;
        [DisplayName("Task Id")]
        [Obfuscation(Exclude = true)]
        public int TaskId => m_taskId;
        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public bool ShowEntityInGantt => m_showEntityInGantt;
        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public Color ConstrainedEntityColor => m_color;
        [DisplayName("Facility Location")]
        [Obfuscation(Exclude = true)]
        public string FacilityLocationName => m_locationName;
        /// <summary>
        /// Shows "[None]" when the stored station name is null; WriteBinary writes an empty string
        /// in that case.
        /// </summary>
        [DisplayName("Station")]
        [Obfuscation(Exclude = true)]
        public string StationName => m_stationName ?? "[None]";
        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public ConstraintType ConstraintType
        {
            // Parses the stored type text with whitespace removed, so "A B" is tried as "AB"; the
            // match is case-sensitive, numeric text parses as that enum value, and anything
            // unmatched gives ConstraintType.None.
            get
            {
                ConstraintType tmp;
                if (Enum.TryParse<ConstraintType>(StringExtensions.RemoveWhitespace(m_constraintType), out tmp))
                {
                    return tmp;
                }
                return ConstraintType.None;
            }
        }
        [DisplayName("Constraint Type")]
        [Obfuscation(Exclude = true)]
        public string ConstraintTypeString => m_constraintType;
        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public string ConstraintTypeId => ConstraintTypeString;
        [DisplayName("Constraint Item Id")]
        [Obfuscation(Exclude = true)]
        public string ConstraintItemId => m_constraintItemId;
        [DisplayName("Constraint Item")]
        [Obfuscation(Exclude = true)]
        public string ConstraintItem => m_constraintItem;
        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public Color ConstraintItemColor => ResourceUsageRecord.ColorFromName(m_constraintItem);
        [DisplayName("Constraint Description")]
        [Obfuscation(Exclude = true)]
        public string ConstraintDescription => m_constraintDescription;
        [DisplayName("Start Time")]
        [Obfuscation(Exclude = true)]
        public DateTime StartTimeDisplay => m_startTime;
        [DisplayName("End Time")]
        [Comparer(typeof(EndTimeComparer), null)]
        [Obfuscation(Exclude = true)]
        public DateTime? EndTimeDisplay => m_endTime == DateTime.MaxValue ? (DateTime?)null : m_endTime;
        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public DateTime StartTime => m_startTime;
        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public DateTime EndTime => m_endTime;
        [Browsable(false)]
        public bool HasEnded
        {
            get => m_endTime != DateTime.MaxValue;
        }
        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public TimeSpan WaitTime => m_endTime - m_startTime;
        [ColumnOptions(Visible = false)]
        [Obfuscation(Exclude = true)]
        public double StartTimeOffset => m_constraintLog == null || m_constraintLog.GetRunStartTime() == DateTime.MinValue ? 0 : (m_startTime - m_constraintLog.GetRunStartTime()).TotalHours;
        [ColumnOptions(Visible = false)]
        [Obfuscation(Exclude = true)]
        public double EndTimeOffset => m_constraintLog == null || m_constraintLog.GetRunStartTime() == DateTime.MinValue ? 0 : (m_endTime - m_constraintLog.GetRunStartTime()).TotalHours;

        /// <summary>
        /// Treats the raw hour span as base time units and converts it to the time unit chosen in
        /// settings; null settings leave it in hours, and settings.UnitConversions must be
        /// ICurrencyAware, since it is cast directly.
        /// </summary>
        public double GetDurationHours(IStatisticsSettings settings)
        {
            var val = (m_endTime - m_startTime).TotalHours;
            if(settings != null)
            {
                return UnitConversions.FromBaseUnits(UnitType.Time, settings.GetUnitsFor(UnitType.Time), (ICurrencyAware)settings.UnitConversions, val);
            }
            return val;
        }

        /// <summary>
        /// Picks the entity color by priority: the first non-empty row color from colorRules for
        /// this location, then the first non-empty color from a ColorProperty on the root property
        /// group whose value is an IPartColorSource, and last a color derived from the entity's
        /// display name.
        /// </summary>
        private Color getColorFor(ObjectRunSpace entity, ObjectRunSpace locationFacilityObject)
        {
            if (colorRules != null)
            {
                foreach (var tableRef in colorRules)
                {
                    // Each table is asked for a row color with the reference's Count() and the
                    // location; an empty color falls through to the next reference.
                    var color = tableRef.AsTable().GetRowColor(tableRef.Count(), locationFacilityObject);
                    if (!color.IsEmpty)
                    {
                        return color;
                    }
                }
            }
            var exportContext = entity.ElementDefinition as IExportContext2;
            foreach (PropertyDefinition property in (exportContext.Definition as ObjectDefinition).GetRootPropertyGroup().GetPropertyList())
            {
                if (property is ColorProperty colorProperty && exportContext.PropertyValues[colorProperty.PropertyIndex] is IPartColorSource colorSource)
                {
                    var col = colorSource.GetColor(null, entity);
                    if (!col.IsEmpty)
                    {
                        return col;
                    }
                }
            }
            return ResourceUsageRecord.ColorFromName(m_constrainedEntityName);
        }

        [Browsable(false)]
        public LogExpressionResultStore<ConstraintExpression, ConstraintExpressionList> Expressions => m_derivedStartColumns;

        public object GetExpressionValue(ConstraintExpression expression, IStatisticsSettings settings)
        {
            // The record's HasEnded state travels with the expression and settings;
            // GetLogExpressionValue below makes the same call with null settings.
            return m_derivedStartColumns.GetResultValue(expression, settings, HasEnded);
        }

        /// <summary>
        /// Finds the expression whose name matches columnName, ignoring case under the current
        /// culture, in the expression store of the owning log's object definition, so SetTimeOrigin
        /// must have run; a null name throws and an unmatched name returns null.
        /// </summary>
        object IRuntimeLogRecord.GetLogExpressionValue(string columnName)
        {
            if (columnName == null)
            {
                throw new ArgumentNullException(nameof(columnName));
            }
            var expression = m_constraintLog.GetRunContext().GetObjectDefinition().getExpressionStore().Find(o => string.Compare(o.GetExpressionName(), columnName, ignoreCase: true) == 0);
            if (expression == null)
            {
                return null;
            }

            return m_derivedStartColumns.GetResultValue(expression, null, HasEnded);
        }

        #endregion

        #region "Load / Save Stuff"

        /// <summary>
        /// StartTime is always written and EndTime only once the record has ended, both in the
        /// invariant round-trip "o" format. Ids, task id, Gantt flag and expression results are not
        /// written, so ReadXml cannot restore them.
        /// </summary>
        internal void WriteXml(XmlWriter w)
        {
            w.WriteStartElement(m_loadSaveId);
            {
                //Displayed Stuff
                XmlFormatter.WriteAttribute(w, "StartTime", m_startTime.ToString("o", CultureInfo.InvariantCulture));
                if (m_endTime != DateTime.MaxValue)
                {
                    XmlFormatter.WriteAttribute(w, "EndTime", m_endTime.ToString("o", CultureInfo.InvariantCulture));
                }

                //Others
                XmlFormatter.WriteAttributeIfNotEmpty(w, "ConstrainedEntity", m_constrainedEntityName);
                XmlFormatter.WriteAttributeIfNotEmpty(w, "FacilityLocation", m_locationName);
                XmlFormatter.WriteAttributeIfNotEmpty(w, "Station", m_stationName);
                XmlFormatter.WriteAttributeIfNotEmpty(w, "ConstraintType", m_constraintType);
                XmlFormatter.WriteAttributeIfNotEmpty(w, "ConstraintItem", m_constraintItem);
                XmlFormatter.WriteAttributeIfNotEmpty(w, "ConstraintDescription", m_constraintDescription);

                XmlFormatter.WriteColorAttribute(w, "ConstrainedEntityColor", m_color);
            }
            w.WriteEndElement();
        }

        const string m_loadSaveId = "ConstraintRecord";
        internal static ConstraintRecord ReadXml(XmlReader reader, ConversionContext context)
        {
            if (reader.Name == m_loadSaveId)
            {
                DateTime? startTime = null;
                DateTime? endTime = null;
                string constrainedEntityName = null, locationName = null, stationName = null, constraintType = null, constraintItem = null, constraintDescription = null;
                Color? constrainedEntityColor = null;
                if (XmlFormatter.ReadSimpleElement(reader, m_loadSaveId, (XmlReader r) =>
                    {
                        XmlFormatter.ReadBoolAttribute(reader, "StartTime", (DateTime v) => startTime = v);
                        XmlFormatter.ReadBoolAttribute(reader, "EndTime", (DateTime v) => endTime = v);
                        XmlFormatter.ReadBoolAttribute(reader, "ConstrainedEntity", (string v) => constrainedEntityName = v);
                        XmlFormatter.ReadBoolAttribute(reader, "FacilityLocation", (string v) => locationName = v);
                        XmlFormatter.ReadBoolAttribute(reader, "Station", (string v) => stationName = v);
                        XmlFormatter.ReadBoolAttribute(reader, "ConstraintType", (string v) => constraintType = v);
                        XmlFormatter.ReadBoolAttribute(reader, "ConstraintItem", (string v) => constraintItem = v);
                        XmlFormatter.ReadBoolAttribute(reader, "ConstraintDescription", (string v) => constraintDescription = v);
                        XmlFormatter.ReadBoolAttribute(reader, "ConstrainedEntityColor", (Color v) => constrainedEntityColor = v);
                    }, null))
                {
                    // A record is built only if the element read succeeded and entity, item,
                    // location, type and start time were all present; station, description, end
                    // time and color may be missing.
                    if (constrainedEntityName != null && constraintItem != null && locationName != null && constraintType != null && startTime is DateTime st)
                    {
                        // The entity name doubles as the id and the item as the item id, task id
                        // becomes 0, Gantt display is on, and a missing EndTime reopens the record
                        // with DateTime.MaxValue.
                        return new ConstraintRecord(constrainedEntityName, constrainedEntityName, 0, locationName, stationName, constraintType, constraintItem, constraintItem, constraintDescription, st, endTime ?? DateTime.MaxValue, true, context, constrainedEntityColor);
                    }
                }
            }
            return null;
        }

        internal void WriteBinary(BinaryWriter w, ConstraintExpressionList logExpressions)
        {
            // Fixed field order after the leading int: start and end as DateTime.ToBinary longs,
            // strings, task id, color as an ARGB int, the Gantt flag, then expression results; a
            // reader must follow it field by field.
            w.Write(257);
            w.Write(m_startTime.ToBinary());
            // An open record writes DateTime.MaxValue here rather than leaving the end out as
            // WriteXml does.
            w.Write(m_endTime.ToBinary());
            w.Write(m_constrainedEntityId); //string
            w.Write(m_constrainedEntityName); //string
            w.Write(m_taskId); //int
            w.Write(m_locationName); //string
            // Null station and description become empty strings; the other strings must not be
            // null, as BinaryWriter.Write(string) throws ArgumentNullException on null.
            w.Write(m_stationName ?? String.Empty); //string
            w.Write(m_constraintType); //string
            w.Write(m_constraintItemId); //string
            w.Write(m_constraintItem); //string
            w.Write(m_constraintDescription ?? String.Empty); //string
            w.Write(m_color.ToArgb()); //Color, stored as int
            w.Write(m_showEntityInGantt); //bool
            m_derivedStartColumns.WriteResults(w, logExpressions);
        }

        #endregion

        /// <summary>
        /// Shallow copy through MemberwiseClone with new times: unlike CopyWithStartTime, it shares
        /// the original's colorRules array, expression store and log reference, so results stored
        /// through either record show in both.
        /// </summary>
        public ConstraintRecord WithStartEndTime(DateTime startTime, DateTime endTime)
        {
            var copy = (ConstraintRecord)MemberwiseClone();
            copy.m_startTime = startTime;
            copy.m_endTime = endTime;
            return copy;
        }

        /// <summary>
        /// Orders records by raw EndTime, so open ones come last; both arguments must be non-null
        /// ConstraintRecord instances.
        /// </summary>
        public class EndTimeComparer : System.Collections.IComparer
        {
            public int Compare(object x, object y)
            {
                var first = x as ConstraintRecord;
                var second = y as ConstraintRecord;
                return first.EndTime.CompareTo(second.EndTime);
            }
        }
    }
}
