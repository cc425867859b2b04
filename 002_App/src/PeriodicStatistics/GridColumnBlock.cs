using GalteZa;
using System;
using System.Xml;
using System.ComponentModel;
using System.Collections.Generic;
using GalteZa.Extensions;
using ComponentExtensions;
using Expressions2;
using LogExpressions;
using Properties2;
using PropertyGrid;
using Scheduling;
using Xml;

namespace PeriodicStatistics
{
    /// <summary>
    /// Task state log: one record for each state a task passes through, with the values of the
    /// model's task state log expressions. It provides data binding to grid UI components.
    /// </summary>
    /// <inheritdoc cref="BindingList{T}" />
    /// <inheritdoc cref="ITaskStateLog" />
    internal class GridColumnBlock : BindingList<TaskStateRecord>, ITaskStateLog, ITypedList
    {
        private readonly App.Experiments.ModelSession _session;
        private DateTime _startTime;
        private const string TaskStateLogElement = "TaskStateLog";

        private static readonly PropertyDescriptorCollection TaskStateRecordProperties = TypeDescriptor.GetProperties(typeof(TaskStateRecord));

        public GridColumnBlock() : this(null) { }

        /// <summary>
        /// runtimeLog skips the expression-list subscriptions, so such a log never reacts when
        /// columns are added or removed.
        /// </summary>
        public GridColumnBlock(App.Experiments.ModelSession session, bool runtimeLog = false)
        {
            _session = session;

            if (_session != null)
            {
                _session.AddExperimentAddedHandler(CaptureStartTime);
            }

            if (!runtimeLog && _session != null && _session.GetObjectDefinition() != null)
            {
                _session.GetObjectDefinition().getStatisticsSettings().ListChanged += OnLogExpressionsListChanged;
                _session.GetObjectDefinition().elementPublisherE.AddInsertedHandler(OnLogExpressionInserted);
                _session.GetObjectDefinition().elementPublisherE.AddChangedHandler(OnLogExpressionRemoved);
            }
        }

        public App.Experiments.ModelSession HostContext()
        {
            return _session;
        }

        /// <summary>
        /// Remembers the run's start time when an experiment is added; record offsets are
        /// measured from it.
        /// </summary>
        private void CaptureStartTime(object obj, EventArgs e)
        {
            _startTime = _session.GetRunSettings().StartTime;
        }

        private void OnLogExpressionsListChanged(object sender, ListChangedEventArgs e)
        {
            // Only in-place edits are handled here; insertions and removals come through the
            // inserted and changed handlers.
            if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                IExpressionColumn oldLogExpression = _session.GetObjectDefinition().getStatisticsSettings()[e.OldIndex];

                foreach (TaskStateRecord record in this)
                {
                    record.ExpressionValues.RemoveResultIfReset(oldLogExpression, e.PropertyDescriptor != null ? e.PropertyDescriptor.Name : null);
                }

                this.OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, new ExpressionPropertyDescriptor<IExpressionColumn, TaskStateRecord>(oldLogExpression, _session)));
            }
        }

        /// <summary>
        /// Restores the values collected when the same expression was removed, so removing and
        /// then re-inserting it keeps the results.
        /// </summary>
        private void OnLogExpressionInserted(object sender, LogExpressionEventSource<IExpressionColumn>.ItemEventArgs e)
        {
            LogExpressionBase.ApplyStoredValues(e.GetSecondValue(), this, (item, propertyName) =>
            {
                item.ExpressionValues.StoreResultUntyped(e.GetItem(), propertyName);
            });

            OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new ExpressionPropertyDescriptor<IExpressionColumn, TaskStateRecord>(e.GetItem(), _session)));
        }

        /// <summary>
        /// Attached through AddChangedHandler, but it treats the event as a removal: the values
        /// are collected for a later re-insert, then removed from every record.
        /// </summary>
        private void OnLogExpressionRemoved(object sender, LogExpressionEventSource<IExpressionColumn>.ItemEventArgs e)
        {
            var removedItems = LogExpressionBase.CollectValues(
                this,
                item =>
                {
                    LogExpressionBase.IExpressionValue value = null;
                    if (item.ExpressionValues.TryGetResult(e.GetItem(), out value))
                    {
                        return Tuple.Create(true, value);
                    }

                    return Tuple.Create(false, value);
                },
                e.GetSecondValue());
            e.SetSecondValue(removedItems);

            foreach (TaskStateRecord item in this)
            {
                item.ExpressionValues.RemoveResult(e.GetItem());
            }

            OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new ExpressionPropertyDescriptor<IExpressionColumn, TaskStateRecord>(e.GetItem(), _session)));
        }

        internal DateTime GetLastUpdateTime()
        {
            return _startTime;
        }

        /// <summary>
        /// Every insert path, including Add, passes through here, so each record always knows its
        /// owning log.
        /// </summary>
        protected override void InsertItem(int index, TaskStateRecord item)
        {
            item.SetOwner(this);
            base.InsertItem(index, item);
        }

        internal void RefreshBindings()
        {
            ResetBindings();
        }

        #region  implements ITypedList

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            // Nested properties are not needed, except that a Color accessor yields none.
            if (listAccessors != null && listAccessors.Length > 0 && listAccessors[listAccessors.Length - 1].PropertyType.Equals(typeof(System.Drawing.Color)))
                return PropertyDescriptorCollection.Empty;

            List<PropertyDescriptor> propertyDescriptors = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor prop in TaskStateRecordProperties)
                propertyDescriptors.Add(prop);

            // The duration column goes right after the end time column.
            int insertPoint = propertyDescriptors.FindIndex(d => d.Name == PropertyNames<TaskStateRecord>.GetPropertyName(r => r.DisplayableEndTime));
            propertyDescriptors.Insert(insertPoint + 1, new RecordPropertyDescriptor(_session));

            // Expression columns follow the fixed columns, in collection order. A sessionless log
            // has no expression columns.
            if (_session != null)
            {
                foreach (IExpressionColumn logExpr in _session.GetObjectDefinition().getStatisticsSettings())
                {
                    propertyDescriptors.Add(new ExpressionPropertyDescriptor<IExpressionColumn, TaskStateRecord>(logExpr, _session));
                }
            }

            return new PropertyDescriptorCollection(propertyDescriptors.ToArray());
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return null;
        }

        #endregion

        #region  implements IExportableLog
        public ILogExpressions RuntimeLogExpressions
        {
            get
            {
                // Null unless the license allows log expressions.
                if (Schedules.LicenseManager.Create(_session.GetAppContext()).AllowsRuntimeLogExpressions())
                    return _session.GetObjectDefinition().getStatisticsSettings();
                return null;
            }
        }

        public IDataExportBindings ExportBindings
        {
            get
            {
                if (Schedules.LicenseManager.Create(_session.GetAppContext()).AllowsExport())
                    return _session.GetObjectDefinition().GetTimerTable();
                return null;
            }
        }

        public IDataExportResult ExportForInteractive()
        {
            return _session.GetObjectDefinition().GetTimerTable().ExportData(TableExportReason.Interactive, null, null);
        }

        public IDataExportResult ExportForPlan()
        {
            return _session.GetObjectDefinition().GetTimerTable().ExportData(TableExportReason.Plan, null, null);
        }
        #endregion

        #region  Xml Serialize / Deserialize

        public void WriteXml(XmlWriter writer, ItemsDocumentWriter filter)
        {
            // An empty log writes nothing, not even an empty element.
            if (this.Count == 0)
                return;

            writer.WriteStartElement(TaskStateLogElement);
            foreach (TaskStateRecord item in this.Items)
                item.WriteXml(writer);
            writer.WriteEndElement();
        }

        public bool ReadXml(XmlReader reader, XmlReadContext settings, ConversionContext context)
        {
            return XmlFormatter.ReadSimpleElement(reader, TaskStateLogElement, null, (r) =>
            {
                TaskStateRecord record = TaskStateRecord.ReadXml(reader, context);
                if (record != null)
                {
                    this.Add(record);
                    return true;
                }
                return false;
            });
        }

        #endregion

        #region  Binary Serialize / Deserialize

        /// <summary>
        /// The layout is the one TableReader.ReadZoneRecords reads: marker, start time, the
        /// expression names, then the records.
        /// </summary>
        public void WriteBinary(System.IO.BinaryWriter writer, MapHeaderBlock stateLogExpressionDefinitions)
        {
            writer.Write(257);
            writer.Write(this._startTime.ToBinary());

            // Convert.ToInt16 throws OverflowException when there are more than 32767 definitions.
            writer.Write(Convert.ToInt16(stateLogExpressionDefinitions.Count));
            foreach (IExpressionColumn le in stateLogExpressionDefinitions)
            {
                writer.Write(le.GetExpressionName());
            }

            writer.Write(this.Count);
            foreach (TaskStateRecord item in this.Items)
            {
                item.WriteBinary(writer, stateLogExpressionDefinitions);
            }
        }

        internal void ReadBinary(System.IO.BinaryReader reader, Descriptors.IStatisticsSettings disModel, MapHeaderBlock stateLogExpressionDefinitions, bool addExpressionsIfNotExist = false)
        {
            ConversionContext context = new ConversionContext();
            // State names are registered first, so names read from the stream are interned to the
            // shared strings.
            TaskStateNames.AddAllStateNames(context);
            foreach (TaskStateRecord record in TableReader.ReadZoneRecords<TaskStateRecord>(reader, (DateTime o) =>
            {
                this._startTime = o;
            }, (DateTime start, DateTime end, int taskId, string stateName, string entityId, string entityName) =>
            {
                return new TaskStateRecord(taskId, context.Intern(stateName), entityId, entityName, start, end, context);
            }, (record, expName, dataFormat, expNumericVal, expTicksVal, expStringVal) =>
            {
                // A null definition collection means every stored expression value is skipped.
                if (stateLogExpressionDefinitions == null)
                    return;

                // Names are matched without regard to case. An unknown name is dropped unless
                // addExpressionsIfNotExist adds it.
                var stateLogExp = stateLogExpressionDefinitions.Find(le => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(le.GetExpressionName(), expName));
                if (stateLogExp == null && addExpressionsIfNotExist)
                {
                    stateLogExp = new IExpressionColumn(null);
                    stateLogExp.SetExpressionName(expName);
                    stateLogExp.DataFormat = dataFormat;
                    stateLogExpressionDefinitions.Add(stateLogExp);
                }

                if (stateLogExp != null)
                {
                    LogExpressionBase.IExpressionValue val = LogExpressionBase.CreateValue(dataFormat, expNumericVal, expTicksVal, expStringVal);
                    record.ExpressionValues.StoreResult(stateLogExp, val);
                }
            }, null, null))
            {
                this.Add(record);
            }
        }

        #endregion

        /// <summary>
        /// The grid column that shows duration. It gives a value only for records that have ended.
        /// </summary>
        private class RecordPropertyDescriptor : Properties.DurationPropertyDescriptor
        {
            public RecordPropertyDescriptor(Descriptors.IStatisticsSettings model)
                : base(model)
            {
            }

            public override Type ComponentType => typeof(TaskStateRecord);

            public override object GetValue(object component)
            {
                TaskStateRecord record = component as TaskStateRecord;
                // An open record ends at DateTime.MaxValue, so a duration for it would mean
                // nothing.
                if (record != null && record.HasEnded)
                    return record.GetDurationHours(this.log);
                return null;
            }
        }
    }
}
