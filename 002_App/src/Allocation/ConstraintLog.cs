/*
 * Holds constraint records for one model session as a bindable list, and keeps its grid columns in
 * step with the session's runtime log expressions. The constructor subscribes to expression store
 * and publisher events. The three handlers clear, collect or restore each record's expression
 * results, then raise a property-descriptor list change so bound views rebuild that column.
 * GetItemProperties builds the column set from three sources: the record type's properties, a
 * computed duration column and one column per runtime expression. The log saves itself as XML or
 * as a binary table. Every record added by any path goes through InsertItem, which makes this log
 * the record's time origin.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Xml;
using App.Experiments;
using ComponentExtensions;
using Descriptors;
using Experimentation;
using Expressions2;
using Properties;
using Properties2;
using PropertyGrid;
using Recording;
using Scheduling;
using GalteZa;
using GalteZa.Extensions;
using Xml;

namespace Allocation
{
    //Dev Express Constraint Log
    internal class ConstraintLog : BindingList<ConstraintRecord>, IConstraintLog, IDorvetecCollection<IConstraintRecord>, IEnumerable<IConstraintRecord>, IExportableLog, IRuntimeLog<IConstraintRecord>, ITypedList
    {
        /// <summary>
        /// The owning session. It is null only through the parameterless constructor; then no
        /// events are hooked and GetItemProperties adds no expression columns.
        /// </summary>
        private readonly ModelSession _parentEntity;
        /// <summary>
        /// Run start time, cached from the session's run settings or from a binary header. It stays
        /// DateTime.MinValue until one of those sets it.
        /// </summary>
        private DateTime _entityStartTime;
        private const string ConstraintLogElement = "ConstraintLog";

        /// <summary>
        /// Passes a null session, so the log has no event subscriptions and acts as a detached
        /// list.
        /// </summary>
        [Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
        public ConstraintLog() : this(null)
        {
        }

        public ConstraintLog(ModelSession parent, bool regenerateCaches = false, bool addEvents = true)
        {
            _parentEntity = parent;
            // The experiment-added subscription does not depend on regenerateCaches. Callers can
            // skip it with addEvents set to false and still get the expression hooks.
            if (_parentEntity != null && addEvents)
            {
                _parentEntity.AddExperimentAddedHandler(OnPropertyChanged);
            }
            // If regenerateCaches is set, or there is no session or object definition, the
            // expression hooks are skipped. Later changes to runtime expressions then won't update
            // this log's records or columns.
            if (regenerateCaches || _parentEntity == null || _parentEntity.GetObjectDefinition() == null)
            {
                return;
            }

            // The store's own list notifications cover edits to an existing expression. The
            // publisher's inserted and changed notifications drive adding and removing expression
            // columns.
            _parentEntity.GetObjectDefinition().getExpressionStore().ListChanged += ConstraintLogExpressions_ListChanged;
            _parentEntity.GetObjectDefinition().elementPublisherG.AddInsertedHandler(ConstraintLogExpressions_LogExpressionInserted);
            _parentEntity.GetObjectDefinition().elementPublisherG.AddChangedHandler(ConstraintLogExpressions_LogExpressionRemoved);
        }

        public ModelSession GetRunContext()
        {
            return _parentEntity;
        }

        private void ConstraintLogExpressions_ListChanged(object sender, ListChangedEventArgs e)
        {
            // Only in-place edits are handled here. Other list change types are ignored by this
            // handler.
            if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                // Picks the edited expression from the store using the event's OldIndex.
                var expression = _parentEntity.GetObjectDefinition().getExpressionStore()[e.OldIndex];
                // Each record drops its cached result if the edited property resets it. When the
                // event carries no descriptor, the property name passed is null.
                foreach (ConstraintRecord record in this)
                    record.Expressions.RemoveResultIfReset(expression, e.PropertyDescriptor != null ? e.PropertyDescriptor.Name : null);
                // Announces the column as changed so a bound grid re-reads its values.
                OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged,
                    new ExpressionPropertyDescriptor<ConstraintExpression, ConstraintRecord>(expression, _parentEntity)));
            }
        }

        private void ConstraintLogExpressions_LogExpressionInserted(object sender, LogExpressionEventSource<ConstraintExpression>.ItemEventArgs e)
        {
            // Writes the values carried in the event's second value back into the records as
            // untyped results for the inserted expression. This happens before the column is
            // announced, so a grid that adds the column already finds the values stored.
            LogExpressionBase.ApplyStoredValues<ConstraintRecord>(e.GetSecondValue(), this,
                (record, value) => record.Expressions.StoreResultUntyped(e.GetItem(), value));
            OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded,
                new ExpressionPropertyDescriptor<ConstraintExpression, ConstraintRecord>(e.GetItem(), _parentEntity)));
        }

        private void ConstraintLogExpressions_LogExpressionRemoved(object sender, LogExpressionEventSource<ConstraintExpression>.ItemEventArgs e)
        {
            // Collects each record's result for the expression into the event's second value
            // before anything is removed. Doing this after the removal loop would leave nothing to
            // collect. Records without a result give (false, null), which keeps them apart from
            // stored values. The event's existing second value is passed in as the starting
            // collection.
            e.SetSecondValue(LogExpressionBase.CollectValues<ConstraintRecord>(this, r =>
            {
                LogExpressionBase.IExpressionValue value = null;
                if (r.Expressions.TryGetResult(e.GetItem(), out value))
                    return Tuple.Create(true, value);
                return Tuple.Create(false, value);
            }, e.GetSecondValue()));

            // Then removes the expression result from every record, so no value remains once the
            // column is gone.
            foreach (ConstraintRecord record in this)
                record.Expressions.RemoveResult(e.GetItem());

            OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted,
                new ExpressionPropertyDescriptor<ConstraintExpression, ConstraintRecord>(e.GetItem(), _parentEntity)));
        }

        /// <summary>
        /// Hooked to experiment-added notifications in the constructor. It re-reads the run start
        /// time so GetRunStartTime reflects the latest run settings. Without a session it leaves
        /// the cached time unchanged.
        /// </summary>
        private void OnPropertyChanged(object sender, EventArgs e)
        {
            if (_parentEntity != null)
            {
                _entityStartTime = _parentEntity.GetRunSettings().StartTime;
            }
        }

        internal DateTime GetRunStartTime()
        {
            return _entityStartTime;
        }

        /// <summary>
        /// Add, the XML read and the binary read all reach this override. Each record therefore
        /// gets this log as its time origin before bound views are notified of the insert.
        /// </summary>
        protected override void InsertItem(int index, ConstraintRecord item)
        {
            item.SetTimeOrigin(this);
            base.InsertItem(index, item);
        }

        // Force reset binding list.
        internal void RefreshBindings()
        {
            ResetBindings();
        }

        //------------------begin DevExpress overrides----------------------

        private static readonly PropertyDescriptorCollection Properties =
            TypeDescriptor.GetProperties(typeof(ConstraintRecord));

        /// <summary>
        /// Computed duration column. Its value comes from a record method rather than from a
        /// declared property.
        /// </summary>
        private class ExtraColumnDescriptor : DurationPropertyDescriptor
        {
            public ExtraColumnDescriptor(IStatisticsSettings settings) : base(settings)
            {
            }

            public override Type ComponentType
            {
                get { return typeof(ConstraintRecord); }
            }

            public override object GetValue(object comp)
            {
                var record = comp as ConstraintRecord;
                // Non-record components and records that haven't ended get a null value instead of
                // a partial duration.
                return record == null || !record.HasEnded ? null : record.GetDurationHours(log);
            }
        }

        /// <summary>Returns the list of data bound properties.</summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            // When the binding asks for the sub-properties of a Color-typed property, no columns
            // are offered, so colour values are not expanded into nested columns.
            if (listAccessors != null && listAccessors.Length > 0 &&
                listAccessors[listAccessors.Length - 1].PropertyType.Equals(typeof(Color)))
                return PropertyDescriptorCollection.Empty;

            var propDescList = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor pd in Properties)
                propDescList.Add(pd);

            // Insert the duration column in the list after EndTimeDisplay
            var pos = propDescList.FindIndex(p => p.Name == PropertyNames<ConstraintRecord>.GetPropertyName(r => r.EndTimeDisplay));
            // If EndTimeDisplay is not found, FindIndex returns -1 and the duration column goes in
            // at index 0. Otherwise it follows that column: with EndTimeDisplay at index 7 it is
            // inserted at index 8. The session is passed as the column's statistics settings.
            propDescList.Insert(pos + 1, new ExtraColumnDescriptor(_parentEntity));

            // Add columns for each runtime expression
            if (_parentEntity != null)
            {
                // Adds one column per expression, in store order, after all fixed columns. This
                // requires the session to have an object definition.
                foreach (var pd in _parentEntity.GetObjectDefinition().getExpressionStore())
                    propDescList.Add(new ExpressionPropertyDescriptor<ConstraintExpression, ConstraintRecord>(pd, _parentEntity));
            }

            return new PropertyDescriptorCollection(propDescList.ToArray());
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return null;
        }

        /// <summary>
        /// Explicit interface members give index and enumeration access over the same Items the
        /// binding list holds. The enumerator wraps Items in a casting enumerator.
        /// </summary>
        IConstraintRecord IDorvetecCollection<IConstraintRecord>.this[int index]
        {
            get { return Items[index]; }
        }

        IEnumerator<IConstraintRecord> IEnumerable<IConstraintRecord>.GetEnumerator()
        {
            return new CastingEnumerator<ConstraintRecord, IConstraintRecord>(Items);
        }

        public ILogExpressions RuntimeLogExpressions
        {
            get
            {
                // Returns null when the license does not allow runtime log expressions, so callers
                // must handle a missing expression list. A null session makes this throw.
                return Schedules.LicenseManager.Create(_parentEntity.GetAppContext()).AllowsRuntimeLogExpressions() ? _parentEntity.GetObjectDefinition().getExpressionStore() : null;
            }
        }

        public IDataExportBindings ExportBindings
        {
            get
            {
                // Also returns null when export is not licensed. Otherwise the object definition's
                // resource table serves as the export bindings.
                return Schedules.LicenseManager.Create(_parentEntity.GetAppContext()).AllowsExport() ? _parentEntity.GetObjectDefinition().GetResourceTable() : null;
            }
        }

        public IDataExportResult ExportForInteractive()
        {
            // Both export methods export the resource table and differ only in the export reason.
            // Neither supplies an add-in cache or an export context.
            return _parentEntity.GetObjectDefinition().GetResourceTable().Export(TableExportReason.Interactive, (IAddInDataCache)null, (Storage.IExportContext2)null);
        }

        public IDataExportResult ExportForPlan()
        {
            return _parentEntity.GetObjectDefinition().GetResourceTable().Export(TableExportReason.Plan, (IAddInDataCache)null, (Storage.IExportContext2)null);
        }
        //------------------end DevExpress overrides------------------------

        /// <summary>
        /// Writes the log information in xml format.
        /// </summary>
        /// <param name="xmlWriter">The xml writer.</param>
        /// <param name="serializer">The serializer.</param>
        public void WriteXml(XmlWriter xmlWriter, ItemsDocumentWriter serializer)
        {
            // An empty log writes no element at all, so saved XML has no empty ConstraintLog
            // element.
            if (Count == 0)
                return;

            xmlWriter.WriteStartElement(ConstraintLogElement);
            foreach (var record in Items)
                record.WriteXml(xmlWriter);
            xmlWriter.WriteEndElement();
            return;
        }

        /// <summary>
        /// Reads xml information		
        /// </summary>
        /// <param name="xmlReader">The xml reader.</param>
        /// <param name="deserializer">The deserializer.</param>
        public bool ReadXml(XmlReader xmlReader, XmlReadContext deserializer, ConversionContext cache)
        {
            // Each child element is passed to the callback. The callback returns false for a
            // record that can't be parsed, and true after adding a parsed record through Add, and
            // so through InsertItem.
            return XmlFormatter.ReadSimpleElement(xmlReader, ConstraintLogElement, null,
                reader =>
                {
                    // Parse the record from the reader
                    var record = ConstraintRecord.ReadXml(xmlReader, cache);
                    if (record == null)
                        return false;

                    // Add the record to the log
                    Add(record);
                    return true;
                });
        }

        //------------------Binary Reader/Writer----------------------------

        public void WriteBinary(BinaryWriter writer, ConstraintExpressionList runtimeExpressions)
        {
            // Layout: a fixed Int32 value, then the start time as a 64-bit ToBinary value, then
            // the expression header, then an Int32 record count and the records. Every record is
            // written against the same expression list, so its values follow the header order.
            writer.Write(257);

            writer.Write(_entityStartTime.ToBinary());

            // Write out Column Headers
            writer.Write(Convert.ToInt16(runtimeExpressions.Count));
            // The header count is converted to Int16 and throws OverflowException above 32767
            // expressions. Names follow in list order.
            foreach (var expression in runtimeExpressions)
                writer.Write(expression.GetExpressionName());

            // Write records
            writer.Write(Count);
            foreach (var record in Items)
                record.WriteBinary(writer, runtimeExpressions);
        }

        internal void ReadBinary(BinaryReader reader, IStatisticsSettings settings, ConstraintExpressionList runtimeExpressions, bool addLogNamesIfMissing = false)
        {
            // One conversion context is shared by every record read in this call and passed to
            // each record's constructor.
            var cache = new ConversionContext();

            // ReadActivityRecords drives three callbacks. The start-time callback overwrites the
            // cached run start, the factory builds each record, and the value callback attaches
            // each stored expression value to its record.
            foreach (ConstraintRecord record in TableReader.ReadActivityRecords<ConstraintRecord>(reader,
                         startTime => _entityStartTime = startTime,
                         (constraintType, constraintName, priority, objectName, detail, entityName, resourceName, stateName, description,
                          startTime, endTime, hasEnded, color) =>
                         {
                             // An empty detail string becomes null before the record is built.
                             if (detail == string.Empty)
                                 detail = null;
                             return new ConstraintRecord(constraintType, constraintName, priority, objectName, detail, entityName, resourceName,
                                 stateName, description, startTime, endTime, hasEnded, cache, new Color?(color));
                         },
                         (record, expressionName, dataFormat, doubleValue, longValue, stringValue) =>
                         {
                             // With no expression list, every stored expression value is
                             // discarded.
                             if (runtimeExpressions != null)
                             {
                                 var expression = runtimeExpressions.Find(e => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(e.GetExpressionName(), expressionName));
                                 // With addLogNamesIfMissing, an unknown column gets a new
                                 // expression with no owner, carrying the stored name and data
                                 // format. It is appended to runtimeExpressions, so later records
                                 // match it instead of creating another.
                                 if (expression == null && addLogNamesIfMissing)
                                 {
                                     expression = new ConstraintExpression(null);
                                     expression.SetExpressionName(expressionName);
                                     expression.DataFormat = dataFormat;
                                     runtimeExpressions.Add(expression);
                                 }
                                 // With no match and addLogNamesIfMissing false, the value is
                                 // dropped.
                                 if (expression != null)
                                 {
                                     var value = LogExpressionBase.CreateValue(dataFormat, doubleValue, longValue, stringValue);
                                     record.Expressions.StoreResult(expression, value);
                                 }
                             }
                         },
                         null, null))
            {
                // Records are added through Add, so InsertItem sets each one's time origin.
                Add(record);
            }
        }
        //------------------end Binary Reader/Writer------------------------
    }
}
