/*
 * A data-bindable list of resource usage records that also indexes them by resource id and owner
 * id. It exposes grid columns, including one for each log expression of the session's object
 * definition, and supplies per-owner target results, export bindings, and XML and binary
 * persistence. Inserting a record updates both indexes and gives the record this log as its time
 * origin. Every list change clears the cached target results so they are rebuilt on the next
 * access. Handlers attached in the constructor keep each record's stored expression values in step
 * with the expression list, and copy the run start time when an experiment is added.
 */
using GalteZa;
using GalteZa.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;

#pragma warning disable 612

namespace Properties
{
    /// <summary>
    /// Log of resource utilization by a model entity.
    /// </summary>
    internal class ResourceUsageLog : BindingList<Tables.ResourceUsageRecord>, IResourceUsageLog, IExportableLog, ITargetResults, ITypedList
    {
        /// <summary>
        /// Leaves the session null, so no handlers are attached.
        /// </summary>
        [Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
        public ResourceUsageLog() : this(null, false)
        {
        }

        private readonly App.Experiments.ModelSession _session;
        /// <summary>
        /// For each owner id the most recently inserted record wins.
        /// </summary>
        private Dictionary<string, Tables.ResourceUsageRecord> _byOwner = new Dictionary<string, Tables.ResourceUsageRecord>();
        /// <summary>
        /// For each resource id the most recently inserted record wins.
        /// </summary>
        private Dictionary<string, Tables.ResourceUsageRecord> _byResource = new Dictionary<string, Tables.ResourceUsageRecord>();
        private DateTime _startTime;
        private static readonly PropertyDescriptorCollection ItemProperties = TypeDescriptor.GetProperties(typeof(Tables.ResourceUsageRecord));
        private const string XmlElementName = "ResourceUsageLog";
        /// <summary>
        /// Lazily built cache of target rows; null means it must be rebuilt on the next access.
        /// </summary>
        private List<TargetResultRow> _targetResults;

        public ResourceUsageLog(App.Experiments.ModelSession entity, bool isStateLog = false, bool register = true)
        {
            _session = entity;
            // The start time is kept current only when register is true; otherwise it stays at its
            // default until a binary snapshot sets it.
            if ((_session != null) & register)
            {
                _session.AddExperimentAddedHandler(UpdateStartTime);
            }
            // State logs skip expression tracking, so their records receive no column or value
            // updates from expression edits.
            if ((!isStateLog && _session != null) && (_session.GetObjectDefinition() != null))
            {
                _session.GetObjectDefinition().getAnimationSettings().ListChanged += OnLogExpressionsChanged;
                _session.GetObjectDefinition().elementPublisherA.AddInsertedHandler(OnLogExpressionInserted);
                _session.GetObjectDefinition().elementPublisherA.AddChangedHandler(OnLogExpressionRemoved);
            }
        }

        public App.Experiments.ModelSession GetResourceSource()
        {
            return _session;
        }

        /// <summary>
        /// Returns null when no record with that owner id has been inserted.
        /// </summary>
        public Tables.ResourceUsageRecord FindByOwner(string ownerId)
        {
            Tables.ResourceUsageRecord rul = null;
            _byOwner.TryGetValue(ownerId, out rul);
            return rul;
        }

        public Tables.ResourceUsageRecord FindByResource(string resourceId)
        {
            Tables.ResourceUsageRecord rul = null;
            _byResource.TryGetValue(resourceId, out rul);
            return rul;
        }

        private void OnLogExpressionsChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
        {
            // Only care about up-to-date situation!
            if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                // For an edited expression, each record drops its stored result through
                // RemoveResultIfReset, given the changed property's name (null when there is
                // none). A PropertyDescriptorChanged notification then tells bound views to
                // refresh that column.
                var changedItem = _session.GetObjectDefinition().getAnimationSettings()[e.OldIndex];
                foreach (var state in this)
                {
                    state.ExpressionValues.RemoveResultIfReset(changedItem, e.PropertyDescriptor != null ? e.PropertyDescriptor.Name : null);
                }
                OnListChanged(new System.ComponentModel.ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, new Properties2.ExpressionPropertyDescriptor<Tables.ResourceLogExpression, Tables.ResourceUsageRecord>(changedItem, _session)));
            }
        }

        private void OnLogExpressionInserted(object sender, PropertyGrid.LogExpressionEventSource<Tables.ResourceLogExpression>.ItemEventArgs e)
        {
            // Values placed on the event args by an earlier removal are written back into the
            // records before the new column is announced.
            Properties2.LogExpressionBase.ApplyStoredValues<Tables.ResourceUsageRecord>(e.GetSecondValue(), this, (state, o) => state.ExpressionValues.StoreResultUntyped(e.GetItem(), o));
            OnListChanged(new System.ComponentModel.ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new Properties2.ExpressionPropertyDescriptor<Tables.ResourceLogExpression, Tables.ResourceUsageRecord>(e.GetItem(), _session)));
        }

        private void OnLogExpressionRemoved(object sender, PropertyGrid.LogExpressionEventSource<Tables.ResourceLogExpression>.ItemEventArgs e)
        {
            // Before the column goes away, every record's current value for the expression is
            // collected onto the event args; records without a value contribute a false flag. The
            // values are then deleted from the records.
            e.SetSecondValue(Properties2.LogExpressionBase.CollectValues<Tables.ResourceUsageRecord>(this, (state) =>
            {
                Properties2.LogExpressionBase.IExpressionValue value = null;
                if (state.ExpressionValues.TryGetResult(e.GetItem(), out value))
                {
                    return Tuple.Create(true, value);
                }
                return Tuple.Create<bool, Properties2.LogExpressionBase.IExpressionValue>(false, value);
            }, e.GetSecondValue()));

            foreach (var state in this)
            {
                state.ExpressionValues.RemoveResult(e.GetItem());
            }

            OnListChanged(new System.ComponentModel.ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new Properties2.ExpressionPropertyDescriptor<Tables.ResourceLogExpression, Tables.ResourceUsageRecord>(e.GetItem(), _session)));
        }

        private void UpdateStartTime(object sender, EventArgs e)
        {
            // Copied from the session's run settings whenever an experiment is added.
            _startTime = _session.GetRunSettings().StartTime;
        }

        internal DateTime GetStartTime()
        {
            return _startTime;
        }

        /// <summary>
        /// For internal use only; do not call.
        /// </summary>
        internal void RefreshBindings()
        {
            // ResetBindings raises a Reset notification, which through OnListChanged also clears
            // the target-result cache.
            ResetBindings();
        }

        protected override void InsertItem(int index, Tables.ResourceUsageRecord item)
        {
            // Both indexes are overwritten before the base insert, and the record's time origin is
            // set to this log.
            _byResource[item.ResourceId] = item;
            _byOwner[item.OwnerId] = item;
            item.SetTimeOrigin(this);
            base.InsertItem(index, item);
        }

        protected override void OnListChanged(System.ComponentModel.ListChangedEventArgs e)
        {
            base.OnListChanged(e);
            // Any change, including a single item's property change, discards the cached target
            // results.
            InvalidateTargetResults();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            _byOwner.Clear();
            _byResource.Clear();
        }

        #region IResourceUsageLog
        public ILogExpressions LogExpressions => _session.GetObjectDefinition().getAnimationSettings();

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            if ((listAccessors != null) && (listAccessors.Length != 0))
            {
                // For a nested list request, state details get their own descriptors and a Color
                // column gets no sub-columns.
                var finalAccessor = listAccessors[listAccessors.Length - 1];
                if (finalAccessor.PropertyType.Equals(typeof(Tables.ResourceUsageRecord.StateDetailList)))
                {
                    return Tables.ResourceUsageRecord.StateDetailList.GetItemPropertyDescriptors(_session);
                }
                else if (finalAccessor.PropertyType.Equals(typeof(System.Drawing.Color)))
                {
                    return PropertyDescriptorCollection.Empty;
                }
            }

            var props = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor prop in ResourceUsageLog.ItemProperties)
            {
                if (prop.Name == "EndTime")
                {
                    // EndTime is wrapped so that records without an end time show an empty value.
                    props.Add(new ResourceUsageLog.EndTimeDescriptor(prop));
                }
                else
                {
                    props.Add(prop);
                }
            }
            // The duration column is placed right after EndTime; if EndTime is absent, FindIndex
            // yields -1 and the column goes first.
            int index = props.FindIndex(pd => pd.Name == Scheduling.PropertyNames<Tables.ResourceUsageRecord>.GetPropertyName<DateTime>(r => r.EndTime));
            props.Insert(index + 1, new ResourceUsageLog.ComputedColumnDescriptor(_session));
            if (_session != null)
            {
                // One column for each log expression is appended after the fixed columns, only
                // when a session exists.
                foreach (Tables.ResourceLogExpression jani in _session.GetObjectDefinition().getAnimationSettings())
                {
                    props.Add(new Properties2.ExpressionPropertyDescriptor<Tables.ResourceLogExpression, Tables.ResourceUsageRecord>(jani, _session));
                }
            }
            return new PropertyDescriptorCollection(props.ToArray());
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return null;
        }
        #endregion

        #region IResourceUsageLog
        IResourceUsageRecord IDorvetecCollection<IResourceUsageRecord>.this[int index] => this[index];
        IEnumerator<IResourceUsageRecord> IEnumerable<IResourceUsageRecord>.GetEnumerator()
        {
            // Enumerates the underlying items, each exposed through the record interface.
            return new Expressions2.CastingEnumerator<Tables.ResourceUsageRecord, IResourceUsageRecord>(Items);
        }
        #endregion

        #region IExportableLog
        /// <summary>
        /// Null when the license does not allow runtime log expressions.
        /// </summary>
        public ILogExpressions RuntimeLogExpressions => (Schedules.LicenseManager.Create(_session.GetAppContext()).AllowsRuntimeLogExpressions() ? _session.GetObjectDefinition().getAnimationSettings() : null);
        /// <summary>
        /// Null when the license does not allow export.
        /// </summary>
        public IDataExportBindings ExportBindings => (Schedules.LicenseManager.Create(_session.GetAppContext()).AllowsExport() ? _session.GetObjectDefinition().GetStatisticsTable() : null);
        public IDataExportResult ExportForInteractive()
        {
            // Both exports go through the statistics table and differ only in the export reason.
            return _session.GetObjectDefinition().GetStatisticsTable().ExportData(TableExportReason.Interactive, null, null);
        }

        public IDataExportResult ExportForPlan()
        {
            return _session.GetObjectDefinition().GetStatisticsTable().ExportData(TableExportReason.Plan, null, null);
        }

        #endregion

        #region ITargetResults
        private List<TargetResultRow> GetTargetResults()
        {
            // Built once after each change. For every distinct owner id in item order, the log
            // expressions of the record indexed for that owner become rows. For example, owners A,
            // A, B yield rows from the second A record followed by rows from the B record.
            if (_targetResults == null)
            {
                _targetResults = new List<TargetResultRow>();
                foreach (var displayName in Items.Select(u => u.OwnerId).Distinct())
                {
                    foreach (ModelHelpers.TargetResult state in FindByOwner(displayName).EnumerateLogExpressions())
                    {
                        _targetResults.Add(new TargetResultRow(displayName, state));
                    }
                }
            }
            return _targetResults;
        }

        public void InvalidateTargetResults()
        {
            _targetResults = null;
        }

        int IDorvetecCollection<ITargetResult>.Count => GetTargetResults().Count;
        ITargetResult IDorvetecCollection<ITargetResult>.this[int index] => GetTargetResults()[index];
        IEnumerator<ITargetResult> IEnumerable<ITargetResult>.GetEnumerator() => GetTargetResults().GetEnumerator();

        /// <summary>
        /// Adapts a target result to ITargetResult and adds the owner id.
        /// </summary>
        private class TargetResultRow : ITargetResult
        {
            private string _owner;
            private ModelHelpers.TargetResult _result;

            internal TargetResultRow(string owner, ModelHelpers.TargetResult s)
            {
                _owner = owner;
                _result = s;
            }

            public ITarget Target => _result.Subject;
            public string Owner => _owner;
            public double PlanValue => _result.PlanValue;
            public string PlanStatus => _result.PlanStatus;
            public double LowerBound => _result.LowerBound;
            public double UpperBound => _result.UpperBound;
            public double RiskAverage => _result.Mean;
            public double RiskProportionWithinBounds => _result.InBoundsFraction;
            public double RiskProportionAboveLowerBound => _result.NotBelowLowerFraction;
            public double RiskProportionBelowUpperBound => _result.NotAboveUpperFraction;
            public double RiskAboveLowerBoundProbability => _result.NotBelowLowerConfidence;
            public Color RiskAboveLowerBoundProbabilityColor => _result.BelowLowerColor;
            public double RiskBelowUpperBoundProbability => _result.NotAboveUpperConfidence;
            public Color RiskBelowUpperBoundProbabilityColor => _result.AboveUpperColor;
            public Color RiskWithinBoundsProbabilityColor => _result.InBoundsColor;
            public double RiskWithinBoundsProbability => _result.InBoundsConfidence;
            public double UpperPercentile => _result.LowerQuartile;
            public double LowerPercentile => _result.UpperQuartile;
        }
        #endregion

        private class EndTimeDescriptor : WrappedPropertyDescriptor
        {
            public EndTimeDescriptor(PropertyDescriptor descriptor) : base(descriptor)
            {
            }

            /// <summary>
            /// Returns null for anything that is not a record, and for a record without an end
            /// time.
            /// </summary>
            public override object GetValue(object component)
            {
                var record = component as Tables.ResourceUsageRecord;
                if (record != null && record.HasEndTime)
                {
                    return baseDescriptor.GetValue(component);
                }
                return null;
            }
        }

        private class ComputedColumnDescriptor : DurationPropertyDescriptor
        {
            public ComputedColumnDescriptor(Descriptors.IStatisticsSettings settings) : base(settings)
            {
            }

            public override Type ComponentType => typeof(Tables.ResourceUsageRecord);

            /// <summary>
            /// Duration in units from GetDurationInUnits, or null until the record has an end time.
            /// </summary>
            public override object GetValue(object component)
            {
                var record = component as Tables.ResourceUsageRecord;
                if (record != null && record.HasEndTime)
                {
                    return record.GetDurationInUnits(log);
                }
                return null;
            }
        }

        public void WriteXml(XmlWriter writer, Xml.ItemsDocumentWriter ctx)
        {
            // An empty log writes nothing, not even an empty element.
            if (this.Count == 0)
            {
                return;
            }

            writer.WriteStartElement(ResourceUsageLog.XmlElementName);
            foreach (var rul in Items)
            {
                rul.WriteXml(writer);
            }
            writer.WriteEndElement();
        }

        public bool ReadXml(XmlReader reader, Xml.XmlReadContext ctx, Descriptors.IStatisticsSettings entity, Descriptors.TableCollection externalDatabase, ComponentExtensions.ConversionContext random)
        {
            // Each child is read as a record. The callback returns false when no record is
            // produced; otherwise the record is added, which indexes it.
            return Xml.XmlFormatter.ReadSimpleElement(reader, ResourceUsageLog.XmlElementName, null, r =>
            {
                var rul = Tables.ResourceUsageRecord.ReadXml(reader, entity, externalDatabase, random);
                if (rul != null) { Add(rul); return true; }
                return false;
            });
        }

        #region ILogSnapshottable

        /// <summary>
        /// Save the state of the resource usage log.
        /// </summary>
        public void WriteBinary(BinaryWriter writer, ExpressionPickupLog ctx)
        {
            // Layout: an int header, the start time as DateTime.ToBinary, the expression count as
            // Int16, each expression name, the record count as int, then each record.
            // Convert.ToInt16 throws OverflowException above 32767 expressions.
            writer.Write(257);
            writer.Write(_startTime.ToBinary());
            writer.Write(System.Convert.ToInt16(ctx.Count));
            foreach (Tables.ResourceLogExpression item in ctx)
            {
                writer.Write(item.GetExpressionName());
            }
            writer.Write(Count);
            foreach (var rul in this.Items)
            {
                rul.WriteBinary(writer, ctx);
            }
        }

        /// <summary>
        /// Restore the state of the resource usage log
        /// </summary>
        internal void ReadBinary(BinaryReader reader, Descriptors.IStatisticsSettings entity, Descriptors.TableCollection externalDatabase, ExpressionPickupLog ctx, bool shouldAddUnknownLogExpressions = false)
        {
            // One conversion context is shared by all records read in this call.
            var random = new ComponentExtensions.ConversionContext();
            // ReadSectionRecords drives the callbacks in turn: restore the start time, then build
            // each record with its color, units and update time. It then appends state details,
            // collects table references, assigns them and restores expression values. Each
            // returned record is added, which indexes it.
            foreach (var state in Scheduling.TableReader.ReadSectionRecords<Tables.ResourceUsageRecord, List<Descriptors.TableReference>>(reader,
                time => _startTime = time,
                (id, resourceId, ownerId, taskName, processName, taskId, hasBeenEnded, hasBeenUpdated, startTime, endTime, color,
                 idleTimeColor, remark, idlePercentage, overtimePercentage, unscheduledDownTimePercentage, stateColor, unitsOwned,
                 weightedUnits, updateTime, toolTip, objectUnderProcessingId, defaultAgentsId, actualAgentsId, allChecked)
                  => new Tables.ResourceUsageRecord(id, resourceId, ownerId, taskName, processName, taskId, hasBeenEnded, hasBeenUpdated, startTime, endTime,
                              color, idleTimeColor, remark, idlePercentage, overtimePercentage, unscheduledDownTimePercentage, entity,
                              toolTip, objectUnderProcessingId, defaultAgentsId, actualAgentsId, allChecked, random)
                {
                    resourceColor = stateColor,
                    currentUnitsOwned = unitsOwned,
                    timeWeightedUnits = weightedUnits,
                    lastUpdateTime = updateTime
                },
                (state, start, end, name, description, count) => state.stateChanges.Add(new Tables.ResourceUsageRecord.StateDetail(name, description, count, start, end)),
                state => new List<Descriptors.TableReference>(),
                (state, bxContexts, tableName, rowIndex) =>
                {
                    // Need to handle null external databases here and add in raw values if necessary.
                    if (externalDatabase == null)
                    {
                        // Without a table collection the reference keeps only the table name. With
                        // one, references to tables it cannot find are dropped.
                        bxContexts.Add(new Descriptors.TableReference(tableName, rowIndex));
                    }
                    else
                    {
                        var bxml = externalDatabase?.FindTable(tableName);
                        if (bxml != null)
                        {
                            bxContexts.Add(new Descriptors.TableReference(bxml, rowIndex));
                        }
                    }
                },
                (state, bxContext) => state.tableRows = bxContext.ToArray(),
                (state, name, dataFormat, value, timestamp, tag) =>
                {
                    // With no expression context every stored value is discarded.
                    if (ctx != null)
                    {
                        // Expressions are matched by name. When none is found and
                        // shouldAddUnknownLogExpressions is set, a parentless expression with that
                        // name and data format is added to the context; otherwise the value is
                        // skipped.
                        var bxml = ctx.Find(xbxml => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(xbxml.GetExpressionName(), name));
                        // Manufacture arbitrary lossless for unknown id's.
                        if (bxml == null)
                        {
                            if (shouldAddUnknownLogExpressions)
                            {
                                bxml = new Tables.ResourceLogExpression(null);
                                bxml.SetExpressionName(name);
                                bxml.DataFormat = dataFormat;
                                ctx.Add(bxml);
                            }
                        }
                        if (bxml != null)
                        {
                            var ac = Properties2.LogExpressionBase.CreateValue(dataFormat, value, timestamp, tag);
                            state.ExpressionValues.StoreResult(bxml, ac);
                        }
                    }
                },
                null,
                null))
            {
                // Add goes through InsertItem, so the restored record is indexed and gets its time
                // origin.
                Add(state);
            }
        }
        #endregion
    }
}
