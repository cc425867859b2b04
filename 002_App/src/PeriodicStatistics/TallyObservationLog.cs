/*
 * Keeps the rows of one tally observation log as a BindingList and gives grids and exporters a
 * column set built at run time. The columns are the record's own properties, a Value and Units
 * pair converted through the session's statistics settings, and one column per log expression of
 * the session's definition. The constructor subscribes to the session and its definition. When
 * expressions are inserted, removed or changed, per-record results are restored, cleared or reset,
 * and a PropertyDescriptor list change is raised for bound views. WriteTo and ReadFrom carry the
 * start time, expression names and rows in binary form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Dorvetec.DorvetecEnums;
using Dorvetec.Utils;
using GalteZa;
using GalteZa.Extensions;


namespace PeriodicStatistics
{
    /// <summary>
    /// This class acts as the Log object collection. That is, the class that will store the logged "rows" of data.
    /// The BindingList interface allows the platform to examine events that occur on the collection of data such as when items are added or removed
    /// </summary>
    internal class TallyObservationLog : BindingList<TallyObservationRecord>, ITallyObservationLog, IDorvetecCollection<ITallyObservationRecord>,
        IExportableLog, IRuntimeLog<ITallyObservationRecord>, ITypedList
    {
        // Model session that the log belongs to
        private readonly App.Experiments.ModelSession session;
        // Experiment definition start time that applies to this log
        private DateTime startTime;

        // DON'T CALL THIS CONSTRUCTOR DIRECTLY
        [Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
        public TallyObservationLog() : this(null, false) { }

        /// <summary>
        /// With a null session no handlers are attached and the start time stays DateTime.MinValue,
        /// which records report as a TimeOffset of 0. skipExpressionEvents skips only the
        /// expression subscriptions; the start-time handler is still attached.
        /// </summary>
        public TallyObservationLog(App.Experiments.ModelSession session, bool skipExpressionEvents = false)
        {
            this.session = session;
            if (this.session != null)
                this.session.AddExperimentAddedHandler(UpdateStartTime);
            if (!skipExpressionEvents && this.session != null)
            {
                if (this.session.GetObjectDefinition() != null)
                {
                    // The expression list's own change events cover edits to an expression. The
                    // publisher's inserted and changed events are routed to the insert and remove
                    // handlers.
                    this.session.GetObjectDefinition().GetNodeCollection().ListChanged += OnLogExpressionsListChanged;
                    this.session.GetObjectDefinition().elementPublisherL.AddInsertedHandler(OnLogExpressionInserted);
                    this.session.GetObjectDefinition().elementPublisherL.AddChangedHandler(OnLogExpressionRemoved);
                }
            }
        }

        public App.Experiments.ModelSession GetSource()
        {
            return session;
        }
        void OnLogExpressionsListChanged(object sender, ListChangedEventArgs args)
        {
            // Only ItemChanged is handled here; other change kinds are ignored.
            if (args.ListChangedType == ListChangedType.ItemChanged)
            {
                // The changed expression is found by args.OldIndex in the session's collection.
                // Each record may then drop its result depending on which property changed, with
                // null passed when there is no descriptor. Bound views are then told that this
                // column's descriptor changed.
                LogExpressions.TallyLogExpression cl = session.GetObjectDefinition().GetNodeCollection()[args.OldIndex];
                foreach (var dr in this)
                    dr.ExpressionValues.RemoveResultIfReset(cl, args.PropertyDescriptor != null ? args.PropertyDescriptor.Name : null);
                OnListChanged(
                    new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged,
                        new Properties2.ExpressionPropertyDescriptor<LogExpressions.TallyLogExpression, TallyObservationRecord>(cl, session)));
            }
        }

        void OnLogExpressionInserted(object sender, PropertyGrid.LogExpressionEventSource<LogExpressions.TallyLogExpression>.ItemEventArgs args)
        {
            // Values carried in the event's second value are spread back onto this log's records.
            // This lets an expression that was collected on removal get its results back when it
            // is inserted again.
            Properties2.LogExpressionBase.ApplyStoredValues(args.GetSecondValue(), this, (x, value) => x.ExpressionValues.StoreResultUntyped(args.GetItem(), value));
            OnListChanged(
                new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded,
                    new Properties2.ExpressionPropertyDescriptor<LogExpressions.TallyLogExpression, TallyObservationRecord>(args.GetItem(), session)));
        }

        void OnLogExpressionRemoved(object sender, PropertyGrid.LogExpressionEventSource<LogExpressions.TallyLogExpression>.ItemEventArgs args)
        {
            // Each record's result is gathered first, as true with the value or false when absent,
            // and put back on the event along with any value already there. This has to come
            // before RemoveResult below, or there would be nothing left to gather.
            args.SetSecondValue(Properties2.LogExpressionBase.CollectValues(this, x => {
                Properties2.LogExpressionBase.IExpressionValue df = null;
                return x.ExpressionValues.TryGetResult(args.GetItem(), out df) ? Tuple.Create(true, df) : Tuple.Create<bool, Properties2.LogExpressionBase.IExpressionValue>(false, df);
            }, args.GetSecondValue()));
            foreach (var dr in this)
                dr.ExpressionValues.RemoveResult(args.GetItem());

            OnListChanged(
                new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted,
                    new Properties2.ExpressionPropertyDescriptor<LogExpressions.TallyLogExpression, TallyObservationRecord>(args.GetItem(), session)));
        }

        /// <summary>
        /// Runs when an experiment is added to the session and copies the run settings' start time,
        /// which TimeOffset and WriteTo use.
        /// </summary>
        void UpdateStartTime(object sender, EventArgs args)
        {
            if (session != null)
            {
                startTime = session.GetRunSettings().StartTime;
            }
        }

        internal DateTime GetStartTime()
        {
            return startTime;
        }

        protected override void InsertItem(int index, TallyObservationRecord item)
        {
            // Every inserted record, including those added with Add, gets a back-reference to this
            // log. It needs that reference for TimeOffset and for resolving expression columns by
            // name.
            item.SetLog(this);
            base.InsertItem(index, item);
        }

        internal void RefreshBindings()
        {
            ResetBindings();
        }

        /// <summary>
        /// Computed once for the record type and reused by every GetItemProperties call.
        /// </summary>
        private static readonly PropertyDescriptorCollection recordProperties = TypeDescriptor.GetProperties(typeof(TallyObservationRecord));

        public void WriteTo(BinaryWriter writer, TallyLogExpressionCollection expressions)
        {
            // Layout: an int marker 0x101, the start time from ToBinary, the expression count as
            // Int16, each expression name, the row count as int, then each row through the
            // record's WriteTo. More than 32767 expressions makes Convert.ToInt16 throw
            // OverflowException.
            writer.Write(0x101);
            writer.Write(this.startTime.ToBinary());
            writer.Write(Convert.ToInt16(expressions.Count));
            foreach (LogExpressions.TallyLogExpression dr in expressions)
            {
                writer.Write(dr.GetExpressionName());
            }
            writer.Write(this.Count);
            foreach (var hr in Items)
            {
                hr.WriteTo(writer, expressions);
            }
        }

        internal void ReadFrom(BinaryReader reader, Descriptors.IStatisticsSettings settings, TallyLogExpressionCollection expressions, bool createMissing = false)
        {
            // One conversion context is shared by every record built during this read. TableReader
            // reports the start time through the first callback, builds each record through the
            // second, and passes each stored expression value to the third.
            ComponentExtensions.ConversionContext recordContext = new ComponentExtensions.ConversionContext();
            foreach (TallyObservationRecord gh in Scheduling.TableReader.ReadConnectorRecords<TallyObservationRecord>(reader, x => this.startTime = x,
                (time, objectType, objectName, dataSource, category, dataItem, value, unitType) =>
                    new TallyObservationRecord(time, objectType, objectName, dataSource, category, dataItem, value, unitType, recordContext),
                (record, expressionName, format, numericValue, integerValue, textValue) =>
                {
                    if (expressions != null)
                    {
                        // The stored name is matched against the collection with
                        // IsSameIgnoreCaseAlt.
                        LogExpressions.TallyLogExpression expression = expressions.Find(e => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(e.GetExpressionName(), expressionName));
                        // With createMissing, an unknown name adds a new expression with that name
                        // and the stored format, so later values with the same name find it.
                        // Without createMissing the value is dropped, and with a null collection
                        // every expression value is dropped.
                        if (expression == null & createMissing)
                        {
                            expression = new LogExpressions.TallyLogExpression(null);
                            expression.SetExpressionName(expressionName);
                            expression.DataFormat = format;
                            expressions.Add(expression);
                        }
                        if (expression != null)
                        {
                            // The value is rebuilt from the stored format plus the numeric,
                            // integer and text fields read from the stream.
                            Properties2.LogExpressionBase.IExpressionValue storedValue = Properties2.LogExpressionBase.CreateValue(format, numericValue, integerValue, textValue);
                            record.ExpressionValues.StoreResult(expression, storedValue);
                        }
                    }
                }, null, null))
                base.Add(gh);
        }

        /// <summary>
        /// Read-only Value column: the record's value is passed through FromBaseUnits to the unit
        /// the settings pick for its unit type. Components that are not records give null, and
        /// SetValue and ResetValue do nothing.
        /// </summary>
        private class ValueDescriptor : Scheduling.DescriptorBase<TallyObservationRecord, double>
        {
            private readonly Descriptors.IStatisticsSettings settings;

            public ValueDescriptor(Descriptors.IStatisticsSettings settings)
                : base("Value", null)
            {
                this.settings = settings;
            }

            public override object GetValue(object component)
            {
                TallyObservationRecord dr = component as TallyObservationRecord;
                if (dr != null)
                    return ComponentExtensions.UnitConversions.FromBaseUnits(dr.UnitType, settings.GetUnitsFor(dr.UnitType), settings.UnitConversions, dr.RecordedValue);
                return null;
            }
            public override void SetValue(object component, object value)
            {
            }
            public override void ResetValue(object component)
            {
            }
        }
        /// <summary>
        /// Units column: the name of the unit the settings pick for the record's unit type, which
        /// is the same unit the Value column converts to.
        /// </summary>
        private class UnitsDescriptor : Scheduling.DescriptorBase<TallyObservationRecord, string>
        {
            private readonly Descriptors.IStatisticsSettings settings;
            public UnitsDescriptor(Descriptors.IStatisticsSettings settings)
                : base("Units", null)
            {
                this.settings = settings;
            }
            public override object GetValue(object component)
            {
                TallyObservationRecord dr = component as TallyObservationRecord;
                if (dr != null)
                    return ComponentExtensions.UnitConversions.UnitName(dr.UnitType, settings.GetUnitsFor(dr.UnitType));
                return null;
            }
            public override void SetValue(object component, object value)
            {
            }
            public override void ResetValue(object component)
            {
            }

        }
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            // When a bound view asks for the members of a Color-typed property, it gets no
            // columns.
            if (listAccessors != null && listAccessors.Length > 0 && listAccessors[listAccessors.Length - 1].PropertyType.Equals(typeof(Color)))
            {
                return PropertyDescriptorCollection.Empty;
            }
            List<PropertyDescriptor> z = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor dr in recordProperties)
            {
                z.Add(dr);
            }
            // The session also serves as the statistics settings for the two unit columns.
            z.Add(new ValueDescriptor(session));
            z.Add(new UnitsDescriptor(session));
            // Expression columns follow in collection order. A null session, as with the
            // parameterless constructor, gives only the fixed columns.
            if (session != null)
            {
                foreach (LogExpressions.TallyLogExpression dr in session.GetObjectDefinition().GetNodeCollection())
                {
                    z.Add(new Properties2.ExpressionPropertyDescriptor<LogExpressions.TallyLogExpression, TallyObservationRecord>(dr, session));
                }
            }
            return new PropertyDescriptorCollection(z.ToArray());
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return null;
        }

        IEnumerator<ITallyObservationRecord> IEnumerable<ITallyObservationRecord>.GetEnumerator()
        {
            // Items holds the concrete record type; because IEnumerator<T> is covariant, its
            // enumerator also works as the interface-typed one.
            return Items.GetEnumerator();
        }

        ITallyObservationRecord IDorvetecCollection<ITallyObservationRecord>.this[int index]
        {
            get { return Items[index]; }
        }

        public ILogExpressions RuntimeLogExpressions { get { return session.GetObjectDefinition().GetNodeCollection(); } }

        public IDataExportBindings ExportBindings
        {
            // Export bindings are offered only when the license created for the session's app
            // context allows export; otherwise null is returned.
            get { return Schedules.LicenseManager.Create(session.GetAppContext()).AllowsExport() ? session.GetObjectDefinition().GetSummaryTable() : null; }
        }

        /// <summary>
        /// Both exports go through the definition's summary table and differ only in the export
        /// reason passed.
        /// </summary>
        public IDataExportResult ExportForInteractive() => session.GetObjectDefinition().GetSummaryTable().Export(TableExportReason.Interactive, null, null);

        public IDataExportResult ExportForPlan() => session.GetObjectDefinition().GetSummaryTable().Export(TableExportReason.Plan, null, null);
    }
}
