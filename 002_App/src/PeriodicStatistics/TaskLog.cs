/*
 * Keeps the list of task records produced during a run and exposes it to grid controls through
 * BindingList and ITypedList, so each log expression of the session's model appears as an extra
 * column beside the record's own properties. The constructor subscribes to the session so the
 * run's start time is captured whenever an experiment is added. Unless the log is a runtime log,
 * it also subscribes to the model's expression collection and element publisher, so expression
 * edits, inserts and removals update the values stored on each record and raise descriptor
 * notifications to bound grids. The list is saved and restored as XML or in a binary layout that
 * lists expression names before the records. Export calls are forwarded to the model's counter
 * table behind license checks.
 */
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
    /// Task log which provides data binding to grid UI components.  This is a non-generic implementation because it is not tied to any user-defined data.
    /// </summary>
    /// <inheritdoc cref="BindingList{T}" />
    /// <inheritdoc cref="ITaskLog" />
    internal class TaskLog : BindingList<Recording.TaskRecord>, ITaskLog, ITypedList
    {
        /// <summary>
        /// This is null when the parameterless constructor is used. In that case no subscriptions
        /// are made, and GetItemProperties returns only the record's own columns plus duration.
        /// </summary>
        private readonly App.Experiments.ModelSession _session;
        /// <summary>
        /// Set on each experiment-added notification or from a binary stream. Until then it keeps
        /// DateTime's default value, which GetLastUpdateTime returns as is.
        /// </summary>
        private DateTime _startTime;
        private const string TaskLogElement = "TaskLog";

        /// <summary>
        /// Computed once for the record type and reused by every GetItemProperties call as the base
        /// set of columns.
        /// </summary>
        private static readonly PropertyDescriptorCollection TaskRecordProperties = TypeDescriptor.GetProperties(typeof(Recording.TaskRecord));

        [Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
        public TaskLog() : this(null)
        {

        }

        /// <summary>
        /// When runtimeTasksLog is true, only the start-time capture is wired. The expression
        /// handlers are skipped, so this log's values and columns do not follow edits to the
        /// expression collection.
        /// </summary>
        public TaskLog(App.Experiments.ModelSession masterLog, bool runtimeTasksLog = false)
        {
            _session = masterLog;

            //  Subscriptions
            if (_session != null)
            {
                _session.AddExperimentAddedHandler(CaptureStartTime);
            }

            if (!runtimeTasksLog && _session != null && _session.GetObjectDefinition() != null)
            {
                _session.GetObjectDefinition().getStateCollection().ListChanged += OnLogExpressionsListChanged;
                _session.GetObjectDefinition().elementPublisherD.AddInsertedHandler(OnLogExpressionInserted);
                _session.GetObjectDefinition().elementPublisherD.AddChangedHandler(OnLogExpressionRemoved);
            }
        }

        public App.Experiments.ModelSession HostContext()
        {
            return _session;
        }

        private void CaptureStartTime(object obj, EventArgs e)
        {
            // Reads the run settings at the moment an experiment is added, so the value reflects
            // the settings in effect then.
            _startTime = _session.GetRunSettings().StartTime;
        }

        private void OnLogExpressionsListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                // The changed expression is looked up by the event's OldIndex in the model's own
                // collection, not in this list of records.
                var oldLogExpression = _session.GetObjectDefinition().getStateCollection()[e.OldIndex];

                foreach (var task in this)
                {
                    // Passes the changed property's name, or null when the event names none, so
                    // each record's store can decide whether its stored result for that expression
                    // must go.
                    task.ColumnValues.RemoveResultIfReset(oldLogExpression, e.PropertyDescriptor != null ? e.PropertyDescriptor.Name : null);
                }

                // PropertyDescriptorChanged, carrying a descriptor for the changed expression,
                // tells bound grids to refresh that column.
                this.OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, new ExpressionPropertyDescriptor<TaskLogExpression, Recording.TaskRecord>(oldLogExpression, _session)));
            }
        }

        private void OnLogExpressionInserted(object sender, LogExpressionEventSource<TaskLogExpression>.ItemEventArgs e)
        {
            // The event's second value may hold values collected by the removal handler. They are
            // written back into the records under the inserted expression before the grid is told
            // about the new column.
            LogExpressionBase.ApplyStoredValues(e.GetSecondValue(), this, (item, propertyName) =>
            {
                item.ColumnValues.StoreResultUntyped(e.GetItem(), propertyName);
            });

            OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new ExpressionPropertyDescriptor<TaskLogExpression, Recording.TaskRecord>(e.GetItem(), _session)));
        }

        private void OnLogExpressionRemoved(object sender, LogExpressionEventSource<TaskLogExpression>.ItemEventArgs e)
        {
            //  Remove each log expression value for the removed expression
            var removedItems = LogExpressionBase.CollectValues(
                this,
                item =>
                {
                    LogExpressionBase.IExpressionValue value = null;
                    if (item.ColumnValues.TryGetResult(e.GetItem(), out value))
                    {
                        return Tuple.Create(true, value);
                    }

                    return Tuple.Create(false, value);
                },
                e.GetSecondValue());
            e.SetSecondValue(removedItems);

            foreach (var item in this)
            {
                item.ColumnValues.RemoveResult(e.GetItem()); // remove value from each task's dictionary
            }

            OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new ExpressionPropertyDescriptor<TaskLogExpression, Recording.TaskRecord>(e.GetItem(), _session)));
        }

        /// <summary>
        /// Returns the run start time captured by CaptureStartTime or ReadBinary, not the time of
        /// any later change to the list.
        /// </summary>
        internal DateTime GetLastUpdateTime()
        {
            return _startTime;
        }

        protected override void InsertItem(int index, Recording.TaskRecord item)
        {
            // BindingList routes Add through InsertItem as well, so every record learns its owning
            // log before the base class raises ListChanged.
            item.SetOwner(this);
            base.InsertItem(index, item);
        }

        internal void RefreshBindings()
        {
            // Makes bound controls re-read all items and columns.
            ResetBindings();
        }

        #region  implements ITypedList

        //  Create a property descriptor for each LogExpression, and bind to those
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            // don't need nested properties.  It finds the Color property.  This is here mostly 
            // for the usage = ANALYZE property of the log expression grid.
            if (listAccessors != null && listAccessors.Length > 0 && listAccessors[listAccessors.Length - 1].PropertyType.Equals(typeof(System.Drawing.Color)))
                return PropertyDescriptorCollection.Empty;

            // Column order is the record's own properties, then a duration column right after the
            // end-time column, then one column per expression in collection order.
            List<PropertyDescriptor> propertyDescriptors = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor prop in TaskRecordProperties)
                propertyDescriptors.Add(prop);

            //  Insert the duration column right after the end time column
            int insertPoint = propertyDescriptors.FindIndex(d => d.Name == PropertyNames<Recording.TaskRecord>.GetPropertyName(r => r.DisplayableEndTime));
            propertyDescriptors.Insert(insertPoint + 1, new RecordPropertyDescriptor(_session));

            // Expression columns are listed only when a session exists; each descriptor ties one
            // expression to the session.
            if (_session != null)
            {
                foreach (TaskLogExpression logExpr in _session.GetObjectDefinition().getStateCollection())
                {
                    propertyDescriptors.Add(new ExpressionPropertyDescriptor<TaskLogExpression, Recording.TaskRecord>(logExpr, _session));
                }
            }

            return new PropertyDescriptorCollection(propertyDescriptors.ToArray());
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return null;
        }

        #endregion

        #region  implements IDorvetecCollection<ITaskRecord>
        /// <summary>
        /// These interface views read Items directly, exposing the records as ITaskRecord without
        /// copying the list.
        /// </summary>
        ITaskRecord IDorvetecCollection<ITaskRecord>.this[int index] => this.Items[index];

        IEnumerator<ITaskRecord> System.Collections.Generic.IEnumerable<ITaskRecord>.GetEnumerator()
        {
            return new CastingEnumerator<Recording.TaskRecord, ITaskRecord>(Items);
        }

        #endregion

        #region  implements IRuntimeLog / IExportableLog
        public ILogExpressions RuntimeLogExpressions
        {
            get
            {
                // A license manager is created on every get, and the property returns null when
                // the license does not allow runtime log expressions; ExportBindings below follows
                // the same pattern for export.
                if (Schedules.LicenseManager.Create(_session.GetAppContext()).AllowsRuntimeLogExpressions())
                    return _session.GetObjectDefinition().getStateCollection();
                return null;
            }
        }

        public IDataExportBindings ExportBindings
        {
            get
            {
                if (Schedules.LicenseManager.Create(_session.GetAppContext()).AllowsExport())
                    return _session.GetObjectDefinition().GetCounterTable();
                return null;
            }
        }

        public IDataExportResult ExportForInteractive()
        {
            // The two export methods differ only in the export reason; both pass null for the
            // other two arguments.
            return _session.GetObjectDefinition().GetCounterTable().Export(TableExportReason.Interactive, null, null);
        }

        public IDataExportResult ExportForPlan()
        {
            return _session.GetObjectDefinition().GetCounterTable().Export(TableExportReason.Plan, null, null);
        }
        #endregion

        #region  Xml Serialize / Deserialize

        public void WriteXml(XmlWriter writer, ItemsDocumentWriter filter)
        {
            // An empty log writes no element at all, so a reader meets no TaskLog element for it.
            if (this.Count == 0)
                return;

            writer.WriteStartElement(TaskLogElement);
            foreach (Recording.TaskRecord item in this.Items)
                item.WriteXml(writer);
            writer.WriteEndElement();
        }

        public bool ReadXml(XmlReader reader, XmlReadContext settings, Descriptors.IStatisticsSettings disModel, ConversionContext context)
        {
            // Each child is read as a task record. When the record reader returns null, the
            // callback reports false and nothing is added, while records read earlier stay in the
            // list.
            return XmlFormatter.ReadSimpleElement(reader, TaskLogElement, null, (r) =>
            {
                Recording.TaskRecord log = Recording.TaskRecord.ReadXml(reader, disModel, context);
                if (log != null)
                {
                    this.Add(log);
                    return true;
                }
                return false;
            });
        }

        #endregion

        #region  Binary Serialize / Deserialize

        public void WriteBinary(System.IO.BinaryWriter writer, TaskLogExpressionCollection taskLogExpressionDefinitions)
        {
            // The layout is the fixed integer 257, the start time as DateTime.ToBinary, an Int16
            // count of expression names, the names, the record count, and then each record.
            // Convert.ToInt16 throws OverflowException when there are more than 32767 expressions.
            writer.Write(257);
            writer.Write(this._startTime.ToBinary());

            writer.Write(Convert.ToInt16(taskLogExpressionDefinitions.Count));
            foreach (TaskLogExpression le in taskLogExpressionDefinitions)
            {
                writer.Write(le.GetExpressionName());
            }

            writer.Write(this.Count);
            foreach (Recording.TaskRecord item in this.Items)
            {
                item.WriteBinary(writer, taskLogExpressionDefinitions);
            }
        }

        internal void ReadBinary(System.IO.BinaryReader reader, Descriptors.IStatisticsSettings disModel, TaskLogExpressionCollection taskLogExpressionDefinitions, bool addExpressionsIfNotExist = false)
        {
            // A fresh conversion context is created for each read and preloaded with all task
            // state names, so state names read from the stream are interned to shared strings.
            ConversionContext context = new ConversionContext();
            TaskStateNames.AddAllStateNames(context);
            foreach (Recording.TaskRecord record in TableReader.ReadSchedulerRecords<Recording.TaskRecord>(reader, (DateTime o) =>
            {
                this._startTime = o;
            }, (DateTime dateTime1, DateTime dateTime2, int i, string s1, string s2, string s3, string s4, string s5, string s6, string s7, bool b) =>
            {
                return new Recording.TaskRecord(i, s1, s2, s3, s4, s5, s6, s7, dateTime1, dateTime2, disModel, b, context);
            }, (pi, dateTime1, dateTime2, s) =>
            {
                s = context.Intern(s);
                pi.stateChanges.Add(new Recording.TaskRecord.TaskStateRecord(s, dateTime1, dateTime2));
            }, (pi, expName, dataFormat, expNumericVal, expTicksVal, expStringVal) =>
            {
                // Without expression definitions, every expression value in the stream is skipped.
                if (taskLogExpressionDefinitions == null)
                    return;

                // Names are compared ignoring case. When no definition matches and
                // addExpressionsIfNotExist is set, an expression without a model is created with
                // the stream's name and format and appended, so later values with that name find
                // it.
                var taskLogExp = taskLogExpressionDefinitions.Find(le => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(le.GetExpressionName(), expName));
                if (taskLogExp == null & addExpressionsIfNotExist)
                {
                    taskLogExp = new TaskLogExpression(null);
                    taskLogExp.SetExpressionName(expName);
                    taskLogExp.DataFormat = dataFormat;
                    taskLogExpressionDefinitions.Add(taskLogExp);
                }

                // Values whose name still has no definition are dropped.
                if (taskLogExp != null)
                {
                    LogExpressionBase.IExpressionValue val = LogExpressionBase.CreateValue(dataFormat, expNumericVal, expTicksVal, expStringVal);
                    pi.ColumnValues.StoreResult(taskLogExp, val);
                }
            }, null, null))
            {
                this.Add(record);
            }
        }

        #endregion

        /// <summary>
        /// This is the duration column placed after the end time. It returns the record's duration
        /// from GetDurationHours, or null for a record that has not ended.
        /// </summary>
        private class RecordPropertyDescriptor : Properties.DurationPropertyDescriptor
        {
            public RecordPropertyDescriptor(Descriptors.IStatisticsSettings model)
                : base(model)
            {
            }

            public override Type ComponentType => typeof(Recording.TaskRecord);

            public override object GetValue(object component)
            {
                Recording.TaskRecord log = component as Recording.TaskRecord;
                if (log != null && log.HasEnded) // just to avoid recompute
                    return log.GetDurationHours(this.log);
                return null;
            }
        }
    }
}
