/*
 * Holds periodic state statistic records as a bindable list and supplies the columns that
 * data-bound grids show. When built with a session, it listens for experiments being added, which
 * set the start time used for offsets. Unless auto refresh is switched off, it also follows the
 * model's route collection and element publisher, and turns expression edits, insertions and
 * removals into per-record result changes and column notifications. Records get their
 * back-reference to the log when they are inserted. The log can write itself in a binary format
 * and read records back through TableReader callbacks.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

using GalteZa;
using GalteZa.Extensions;

using Schedules;
using Scheduling;
using PropertyGrid;
using Properties2;
using App.Experiments;
using Descriptors;
using LogExpressions;
using ComponentExtensions;
using LicenseManager = Schedules.LicenseManager;

namespace PeriodicStatistics
{
    class PeriodicStateStatisticLog : BindingList<PeriodicStateStatisticRecord>, GalteZa.IPeriodicStateStatisticLog, ITypedList
    {
        /// <summary>
        /// May be null, through the parameterless constructor. The constructor, GetItemProperties
        /// and OnExperimentAdded check for that, but the export and RuntimeLogExpressions members
        /// assume a session exists.
        /// </summary>
        readonly ModelSession session;
        /// <summary>
        /// Stays DateTime.MinValue until an experiment is added or ReadBinary restores it. Records
        /// treat MinValue as no start and report offsets of 0.
        /// </summary>
        DateTime startTime;

        /// <summary>
        /// Computed once per type. GetItemProperties copies it into a new list on every call, so
        /// this shared collection is never changed.
        /// </summary>
        static readonly PropertyDescriptorCollection recordProperties = TypeDescriptor.GetProperties(typeof(PeriodicStateStatisticRecord));

        [Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
        public PeriodicStateStatisticLog() : this(null, false)
        {
        }
        public PeriodicStateStatisticLog(ModelSession data_source, bool DONT_AUTO_REFRESH = false) : base()
        {
            session = data_source;

            // The experiment-added handler is attached even when auto refresh is off, so the start
            // time still follows new runs.
            if (session != null)
                session.AddExperimentAddedHandler(OnExperimentAdded);

            if (!DONT_AUTO_REFRESH)
            {
                // These three subscriptions keep expression columns and stored results in step
                // with model edits. Without them, the grid columns stay as they were when first
                // built.
                if (session != null && session.GetObjectDefinition() != null)
                {
                    session.GetObjectDefinition().GetRouteCollection().ListChanged += OnLogExpressionsListChanged;
                    session.GetObjectDefinition().elementPublisherN.AddInsertedHandler(OnLogExpressionInserted);
                    session.GetObjectDefinition().elementPublisherN.AddChangedHandler(OnLogExpressionRemoved);
                }
            }
        }

        public ModelSession GetSource() { return session; }

        /// <summary>
        /// Only ItemChanged is acted on. The changed expression is looked up through the event's
        /// OldIndex. Each record then drops its stored result if RemoveResultIfReset decides to,
        /// given the changed property's name or null. Finally a PropertyDescriptorChanged event is
        /// raised so bound views rebuild that column.
        /// </summary>
        void OnLogExpressionsListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                var changed_item = session.GetObjectDefinition().GetRouteCollection()[e.OldIndex];

                foreach (var record in this)
                    record.Expressions.RemoveResultIfReset(changed_item, e.PropertyDescriptor != null ? e.PropertyDescriptor.Name : null);

                OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, new ExpressionPropertyDescriptor<PeriodicStateStatisticLogExpression, PeriodicStateStatisticRecord>(changed_item, session)));
            }
        }

        void OnLogExpressionInserted(object sender, LogExpressionEventSource<PeriodicStateStatisticLogExpression>.ItemEventArgs e)
        {
            // The event's second value carries the values gathered when the expression was
            // removed. ApplyStoredValues hands each record its value, which is stored against the
            // inserted expression before the new column is announced.
            LogExpressionBase.ApplyStoredValues(e.GetSecondValue(), this, (record, new_value) =>
            {
                record.Expressions.StoreResultUntyped(e.GetItem(), new_value);
            });

            OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new ExpressionPropertyDescriptor<PeriodicStateStatisticLogExpression, PeriodicStateStatisticRecord>(e.GetItem(), session)));
        }

        void OnLogExpressionRemoved(object NOT_USED, LogExpressionEventSource<PeriodicStateStatisticLogExpression>.ItemEventArgs e)
        {
            // Before results are deleted, each record's current result, if it has one, is gathered
            // with CollectValues, together with any value already on the event. The set is kept on
            // the event's second value so a later insertion can restore it. This must run before
            // the RemoveResult loop below.
            e.SetSecondValue(LogExpressionBase.CollectValues(this, entry => {
                LogExpressionBase.IExpressionValue result = null;
                if (entry.Expressions.TryGetResult(e.GetItem(), out result))
                    return Tuple.Create(true, result);

                return Tuple.Create(false, result);
            }, e.GetSecondValue()));
            foreach (var record in this)
                record.Expressions.RemoveResult(e.GetItem());

            OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new ExpressionPropertyDescriptor<PeriodicStateStatisticLogExpression, PeriodicStateStatisticRecord>(e.GetItem(), session)));
        }

        void OnExperimentAdded(object sender, EventArgs e)
        {
            // Takes the start time from the session's run settings each time an experiment is
            // added.
            if (session != null)
                startTime = session.GetRunSettings().StartTime;
        }

        internal DateTime GetStartTime() { return startTime; }

        protected override void InsertItem(int index, PeriodicStateStatisticRecord item)
        {
            // The log must be set before the base insert raises ListChanged. Otherwise bound views
            // could read offsets or expression values from a record without a log.
            item.SetLog(this);
            base.InsertItem(index, item);
        }

        //DevExpress does not refresh binding when a column is added through the data binding control, this is a
        //bodge to call internal bindinglist methods to refresh the binding manually
        internal void RefreshBindings() { ResetBindings(); }

        #region IDorvetecCollection implementation
        /// <summary>
        /// Explicit interface members read the underlying Items directly, so callers get the record
        /// without BindingList's own wrapping.
        /// </summary>
        IPeriodicStateStatisticRecord GalteZa.IDorvetecCollection<IPeriodicStateStatisticRecord>.this[int index] { get { return this.Items[index]; } }
        #endregion

        #region IEnumerable implementation
        IEnumerator<IPeriodicStateStatisticRecord> IEnumerable<IPeriodicStateStatisticRecord>.GetEnumerator()
        { return this.Items.GetEnumerator(); }
        #endregion

        #region IExportableLog implementation
        public IDataExportBindings ExportBindings
        {
            // Returns null when the license manager does not allow export, so export is disabled
            // through the binding rather than by an error.
            get { return LicenseManager.Create(session.GetAppContext()).AllowsExport() ? session.GetObjectDefinition().GetMetricTable() : null; }
        }
        public IDataExportResult ExportForInteractive() { return session.GetObjectDefinition().GetMetricTable().Export(TableExportReason.Interactive, null, null); }
        public IDataExportResult ExportForPlan() { return session.GetObjectDefinition().GetMetricTable().Export(TableExportReason.Plan, null, null); }
        #endregion

        public ILogExpressions RuntimeLogExpressions { get { return session.GetObjectDefinition().GetRouteCollection(); } }

        /// <summary>
        /// Layout: an int marker, the start time as DateTime.ToBinary, the expression count as
        /// Int16, each expression name, the record count as int, then each record. Record values
        /// are written in the order of logExpressions. Convert.ToInt16 throws OverflowException
        /// when there are more than 32767 expressions.
        /// </summary>
        public void WriteBinary(System.IO.BinaryWriter writer, PeriodicStateStatisticLogExpressions logExpressions)
        {
            writer.Write(257);

            writer.Write(startTime.ToBinary());

            writer.Write(Convert.ToInt16(logExpressions.Count));
            foreach (var expression in logExpressions)
                writer.Write(expression.GetExpressionName());

            writer.Write(this.Count);
            foreach (var record in this.Items)
                record.WriteRecordBinary(writer, logExpressions);
        }

        internal void ReadBinary(System.IO.BinaryReader reader, IStatisticsSettings makeup, PeriodicStateStatisticLogExpressions logExpressions, bool add_if_not_found = false)
        {
            ConversionContext new_elements = new ConversionContext();
            // TableReader drives three callbacks: one for the stored start time, one that builds
            // each record with a shared ConversionContext, and one for each expression cell. Every
            // record yielded is added through Add, which runs InsertItem and links it to this log.
            foreach (var record in TableReader.ReadResourceRecords<PeriodicStateStatisticRecord>(reader,
                                      (t) => { startTime = t; },
                                      (string n, DateTime st, DateTime et, string ot, string o, string e, string category, string di, double s, double en, double av, double min, double max, Dorvetec.DorvetecEnums.UnitType bz) =>
                                             new PeriodicStateStatisticRecord(n, st, et, ot, o, e, category, di, s, en, av, min, max, bz, new_elements),
                                      (PeriodicStateStatisticRecord target, string property_name, GalteZa.ExpressionDataFormat dataFormat, double dbNumber, long dbInteger, string dbText) =>
                                      {
                                          // Cell values are dropped when no expression collection
                                          // is given. They are also dropped when no expression has
                                          // a matching name and add_if_not_found is false.
                                          if (logExpressions != null)
                                          {
                                              PeriodicStateStatisticLogExpression found;

                                              if ((found = logExpressions.Find(e => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(e.GetExpressionName(), property_name))) == null)
                                              {
                                                  // A new expression is created with no model, named
                                                  // after the column and given the stored data format.
                                                  // It is appended, so later records with the same
                                                  // column find it instead of creating another.
                                                  if (add_if_not_found)
                                                  {
                                                      found = new PeriodicStateStatisticLogExpression(null);
                                                      found.SetExpressionName(property_name);
                                                      found.DataFormat = dataFormat;
                                                      logExpressions.Add(found);
                                                  }
                                              }
                                              if (found != null)
                                              {
                                                  // Builds a typed value from whichever of the number,
                                                  // integer or text fields the data format selects,
                                                  // then stores it on the record under the matched
                                                  // expression.
                                                  var log_created_value = LogExpressionBase.CreateValue(dataFormat, dbNumber, dbInteger, dbText);
                                                  target.Expressions.StoreResult(found, log_created_value);
                                              }
                                          }
                                      },
                                      null, null))
            {
                Add(record);
            }
        }

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            // When a binder asks for the properties of a Color-typed sub-property, no child
            // columns are offered.
            if (listAccessors != null && listAccessors.Length > 0 && listAccessors[listAccessors.Length - 1].PropertyType.Equals(typeof(System.Drawing.Color)))
                return PropertyDescriptorCollection.Empty;

            List<PropertyDescriptor> pdl = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor pd in recordProperties)
                pdl.Add(pd);

            // If the DisplayableEndTime column is not found, FindIndex returns -1 and the duration
            // column is inserted at position 0.
            int position = pdl.FindIndex(c => c.Name == PropertyNames<PeriodicStateStatisticRecord>.GetPropertyName(r => r.DisplayableEndTime)); 

            pdl.Insert(position + 1, new DurationPropertyDescriptor(session));
            // Each value column reads a raw record value and converts it from base units into the
            // units the session settings choose for that record's unit type.
            pdl.Add(new ValuePropertyDescriptor(session, "StartValue", d => d.Units, d => d.InitialValue));
            pdl.Add(new ValuePropertyDescriptor(session, "EndValue", d => d.Units, d => d.FinalValue));
            pdl.Add(new ValuePropertyDescriptor(session, "ValueChange", d => d.Units, d => d.ValueChange));
            pdl.Add(new ValuePropertyDescriptor(session, "Average", d => d.Units, d => d.AverageValue));
            pdl.Add(new ValuePropertyDescriptor(session, "Minimum", d => d.Units, d => d.MinimumValue));
            pdl.Add(new ValuePropertyDescriptor(session, "Maximum", d => d.Units, d => d.MaximumValue));

            pdl.Add(new UnitsPropertyDescriptor(session));

            if (session != null)
            {
                // One column is added for each expression in the route collection, in collection
                // order, after the fixed columns.
                foreach (PeriodicStateStatisticLogExpression v in session.GetObjectDefinition().GetRouteCollection())
                    pdl.Add(new ExpressionPropertyDescriptor<PeriodicStateStatisticLogExpression, PeriodicStateStatisticRecord>(v, session));
            }

            return new PropertyDescriptorCollection(pdl.ToArray());
        }

        class DurationPropertyDescriptor : global::Properties.DurationPropertyDescriptor
        {
            public DurationPropertyDescriptor(IStatisticsSettings what) : base(what) { }
            public override Type ComponentType { get { return typeof(PeriodicStateStatisticRecord); } }

            /// <summary>
            /// Shows a duration only for records whose IsOpen is true, meaning the end time is not
            /// DateTime.MaxValue. All other rows show an empty cell.
            /// </summary>
            public override object GetValue(object component)
            {
                PeriodicStateStatisticRecord record = component as PeriodicStateStatisticRecord;
                if (record != null && record.IsOpen)
                    return record.GetDurationInUnits(log);
                return null;
            }
        }
        class ValuePropertyDescriptor : DescriptorBase<PeriodicStateStatisticRecord, double>
        {
            private readonly IStatisticsSettings settings;
            private readonly Func<PeriodicStateStatisticRecord, Dorvetec.DorvetecEnums.UnitType> unitGetter; private readonly Func<PeriodicStateStatisticRecord, double> valueGetter;
            public ValuePropertyDescriptor(IStatisticsSettings makeup, string property, Func<PeriodicStateStatisticRecord, Dorvetec.DorvetecEnums.UnitType> what, Func<PeriodicStateStatisticRecord, double> how) :
              base(property, null) { settings = makeup; unitGetter = what; valueGetter = how; }

            public override object GetValue(object component)
            {
                PeriodicStateStatisticRecord g = component as PeriodicStateStatisticRecord;
                if (g != null)
                {
                    var units = unitGetter(g);
                    // Example: a record whose Units map to a different display unit has its raw
                    // base-unit value passed through FromBaseUnits with the session's conversion
                    // table before display.
                    return UnitConversions.FromBaseUnits(units, settings.GetUnitsFor(units), settings.UnitConversions, valueGetter(g));
                }
                return null;
            }

            /// <summary>
            /// The value columns are read-only: setting or resetting them does nothing.
            /// </summary>
            public override void SetValue(object component, object value) { } public override void ResetValue(object component) { }
            /// <summary>
            /// The column caption is the property name split at capital letters, so ValueChange is
            /// shown as separate words.
            /// </summary>
            public override string DisplayName { get { return Support.StringExtensions.SplitCamelCase(Name); } }
        }
        class UnitsPropertyDescriptor : DescriptorBase<PeriodicStateStatisticRecord, string>
        {
            private readonly IStatisticsSettings settings;
            public UnitsPropertyDescriptor(IStatisticsSettings makeup) : base("Units", null) { settings = makeup; }

            public override object GetValue(object component)
            {
                PeriodicStateStatisticRecord g = component as PeriodicStateStatisticRecord;
                if (g != null)
                {
                    // Shows the name of the display unit that the settings choose for the record's
                    // unit type, not the stored enum value.
                    return UnitConversions.UnitName(g.Units, settings.GetUnitsFor(g.Units));
                }
                return null;
            }

            public override void SetValue(object component, object value) { } public override void ResetValue(object component) { }
        }


        public string GetListName(PropertyDescriptor[] listAccessors) { return null; }
    }
}
