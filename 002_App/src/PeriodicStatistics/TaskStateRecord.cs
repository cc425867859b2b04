/*
 * Represents one stretch of time a task spent in a named state, holding the task id, entity id and
 * name, start and end times, and per-record expression results. An end time of DateTime.MaxValue
 * means the state is still open: HasEnded, DisplayableEndTime and WriteXml test for it, while
 * TrySetEndTime, Finish and ClearEndTime set or reset it. Expression results are evaluated when a
 * record is built from a running entity and again on Finish, and they are read back by column name
 * through the owner's model. Records are saved as XML attributes or in a binary layout, and can be
 * copied with new times.
 */
using Allocation;
using LogExpressions;
using PropertyGrid;
using GalteZa;
using Storage;
using Xml;
using System;
using System.IO;
using System.Xml;
using Dorvetec.Utils;
using Dorvetec.DorvetecEnums;
using System.ComponentModel;
using System.Globalization;

namespace PeriodicStatistics
{
    internal class TaskStateRecord : ITaskStateRecord, IRuntimeLogRecord, IExpressionEvaluator<IExpressionColumn>, ITimeSpan<TaskStateRecord>
    {
        private readonly int _taskId;
        /// <summary>
        /// Copies made by WithStartEndTime share this store, because MemberwiseClone copies the
        /// reference.
        /// </summary>
        private readonly LogExpressionResultStore<IExpressionColumn, MapHeaderBlock> _expressionValues = new LogExpressionResultStore<IExpressionColumn, MapHeaderBlock>();
        private readonly string _entityId;
        private readonly string _entityName;

        // not readonly because we have to overwrite it with
        // a value from a different class to save memory
        private string _stateName;

        private DateTime _startTime;
        /// <summary>
        /// MaxValue marks the state as not yet ended.
        /// </summary>
        private DateTime _endTime = DateTime.MaxValue;
        /// <summary>
        /// The earlier record passed to the first constructor and exposed as Parent; the other
        /// constructors leave it null.
        /// </summary>
        private TaskStateRecord _prior;
        /// <summary>
        /// Set through SetOwner. While it is null, both offset properties return 0.
        /// </summary>
        private GridColumnBlock _owner;

        private const string TaskStateRecordElement = "TaskStateRecord";

        public TaskStateRecord(int taskId, string stateName, string entityID, string entityName, DateTime startTime, TaskStateRecord prior, ComponentExtensions.ConversionContext context)
        {
            _taskId = taskId;
            // Strings pass through ApplyTransform with the conversion context. A null entity id or
            // name becomes an empty string first, but the state name is passed as given.
            _stateName = Support.StringExtensions.ApplyTransform(stateName, context);
            _entityId = Support.StringExtensions.ApplyTransform(entityID ?? string.Empty, context);
            _entityName = Support.StringExtensions.ApplyTransform(entityName ?? string.Empty, context);
            _startTime = startTime;
            _prior = prior;
        }

        public TaskStateRecord(int taskId, string stateName, string entityID, string entityName, DateTime startTime, DateTime endTime, ComponentExtensions.ConversionContext context)
        {
            _taskId = taskId;
            _stateName = Support.StringExtensions.ApplyTransform(stateName, context);
            _entityId = Support.StringExtensions.ApplyTransform(entityID ?? string.Empty, context);
            _entityName = Support.StringExtensions.ApplyTransform(entityName ?? string.Empty, context);
            _startTime = startTime;
            _endTime = endTime;
            _prior = null;
        }

        /// <summary>
        /// Entity id and name come from HierarchicalName and the display path, and both are null
        /// for a null entity. A non-null entity must be an ElementRunSpace, or the cast throws. The
        /// TaskStarted expressions are evaluated once the fields are set.
        /// </summary>
        internal TaskStateRecord(int taskId, string stateName, ObjectRunSpace entity, DateTime startTime, MapHeaderBlock state, ObjectRunSpace user_data, TaskStateRecord prior, ComponentExtensions.ConversionContext context) :
            this(taskId, stateName, entity?.HierarchicalName, ((ElementRunSpace)entity)?.GetDisplayPath(), startTime, prior, context)
        {
            _expressionValues.EvaluateAll(LogExpressionEvaluationType.TaskStarted, state, user_data, entity, null);
        }

        internal TaskStateRecord CloneWithStartTime(DateTime startTime)
        {
            // The copy keeps the identity fields but gets the new start time. It is open, has an
            // empty result store and no prior, and its strings pass through ApplyTransform with a
            // null context.
            return new TaskStateRecord(_taskId, _stateName, _entityId, _entityName, startTime, DateTime.MaxValue, null);
        }

        internal void SetOwner(GridColumnBlock log)
        {
            _owner = log;
        }

        internal bool TrySetEndTime(DateTime endTime)
        {
            // A zero-length span is rejected: an end time equal to the start leaves the record
            // unchanged and returns false. Any other value is stored, including one earlier than
            // the start.
            if (_startTime == endTime)
                return false;
            else
                _endTime = endTime;
            return true;
        }

        [DisplayName("Task Id"), System.Reflection.Obfuscation(Exclude = true)]
        public int TaskId
        {
            get { return _taskId; }
        }

        [DisplayName("State"), System.Reflection.Obfuscation(Exclude = true)]
        public string StateName
        {
            get { return _stateName; }
        }

        [DisplayName("Entity Id"), System.Reflection.Obfuscation(Exclude = true)]
        public string EntityId
        {
            get { return _entityId; }
        }

        [DisplayName("Entity"), System.Reflection.Obfuscation(Exclude = true)]
        public string EntityName
        {
            get { return _entityName; }
        }

        [DisplayName("Start Time"), System.Reflection.Obfuscation(Exclude = true)]
        public DateTime StartTime
        {
            get { return _startTime; }
        }

        [DisplayName("End Time"), System.Reflection.Obfuscation(Exclude = true)]
        public DateTime? DisplayableEndTime
        {
            get
            {
                // Returns null for an open state, so grids show an empty cell instead of
                // DateTime.MaxValue.
                if (_endTime != DateTime.MaxValue)
                {
                    return _endTime;
                }
                return null;
            }
        }

        [System.Reflection.Obfuscation(Exclude = true), Browsable(false)]
        public DateTime EndTime
        {
            get { return _endTime; }
        }

        [Browsable(false)]
        public bool HasEnded
        {
            get { return _endTime != DateTime.MaxValue; }
        }

        [ColumnOptions(Visible = false), System.Reflection.Obfuscation(Exclude = true)]
        public double StartTimeOffset
        {
            get
            {
                // Returns 0 without an owner or when the owner reports DateTime.MinValue.
                // Otherwise it returns hours from that time; for example, a start of 08:30 against
                // 08:00 gives 0.5.
                if (_owner == null || _owner.GetLastUpdateTime() == DateTime.MinValue)
                    return 0.0;

                double valInHours = (_startTime - _owner.GetLastUpdateTime()).TotalHours;
                return valInHours;
            }
        }

        [ColumnOptions(Visible = false), System.Reflection.Obfuscation(Exclude = true)]
        public double EndTimeOffset
        {
            get
            {
                // For an open state _endTime is MaxValue, so the offset becomes a very large
                // number of hours.
                if (_owner == null || _owner.GetLastUpdateTime() == DateTime.MinValue)
                    return 0.0;

                double valInHours = (_endTime - _owner.GetLastUpdateTime()).TotalHours;
                return valInHours;
            }
        }

        #region implements ITaskStateRecord
        public double GetDurationHours(Descriptors.IStatisticsSettings model)
        {
            // Base units are hours; for example, 90 minutes gives 1.5. With settings, that value
            // is converted to the model's time unit. For an open state the span runs to
            // DateTime.MaxValue.
            var valInHours = (_endTime - _startTime).TotalHours;
            if (model != null)
            {
                return ComponentExtensions.UnitConversions.FromBaseUnits(UnitType.Time, model.GetUnitsFor(UnitType.Time), model.UnitConversions, valInHours);
            }
            return valInHours;
        }

        [Browsable(false)]
        public TaskStateRecord Parent { get { return _prior; } }

        #endregion

        #region implements IRuntimeLogRecord
        internal void Finish(DateTime endTime, MapHeaderBlock state, ObjectRunSpace entity, ObjectRunSpace sender)
        {
            // The end time is stored before the TaskCompleted expressions are evaluated.
            _endTime = endTime;
            _expressionValues.EvaluateAll(LogExpressionEvaluationType.TaskCompleted, state, entity, sender, null);
        }

        internal void ClearEndTime()
        {
            // Reopens the state, so HasEnded becomes false and no end time is shown.
            _endTime = DateTime.MaxValue;
        }

        internal void SetStateName(string newState)
        {
            // Assigns the name directly, without the ApplyTransform step the constructors use.
            _stateName = newState;
        }

        [Browsable(false)]
        public LogExpressionResultStore<IExpressionColumn, MapHeaderBlock> ExpressionValues { get { return _expressionValues; } }

        public object GetExpressionValue(IExpressionColumn expression, Descriptors.IStatisticsSettings model)
        {
            return _expressionValues.GetResultValue(expression, model, HasEnded);
        }

        object IRuntimeLogRecord.GetLogExpressionValue(string columnName)
        {
            // The column name is matched case-insensitively against the owner's model settings, so
            // the owner must be set. An unknown name returns null.
            if (columnName == null)
                throw new ArgumentNullException(nameof(columnName));

            var expression = _owner.HostContext().GetObjectDefinition().getStatisticsSettings().Find(e => String.Compare(e.GetExpressionName(), columnName, true) == 0);
            if (expression == null)
                return null;

            return _expressionValues.GetResultValue(expression, null, HasEnded);
        }
        #endregion

        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(TaskStateRecordElement);

            // Times use the round-trip "o" format with the invariant culture. An open end time is
            // not written, and ReadXml turns a missing EndTime back into MaxValue.
            XmlFormatter.WriteAttribute(writer, "StartTime", _startTime.ToString("o", CultureInfo.InvariantCulture));

            if (_endTime != DateTime.MaxValue)
                XmlFormatter.WriteAttribute(writer, "EndTime", _endTime.ToString("o", CultureInfo.InvariantCulture));

            // TaskId is compared with 0, the same default ReadXml starts from.
            XmlFormatter.WriteIntAttributeIfChanged(writer, nameof(TaskId), _taskId, 0);

            XmlFormatter.WriteAttributeIfNotEmpty(writer, "State", _stateName);

            XmlFormatter.WriteAttributeIfNotEmpty(writer, nameof(EntityId), _entityId);

            XmlFormatter.WriteAttributeIfNotEmpty(writer, nameof(EntityName), _entityName);

            writer.WriteEndElement();
        }

        internal static TaskStateRecord ReadXml(XmlReader reader, ComponentExtensions.ConversionContext context)
        {
            TaskStateRecord taskState = null;

            DateTime? startTime = null;
            DateTime? endTime = null;
            int taskId = 0;
            string stateName = null;
            string entityId = null;
            string entityName = null;
            if (reader.Name == TaskStateRecordElement)
            {
                bool read = XmlFormatter.ReadSimpleElement(reader, TaskStateRecordElement,
                    (X) =>
                    {
                        XmlFormatter.ReadBoolAttribute(reader, "StartTime", (DateTime d) => startTime = d);
                        XmlFormatter.ReadBoolAttribute(reader, "EndTime", (DateTime d) => endTime = d);
                        XmlFormatter.ReadBoolAttribute(reader, nameof(TaskId), (int i) => taskId = i);
                        XmlFormatter.ReadBoolAttribute(reader, "State", (string n) => stateName = n);
                        XmlFormatter.ReadBoolAttribute(reader, nameof(EntityId), (string n) => entityId = n);
                        XmlFormatter.ReadBoolAttribute(reader, nameof(EntityName), (string n) => entityName = n);
                    }, null);

                // Returns null unless the element was read and had both State and StartTime. A
                // missing TaskId stays 0, and strings use a null conversion context.
                if (read && stateName != null && startTime != null)
                    taskState = new TaskStateRecord(taskId, stateName, entityId, entityName, startTime.Value, endTime ?? DateTime.MaxValue, null);
            }
            return taskState;
        }

        internal void WriteBinary(BinaryWriter state, MapHeaderBlock stateDefinitions)
        {
            // The binary layout is the fixed integer 257, start and end as ToBinary values, task
            // id, state name, entity id, entity name, then the expression results.
            // BinaryWriter.Write(string) throws on null, so the state name must be set.
            state.Write(257);
            state.Write(_startTime.ToBinary());
            state.Write(this._endTime.ToBinary());
            state.Write(this._taskId);
            state.Write(this._stateName);
            state.Write(this._entityId);
            state.Write(this._entityName);
            this._expressionValues.WriteResults(state, stateDefinitions);
        }

        public TaskStateRecord WithStartEndTime(DateTime startTime, DateTime endTime)
        {
            // This is a shallow copy, so owner, prior and the expression result store are shared
            // with the source; only the two times differ.
            TaskStateRecord result = (TaskStateRecord)MemberwiseClone();
            result._startTime = startTime;
            result._endTime = endTime;
            return result;
        }

    }
}
