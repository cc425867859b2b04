/*
 * Holds a model session's transporter usage records as a bindable list. It keeps a rider-id index
 * of them and exposes their target results, export hooks, and XML and binary persistence. The
 * model's log expression list drives extra grid columns: GetItemProperties adds one column per
 * expression, and the list-changed, inserted and removed handlers update each record's stored
 * expression values and raise property-descriptor events so bound grids rebuild. lastUpdate is set
 * to the run start time when an experiment is added and is restored by ReadBinary. Target results
 * are built on demand and cached until ResetTargetResults is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;

using App.Experiments;
using ComponentExtensions;
using Descriptors;
using Expressions2;
using Properties;
using Properties2;
using PropertyGrid;
using Scheduling;
using GalteZa;
using GalteZa.Extensions;
using Tables;
using Xml;
using TransporterUsageRecord = DataTable2.TransporterUsageRecord;

namespace ModelHelpers
{
    /// <summary>A binding list of transporter usage records, with a column for each transporter log expression.</summary>
    internal class UsageLog : 
        BindingList<TransporterUsageRecord>, 
        ITransporterUsageLog,
        ITargetResults,
        ITypedList
    {
        /// <summary>
        /// Null when built through the parameterless constructor; the license-gated properties and
        /// the export methods need a host, because they call it without a check.
        /// </summary>
        private readonly ModelSession host;

        /// <summary>
        /// Time returned by GetCurrentTime and written first in the binary form; set to the run
        /// start time when the host reports an added experiment.
        /// </summary>
        private DateTime lastUpdate;

        private const string LogElementName = "TransporterUsageLog";

        /// <summary>
        /// Maps each rider id to the most recently inserted record with that id; a later record
        /// with the same id replaces the earlier one here, but both stay in the list.
        /// </summary>
        private Dictionary<string, TransporterUsageRecord> _riderDictionary = new Dictionary<string, TransporterUsageRecord>();

        [Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
        public UsageLog()
            : this(null, false)
        {
        }

        public UsageLog(ModelSession host, bool noRefresh = false)
        {
            this.host = host;

            // Without a host there is nothing to listen to, and the log only holds records.
            if (this.host != null)
            {
                this.host.AddExperimentAddedHandler(source_RunStarted);
            }

            // noRefresh skips the subscriptions to the model's log expression list, so such a log
            // never adds, drops or updates expression columns when expressions change.
            if (!noRefresh && host != null && host.GetObjectDefinition() != null)
            {
                host.GetObjectDefinition().getResourceSettings().ListChanged += LogExpressions_ListChanged;
                host.GetObjectDefinition().elementPublisherH.AddInsertedHandler(LogExpression_Inserted);
                host.GetObjectDefinition().elementPublisherH.AddChangedHandler(LogExpression_Removed);
            }
        }

        public ModelSession GetHost()
        {
            return host;
        }

        /// <summary>
        /// Returns null when no record with this id was inserted; the dictionary's default string
        /// comparison is ordinal and case-sensitive.
        /// </summary>
        public TransporterUsageRecord FindByRiderId(string riderId)
        {
            TransporterUsageRecord record = null;
            _riderDictionary.TryGetValue(riderId, out record);
            return record;
        }

        #region IRuntimeLog Implementation

        public ILogExpressions RuntimeLogExpressions
        {
            // Gives the model's log expression list only when the license allows runtime log
            // expressions, otherwise null; ExportBindings is gated the same way on export.
            get { return Schedules.LicenseManager.Create(host.GetAppContext()).AllowsRuntimeLogExpressions() ? host.GetObjectDefinition().getResourceSettings() : null; }
        }

        public IDataExportBindings ExportBindings
        {
            get { return Schedules.LicenseManager.Create(host.GetAppContext()).AllowsExport() ? host.GetObjectDefinition().GetEntityTable() : null; }
        }

        public IDataExportResult ExportForInteractive()
        {
            // Exports the model's entity table for interactive use; the plan export differs only
            // in the reason it passes.
            return host.GetObjectDefinition().GetEntityTable().ExportData(TableExportReason.Interactive, null, null);
        }

        public IDataExportResult ExportForPlan()
        {
            return host.GetObjectDefinition().GetEntityTable().ExportData(TableExportReason.Plan, null, null);
        }

        #endregion IRuntimeLog Implementation

        #region ITargetResults Implementation

        private List<TargetResult> cachedAllTargetResults;

        /// <summary>
        /// Built on first read and then reused; list changes do not clear it, so callers call
        /// ResetTargetResults after the records change.
        /// </summary>
        private List<TargetResult> TargetResults
        {
            get
            {
                if (cachedAllTargetResults != null)
                {
                    return cachedAllTargetResults;
                }

                cachedAllTargetResults = new List<TargetResult>();

                // Each distinct rider id is resolved through the index, so results come from the
                // latest record per rider, e.g. records for riders A, B, A give the results of the
                // last A and of B.
                foreach (var owner in this.Items.Select(record => record.RiderId).Distinct())
                {
                    foreach (global::ModelHelpers.TargetResult single in FindByRiderId(owner).EnumerateRowValues())
                    {
                        // Each underlying result is wrapped with its rider id as Owner.
                        cachedAllTargetResults.Add(new TargetResult(owner, single));
                    }
                }

                return cachedAllTargetResults;
            }
        }
        
        /// <summary>
        /// Clears the target results cache.
        /// </summary>
        /// <remark>
        /// For internal use
        /// </remark>
        public void ResetTargetResults()
        {
            cachedAllTargetResults = null;
        }

        #region Underlying Implementation

        /// <summary>
        /// Gives the records by position, with the same indexes as the binding list.
        /// </summary>
        ITransporterUsageRecord IDorvetecCollection<ITransporterUsageRecord>.this[int index]
        {
            get { return Items[index]; }
        }

        IEnumerator<ITransporterUsageRecord> IEnumerable<ITransporterUsageRecord>.GetEnumerator()
        {
            return new CastingEnumerator<TransporterUsageRecord, ITransporterUsageRecord>(Items);
        }

        #region ITargetResults

        int IDorvetecCollection<ITargetResult>.Count
        {
            // Counts target results, not records, so this can differ from the BindingList Count.
            get { return TargetResults.Count; }
        }

        /// <summary>
        /// Indexes the same cached list that Count reads, so index and count agree until the cache
        /// is reset.
        /// </summary>
        ITargetResult IDorvetecCollection<ITargetResult>.this[int index]
        {
            get { return TargetResults[index]; }
        }

        //CAUTION: ITargetResults.GetEnumerator is the explicit implementation of IEnumerable<ITargetResult>.GetEnumerator
        //         because our BindingList<> is the implicit implementation of IEnumerable<> for TransporterUsageRecord
        IEnumerator<ITargetResult> IEnumerable<ITargetResult>.GetEnumerator()
        {
            return TargetResults.GetEnumerator();
        }

        #endregion ITargetResults

        #endregion Underlying Implementation

        #endregion ITargetResults Implementation

        /// <summary>
        /// Saves the Xml of this instance.
        /// </summary>
        /// <param name="writer">The XML writer to write to.</param>
        /// <param name="uiState">The UI state for this writer.</param>
        /// <remarks>For internal use. May change or be removed without notice.</remarks>
        public void WriteXml(XmlWriter writer, ItemsDocumentWriter uiState)
        {
            // An empty log writes no element at all, so a reader must treat a missing element as
            // an empty log.
            if (this.Count == 0)
            {
                return;
            }
            // Records are written in list order inside one wrapper element.
            writer.WriteStartElement(LogElementName);
            foreach (var data in this.Items)
            {
                data.WriteXml(writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Loads the XML of this instance.
        /// </summary>
        ///<param name="reader">The XML reader to read from.</param>
        /// <param name="uiState">The UI state for this reader.</param>
        ///<param name="tables">The tables that records may refer to.</param>
        /// <param name="context">The conversion context.</param>
        /// <remarks>For internal use. May change or be removed without notice.</remarks>
        public bool ReadXml(XmlReader reader, XmlReadContext uiState, TableCollection tables, ConversionContext context)
        {
            // Each record read is appended through Add, so it also enters the rider index; a null
            // record makes the callback return false.
            return XmlFormatter.ReadSimpleElement(reader, LogElementName, null, delegate (XmlReader itemReader)
            {
                var newItem = TransporterUsageRecord.ReadRecord(reader, tables, context);
                if (newItem != null)
                {
                    Add(newItem);
                    return true;
                }
                return false;
            });
        }

        public void WriteBinary(BinaryWriter writer, TransporterLogExpressions expressions)
        {
            // Written first, ahead of the timestamp, the expression names and the records.
            var VERSION_NUMBER = 0x101;

            writer.Write(VERSION_NUMBER);

            // DateTime.ToBinary keeps the Kind together with the ticks.
            writer.Write(lastUpdate.ToBinary());

            // The expression count is stored as a 16-bit value; Convert.ToInt16 throws
            // OverflowException above 32767.
            writer.Write(Convert.ToInt16(expressions.Count));
            foreach (TransporterLogExpression expression in expressions)
            {
                writer.Write(expression.GetExpressionName());
            }

            // Record count as a 32-bit int; each record then writes its own data against the same
            // expression list.
            writer.Write(this.Count);
            foreach (var row in this.Items)
            {
                row.WriteBinary(writer, expressions);
            }
        }

        internal void ReadBinary(BinaryReader reader, IStatisticsSettings settings, TableCollection tables, TransporterLogExpressions logExprs, bool loadExtraData = false)
        {
            // One conversion context is shared by every record built in this read.
            var context = new ConversionContext();

            // TableReader drives the read through callbacks: the first restores lastUpdate, the
            // factory builds each record, the table-reference callbacks collect and then attach
            // its table rows, and the value callback stores its expression values.
            foreach (var item in TableReader.ReadTransferRecords<TransporterUsageRecord, List<TableReference>>(reader,
                                                               (time) => { lastUpdate = time; },
                                                               (owner, transporter, rider, source, index, destination, tag, startTime, endTime, startRideTime, endRideTime, hasEndTime, flag, color, alternateColor) =>
                                                                    new TransporterUsageRecord(owner, transporter, rider, source, index, destination, tag, startTime, endTime, startRideTime, endRideTime, hasEndTime, flag, context, color, alternateColor),
                                                               record => new List<TableReference>(),
                                                               (record, list, tableName, index) =>
                                                                {
                                                                    // Without a table collection, references are kept by
                                                                    // name and index; with one, a reference whose table
                                                                    // cannot be found is dropped.
                                                                    if (tables == null)
                                                                    {
                                                                        list.Add(new TableReference(tableName, index));
                                                                        return;
                                                                    }
                                                                    var table = tables?.FindTable(tableName);
                                                                    if (table != null)
                                                                    {
                                                                        list.Add(new TableReference(table, index));
                                                                    }
                                                                },
                                                               (record, list) => { record.tableRows = list.ToArray(); },
                                                               (record, name, dataFormat, number, timeValue, text) =>
                                                                {
                                                                    // With no expression list, every stored value is
                                                                    // skipped; names are matched with
                                                                    // StringExtensions.IsSameIgnoreCaseAlt.
                                                                    if (logExprs != null)
                                                                    {
                                                                        // Create if not available and loadExtraData is set
                                                                        var existing = logExprs.Find(expression => StringExtensions.IsSameIgnoreCaseAlt(expression.GetExpressionName(), name));
                                                                        if (existing == null && loadExtraData)
                                                                        {
                                                                            // The added expression has no parent model and takes
                                                                            // the stored name and data format.
                                                                            existing = new TransporterLogExpression(null);
                                                                            existing.SetExpressionName(name);
                                                                            existing.DataFormat = dataFormat;
                                                                            logExprs.Add(existing);
                                                                        }
                                                                        if (existing != null)
                                                                        {
                                                                            LogExpressionBase.IExpressionValue value = LogExpressionBase.CreateValue(dataFormat, number, timeValue, text);
                                                                            record.ExpressionValues.StoreResult(existing, value);
                                                                        }
                                                                    }
                                                                },
                                                               null,
                                                               null))
            {
                // Add goes through InsertItem, so each loaded record also enters the rider index
                // and is linked to this log.
                Add(item);
            }
        }

        #region Private

        private void source_RunStarted(object sender, EventArgs e)
        {
            if (host != null)
            {
                // Each newly added experiment resets the log time to the session's run start time.
                lastUpdate = host.GetRunSettings().StartTime;
            }
        }

        internal DateTime GetCurrentTime()
        {
            return lastUpdate;
        }

        protected override void InsertItem(int index, TransporterUsageRecord item)
        {
            // The record is indexed before the base call, so handlers of the ListChanged event
            // raised there already find it by rider id.
            _riderDictionary[item.RiderId] = item;
            // Links the record to this log through SetTimeOrigin before it is listed.
            item.SetTimeOrigin(this);
            base.InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            // The index is cleared along with the list so both end up empty.
            base.ClearItems();
            _riderDictionary.Clear();
        }

        /// <summary>
        /// Refreshes the data.
        /// </summary>
        internal void RefreshBindings()
        {
            // ResetBindings raises a Reset list change, so bound views reload all rows and
            // columns.
            ResetBindings();
        }

        #endregion

        #region ITypedList Implementation

        private void LogExpressions_ListChanged(object sender, ListChangedEventArgs e)
        {
            // Other change types are ignored here.
            if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                TransporterLogExpression expression = host.GetObjectDefinition().getResourceSettings()[e.OldIndex];
                foreach (TransporterUsageRecord record in this)
                {
                    // Passes the changed property's name, or null when the event carries none, so
                    // the record can decide whether to drop its stored value.
                    record.ExpressionValues.RemoveResultIfReset(expression, e.PropertyDescriptor != null ? e.PropertyDescriptor.Name : null);
                }

                // Tells bound grids that this expression's column changed.
                OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, new ExpressionPropertyDescriptor<TransporterLogExpression, TransporterUsageRecord>(expression, host)));
            }
        }

        private void LogExpression_Inserted(object sender, LogExpressionEventSource<TransporterLogExpression>.ItemEventArgs e)
        {
            // Values collected when the expression was removed are given back to the records, and
            // then its column is announced as added.
            LogExpressionBase.ApplyStoredValues<TransporterUsageRecord>(e.GetSecondValue(), this, (record, value) =>
            {
                record.ExpressionValues.StoreResultUntyped(e.GetItem(), value);
            });

            OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new ExpressionPropertyDescriptor<TransporterLogExpression, TransporterUsageRecord>(e.GetItem(), host)));
        }

        private void LogExpression_Removed(object sender, LogExpressionEventSource<TransporterLogExpression>.ItemEventArgs e)
        {
            // Before the values are wiped, each record's value for the expression is collected
            // into the event's second value, so a later insert of the same expression can restore
            // it; records without a value are marked false.
            e.SetSecondValue(LogExpressionBase.CollectValues<TransporterUsageRecord>(this, record =>
            {
                LogExpressionBase.IExpressionValue value = null;
                if (record.ExpressionValues.TryGetResult(e.GetItem(), out value))
                {
                    return Tuple.Create(true, value);
                }
                return Tuple.Create(false, value);
            }, e.GetSecondValue()));

            // Values are removed from every record only after they have been collected, and then
            // the column is announced as deleted.
            foreach (TransporterUsageRecord record in this)
            {
                record.ExpressionValues.RemoveResult(e.GetItem());
            }

            OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new ExpressionPropertyDescriptor<TransporterLogExpression, TransporterUsageRecord>(e.GetItem(), host)));
        }

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            // A child list reached through a Color property gets no columns.
            if (listAccessors != null && listAccessors.Length > 0 && listAccessors[listAccessors.Length - 1].PropertyType.Equals(typeof(Color)))
            {
                return PropertyDescriptorCollection.Empty;
            }

            var propertyList = new List<PropertyDescriptor>();
            // Starts from the record type's own properties, taken from the shared static
            // collection.
            foreach (PropertyDescriptor p in propertyDescriptor)
            {
                propertyList.Add(p);
            }
            // The duration column goes right after EndTimeDisplay; if that column is missing,
            // FindIndex gives -1 and the duration becomes the first column.
            var index = propertyList.FindIndex(prop => prop.Name == PropertyNames<TransporterUsageRecord>.GetPropertyName<DateTime?>(r => r.EndTimeDisplay));
            propertyList.Insert(index+1, new ExpressionValueDescriptor(host));

            // We want to just show expressions for the current log
            if (host != null)
            {
                foreach (TransporterLogExpression definition in host.GetObjectDefinition().getResourceSettings())
                {
                    // One column per expression, appended after all record properties in the
                    // model's list order.
                    propertyList.Add(new ExpressionPropertyDescriptor<TransporterLogExpression, TransporterUsageRecord>(definition, host));
                }
            }

            return new PropertyDescriptorCollection(propertyList.ToArray());
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return null;
        }

        #endregion ITypedList Implementation

        /// <summary>
        /// Computed once for the record type and shared by every log; expression columns are added
        /// on each call, not here.
        /// </summary>
        static readonly PropertyDescriptorCollection propertyDescriptor = TypeDescriptor.GetProperties(typeof(TransporterUsageRecord));

        /// <summary>
        /// A PropertyDescriptor for displaying the duration of a record that has an end time.
        /// </summary>
        private class ExpressionValueDescriptor : DurationPropertyDescriptor 
        {
            public ExpressionValueDescriptor(IStatisticsSettings settings)
                : base(settings)
            {
            }

            public override Type ComponentType => typeof(TransporterUsageRecord);

            public override object GetValue(object component)
            {
                var o = component as TransporterUsageRecord;
                // Records without an end time show an empty duration.
                if (o != null && o.HasEndTime)
                {
                    return o.GetDurationHours(log);
                }
                return null;
            }
        }

        /// <summary>
        /// A Target Result returned for a single target result of a rider's records
        /// </summary>
        class TargetResult : ITargetResult
        {
            /// <summary>
            /// The rider id reported as Owner; every other member reads from targetResult.
            /// </summary>
            private readonly string owner;
            private readonly global::ModelHelpers.TargetResult targetResult;

            internal TargetResult(string owner, global::ModelHelpers.TargetResult targetResult)
            {
                this.owner = owner;
                this.targetResult = targetResult;
            }

            public ITarget Target => targetResult.Subject;

            public string Owner => owner;

            public double PlanValue => targetResult.PlanValue;

            public string PlanStatus => targetResult.PlanStatus;

            public double LowerBound => targetResult.LowerBound;

            public double UpperBound => targetResult.UpperBound;

            public double RiskAverage => targetResult.Mean;

            public double RiskProportionWithinBounds => targetResult.InBoundsFraction;

            public double RiskProportionAboveLowerBound => targetResult.NotBelowLowerFraction;

            public double RiskProportionBelowUpperBound => targetResult.NotAboveUpperFraction;

            public double RiskAboveLowerBoundProbability => targetResult.NotBelowLowerConfidence;

            public Color RiskAboveLowerBoundProbabilityColor => targetResult.BelowLowerColor;

            public double RiskBelowUpperBoundProbability => targetResult.NotAboveUpperConfidence;

            public Color RiskBelowUpperBoundProbabilityColor => targetResult.AboveUpperColor;

            public double RiskWithinBoundsProbability => targetResult.InBoundsConfidence;

            public Color RiskWithinBoundsProbabilityColor => targetResult.InBoundsColor;

            public double UpperPercentile => targetResult.LowerQuartile;

            public double LowerPercentile => targetResult.UpperQuartile;
        }
    }
}
