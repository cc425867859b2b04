/*
 * Tracks one state value over a model run as a time-weighted statistic, and can log each change
 * and stop the model on a condition. Initialize resolves the state and reads the instance's
 * settings at the start of a run, sets the confidence level at each replication start, and
 * subscribes to value changes once site objects are initialized. After that, every change,
 * scheduled implicit change or stale read ends in RecordSnapshot. It updates the statistic,
 * notifies observers, reschedules the next implicit change, writes log entries and checks the
 * stopping condition, in that order. Getters return NaN while the state is unresolved, and Clear
 * releases the subscription, the pooled event and the statistic.
 */
using System.Collections.Generic;
using System.Linq;

using App.Experiments;
using Bindings;
using Constraints;
using Descriptors;
using Localization;
using LogExpressions;
using Properties;
using PropertyGrid;
using Schedules;
using Steps2;
using Storage;

using Dorvetec;
using Dorvetec.Engine;
using Dorvetec.Engine.Statistics;
using Dorvetec.DorvetecEnums;

namespace App.Inventory
{
    internal class StateStatisticRunSpace : ElementRunSpace, IResultsDescriptor
    {
        /// <summary>
        /// Set in the constructor from the base's element definition; the as-cast leaves it null if
        /// that definition is another type.
        /// </summary>
        private readonly StateStatisticInstance instance;

        /// <summary>
        /// Resolved once per run in Initialize. Most readers check its status first, because the
        /// statistic exists only when resolution succeeded.
        /// </summary>
        private VariableBinding trackedValue;
        public VariableBinding GetTrackedValue()
        {
            return trackedValue;
        }

        private void SetTrackedValue(VariableBinding value)
        {

            trackedValue = value;

        }
        /// <summary>
        /// Created in Initialize only when the state resolves, and set to null in Clear.
        /// </summary>
        private TimeWeightedStatistic statistic;

        /// <summary>
        /// Feeds the FinalValue report. Returns NaN when the state is unresolved or not numeric;
        /// otherwise returns the state's current numeric value, read directly rather than from the
        /// statistic.
        /// </summary>
        public double GetSnapshotValue()
        {
            if ((int)GetTrackedValue().GetStatus() != (int)VariableBinding.ValueStatus.Resolved)
            {
                return double.NaN;
            }
            if (!GetTrackedValue().IsNumber)
            {
                return double.NaN;
            }
            return GetTrackedValue().NumericValue;
        }

        /// <summary>
        /// Other statistics notified alongside this one. The list is created on the first
        /// AddObserver, so RemoveObserver before any add does nothing. A duplicate add makes that
        /// observer record twice per change, and one remove takes out only one copy.
        /// </summary>
        private List<TimeWeightedStatistic> observers;
        internal void AddObserver(TimeWeightedStatistic reference)
        {

            if (observers == null)
            {
                observers = new List<TimeWeightedStatistic>();
            }

            observers.Add(reference);
        }

        internal void RemoveObserver(TimeWeightedStatistic reference)
        {

            if (observers != null)
            {
                observers.Remove(reference);
            }
        }

        /// <summary>
        /// Set from LogObservations at the start of a run.
        /// </summary>
        private bool isLogging;
        public bool IsLogging()
        {
            return isLogging;
        }

        private void SetLogging(bool value)
        {

            isLogging = value;

        }
        public StateStatisticRunSpace(ObjectRunSpace parent,
            ModelRun run,
            ModelElement definition) : base(parent, run, definition)
        {

            instance = ElementDefinition as StateStatisticInstance;

        }

        /// <summary>
        /// Subscribed to the tracked value. The argument is unused; only the reason passed on
        /// matters, because it lets observers hear about the change.
        /// </summary>
        private void OnTrackedValueChanged(StateInstance state)
        {

            RecordSnapshot(RecordStateSnapshotReason.ValueOrParameterChanged);

        }

        /// <summary>
        /// Pooled calendar event, rented on first need, that fires when a continuous value next
        /// changes on its own. It is reused across snapshots and returned in Clear.
        /// </summary>
        private CalendarEvent implicitChangeEvent;

        private void OnImplicitStateChange(CalendarEvent calendarEvent)
        {

            RecordSnapshot(RecordStateSnapshotReason.AccelerationDurationEnded);

        }

        /// <summary>
        /// Used by stale-read refreshes. The Unspecified reason skips observer notification but
        /// still runs the implicit-change, logging and stopping steps.
        /// </summary>
        internal void RecordSnapshot()
        {

            RecordSnapshot(RecordStateSnapshotReason.Unspecified);
        }

        /// <summary>
        /// Fixed at the start of a run; when false, the stopping condition is never evaluated.
        /// </summary>
        private bool stoppingConditionEnabled;
        /// <summary>
        /// The statistic is updated before anything else, so log entries and the stopping check
        /// follow it. Observers only hear about real value changes and ended implicit stretches,
        /// never Unspecified refreshes.
        /// </summary>
        private void RecordSnapshot(RecordStateSnapshotReason reason)
        {

            statistic.RecordSnapshot(reason);

            if (reason == RecordStateSnapshotReason.ValueOrParameterChanged ||
                reason == RecordStateSnapshotReason.AccelerationDurationEnded)
            {
                if (observers != null)
                {
                    foreach (TimeWeightedStatistic tallyRef in observers)
                    {
                        tallyRef.RecordSnapshot(reason);
                    }
                }
            }

            // Implicit state changes
            if (GetTrackedValue().IsContinuous)
            {
                // A future implicit-change time means the value will move by itself. The event is
                // rented once, kept inactive with its callback set, and given that time as its
                // priority. It is then scheduled or, if already queued, repositioned. Example: a
                // next change at 5.0 hours with the event queued for 4.0 moves it to 5.0. A time
                // not ahead of now unschedules any queued event.
                if (GetTrackedValue().Variable.TimeOfNextImplicitStateChange > GetModelContext().CurrentHours())
                {
                    if (implicitChangeEvent == null)
                    {
                        implicitChangeEvent = GetRunContext().GetEventPool().Rent();
                        implicitChangeEvent.SetActive(false);
                        implicitChangeEvent.SetCallback(OnImplicitStateChange);
                    }
                    implicitChangeEvent.SetPriority(GetTrackedValue().Variable.TimeOfNextImplicitStateChange);
                    if (!implicitChangeEvent.IsScheduled())
                    {
                        GetRunContext().Clock().Schedule(implicitChangeEvent);
                    }
                    else
                    {
                        GetRunContext().Clock().Reposition(implicitChangeEvent);
                    }
                }
                else if (implicitChangeEvent != null)
                {
                    GetRunContext().Clock().Unschedule(implicitChangeEvent);
                }
            }
            
            // Logging
            if (IsLogging())
            {
                // The snapshot tuple supplies the logged values. The type text is a time-series
                // type name, the value's own text for non-numeric states, or null for plain
                // numbers.
                ValueState tuple = GetTrackedValue().Snapshot();
                System.DateTime dateTime = GetModelContext().CurrentTime();

                string stateVarTypeStr = null;
                if (GetTrackedValue().Variable is ITimeSeriesSource)
                {
                    stateVarTypeStr = (GetTrackedValue().Variable as ITimeSeriesSource).GetTypeName();
                }
                else if (!GetTrackedValue().IsNumber)
                {
                    stateVarTypeStr = GetTrackedValue().Value.ToString();
                }

                // A continuous value that just changed and whose snapshot spans two values gets an
                // extra entry at the same time carrying the maximum. That entry comes before the
                // usual entry with the minimum. Example: minimum 3 and maximum 7 log 7 then 3;
                // equal values log once.
                if (GetTrackedValue().IsContinuous &&
                    reason == RecordStateSnapshotReason.ValueOrParameterChanged &&
                    tuple.minimum != tuple.maximum)
                {
                    GetRunContext().RecordStateObservation(
                        dateTime,
                        this,
                        ResultsObjectType,
                        ResultsObjectName,
                        ResultsFullDataSource,
                        ResultsCategory,
                        ResultsDataItem,
                        tuple.maximum,
                        tuple.lowerLimit,
                        tuple.hasValue ? tuple.upperLimit : (GetTrackedValue().IsNumber ? 0 : double.NaN),
                        GetTrackedValue().Unit,
                        stateVarTypeStr,
                        LoggingDisplayCategory);
                }

                // When the tuple has no value, the upper-limit argument falls back to 0 for
                // numbers and NaN otherwise.
                GetRunContext().RecordStateObservation(
                    dateTime,
                    this,
                    ResultsObjectType,
                    ResultsObjectName,
                    ResultsFullDataSource,
                    ResultsCategory,
                    ResultsDataItem,
                    tuple.minimum,
                    tuple.lowerLimit,
                    tuple.hasValue ? tuple.upperLimit : (GetTrackedValue().IsNumber ? 0 : double.NaN),
                    GetTrackedValue().Unit,
                    stateVarTypeStr,
                    LoggingDisplayCategory);
            }

            // Stop Condition
            if (stoppingConditionEnabled)
            {
                // The evaluated result is cast to double, and any value above zero stops the
                // model, with a trace line first when tracing is on. Because this step comes last,
                // the snapshot and log entries for the triggering change are already written.
                if ((double)(instance.GetStoppingCondition().Evaluate(this, ParentRunSpace)) > 0)
                {
                    if (this.TraceFlag)
                    {

                        string msg = string.Format(ResourceStrings.StateStatisticElementStoppingConditionDetected(), this.HierarchicalName);
                        this.traceMethod(null, ScopeKind.Scope0, msg);
                    }

                    this.GetModelContext().Stop(null);
                }
            }
        }

        /// <summary>
        /// Each of these getters returns NaN while the state is unresolved instead of touching the
        /// statistic, which is null in that case.
        /// </summary>
        public double GetMinimumValue()
        {
            if ((int)GetTrackedValue().GetStatus() != (int)VariableBinding.ValueStatus.Resolved)
            {
                return double.NaN;
            }
            return statistic.MinimumValue();
        }

        public double GetMaximumValue()
        {
            if ((int)GetTrackedValue().GetStatus() != (int)VariableBinding.ValueStatus.Resolved)
            {
                return double.NaN;
            }
            return statistic.MaximumValue();
        }

        public double GetAverageValue()
        {
            if ((int)GetTrackedValue().GetStatus() != (int)VariableBinding.ValueStatus.Resolved)
            {
                return double.NaN;
            }
            return statistic.TimeWeightedAverage();
        }

        public double GetHalfWidthValue()
        {
            if ((int)GetTrackedValue().GetStatus() != (int)VariableBinding.ValueStatus.Resolved)
            {
                return double.NaN;
            }
            return statistic.ConfidenceHalfWidth();
        }

        /// <summary>
        /// The last value is read from the minimum field of the statistic's stored state.
        /// </summary>
        public double GetLastValue()
        {
            if ((int)GetTrackedValue().GetStatus() != (int)VariableBinding.ValueStatus.Resolved)
            {
                return double.NaN;
            }
            return statistic.State().minimum;
        }

        /// <summary>
        /// Returns the stored state's value field. UpdateSnapshotIfStale compares it with current
        /// model hours to decide whether to record.
        /// </summary>
        public double GetLastSnapshotTime()
        {
            if ((int)GetTrackedValue().GetStatus() != (int)VariableBinding.ValueStatus.Resolved)
            {
                return double.NaN;
            }
            return statistic.State().value;
        }

        /// <summary>
        /// Units come from the tracked value, so the statistic functions report in the state's own
        /// units.
        /// </summary>
        public override Dorvetec.DorvetecEnums.UnitType DynamicUnits { get { return UnitType; } }

        /// <summary>
        /// Reports nothing for unresolved states or when ShouldReportStatistics declines. Otherwise
        /// it writes minimum, maximum, average, half-width and final value under the same data
        /// item, category and short data source.
        /// </summary>
        public override void GetReportedStatistics(IStatisticsArchive stats)
        {
            if (GetTrackedValue().GetStatus() != VariableBinding.ValueStatus.Resolved)
            {
                return;
            }

            if (!ShouldReportStatistics())
            {
                return;
            }
                        
            stats.ReportStatistic(
                ResultsDataItem,
                SummaryStatisticNames.Minimum,
                ResultsCategory,
                this,
                GetMinimumValue(),
                ResultsDataSource,
                StatisticsMode.Mode1,
                GetTrackedValue().Unit);

            stats.ReportStatistic(
                ResultsDataItem,
                SummaryStatisticNames.Maximum,
                ResultsCategory,
                this,
                GetMaximumValue(),
                ResultsDataSource,
                StatisticsMode.Mode1,
                GetTrackedValue().Unit);

            stats.ReportStatistic(
                ResultsDataItem,
                SummaryStatisticNames.Average,
                ResultsCategory,
                this,
                GetAverageValue(),
                ResultsDataSource,
                StatisticsMode.Mode1,
                GetTrackedValue().Unit);

            stats.ReportStatistic(
                ResultsDataItem,
                SummaryStatisticNames.HalfWidth,
                ResultsCategory,
                this,
                GetHalfWidthValue(),
                ResultsDataSource,
                StatisticsMode.Mode1,
                GetTrackedValue().Unit);

            stats.ReportStatistic(
                ResultsDataItem,
                SummaryStatisticNames.FinalValue,
                ResultsCategory,
                this,
                GetSnapshotValue(),
                ResultsDataSource,
                StatisticsMode.Mode1,
                GetTrackedValue().Unit);
        }

        /// <summary>
        /// Run-start settings are read first and the replication reset follows. The run-start
        /// subscription step is placed last, so on the first replication the statistic is already
        /// initialized before any snapshot reaches it.
        /// </summary>
        public override void Initialize(
            bool isStartOfRun,
            bool isStartOfReplication)
        {

            base.Initialize(isStartOfRun, isStartOfReplication);

            if (isStartOfRun)
            {

                // Resolution accepts any state data type; everything else in this block runs only
                // if it resolves.
                SetTrackedValue(ElementResolver.ResolveStateOfType(this, instance.GetStateVariableName(), ElementResolver.StateValueDataType.Any));

                if (GetTrackedValue().GetStatus() == VariableBinding.ValueStatus.Resolved)
                {
                    // Each text setting is trimmed of double quotes, spaces and tabs. A value
                    // entered with surrounding quotes, such as "Tank", becomes Tank, and one made
                    // only of quotes becomes empty and takes its default.
                    SetResultsDataSource(instance.GetDataSource().GetExpressionText(this, ParentRunSpace).Trim(new char[] { '\"', ' ', '\t' }));
                    if (string.IsNullOrEmpty(ResultsDataSource))
                    {
                        SetResultsDataSource(Name);
                    }

                    SetResultsCategory(instance.GetCategory().GetExpressionText(this, ParentRunSpace).Trim(new char[] { '\"', ' ', '\t' }));
                    if (string.IsNullOrEmpty(ResultsCategory))
                    {
                        SetResultsCategory(FlowStatisticNames.UserSpecified);
                    }

                    SetResultsDataItem(instance.GetDataItem().GetExpressionText(this, ParentRunSpace).Trim(new char[] { '\"', ' ', '\t' }));
                    // Records whether the data item fell back before the default name is filled
                    // in.
                    SetIsDefaultedResultsDataItem(string.IsNullOrEmpty(ResultsDataItem));
                    if (IsDefaultedResultsDataItem)
                    {
                        SetResultsDataItem(ElementStatisticNames.StateValue);
                    }

                    // Object type, object name and full source for logging all come from one
                    // lookup of the chosen data source.
                    StatisticsSourceInfo sourceInfo = GetStatisticsDataSourceInfo(ResultsDataSource);
                    SetResultsObjectType(sourceInfo.SourceCategory);
                    SetResultsObjectName(sourceInfo.SourceDescription);
                    SetResultsFullDataSource(sourceInfo.SourceName);

                    SetLoggingDisplayCategory(instance.GetDisplayCategory().GetExpressionText(this, ParentRunSpace).Trim(new char[] { '\"', ' ', '\t' }));
                    if (string.IsNullOrEmpty(LoggingDisplayCategory))
                    {
                        SetLoggingDisplayCategory(FlowStatisticNames.UserSpecified);
                    }

                    SetLogging(instance.GetLogObservations().ResolveBooleanValue(this, ParentRunSpace));

                    // Stopping is turned on when a condition is given; its value is checked on
                    // each update.
                    stoppingConditionEnabled = instance.GetStoppingCondition().HasValueFor(this, ParentRunSpace) == 1;

                    // The statistic is built here but initialized only at replication start, and
                    // only for numeric states.
                    statistic = new TimeWeightedStatistic(this);
                }
            }

            if (isStartOfReplication)
            {
                if (GetTrackedValue().GetStatus() == VariableBinding.ValueStatus.Resolved)
                {
                    // Non-numeric states never reach statistic.Initialize.
                    if (GetTrackedValue().IsNumber)
                    {
                        Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType ciLevel = (Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType)(instance.GetConfidenceLevel().GetEnumValue(this, ParentRunSpace));
                        // More than one required replication forces None. Otherwise, Default
                        // becomes None for zero replications and the run's confidence level for
                        // one, and explicit levels pass through unchanged. Example: Default with
                        // one replication uses the run's level; 95% with three replications
                        // becomes None.
                        if (((ElementRunSpace)ParentRunSpace).GetRunContext().ReplicationsRequired() > 1)
                        {
                            ciLevel = Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.None;
                        }
                        else
                        {
                            if (ciLevel == Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.Default)
                            {
                                if (((ElementRunSpace)ParentRunSpace).GetRunContext().ReplicationsRequired() == 0)
                                {
                                    ciLevel = Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.None;
                                }
                                else
                                {
                                    ciLevel = ((ElementRunSpace)ParentRunSpace).GetRunContext().ConfidenceLevel();
                                }
                            }
                        }

                        statistic.Initialize(ciLevel);

                        // On later replications, or when site objects were already ready, the
                        // statistic restarts its clock and records a first point directly,
                        // bypassing observers, logging and stopping. At run start with sites not
                        // yet ready, this waits for OnSiteObjectsInitialized.
                        if (!isStartOfRun || GetRunContext().SiteObjectsRunSpace().IsInitialized())
                        {
                            statistic.CaptureUpdateTime();
                            statistic.RecordSnapshot(RecordStateSnapshotReason.Unspecified);
                        }
                    }
                }
            }

            if (isStartOfRun)
            {
                if (GetTrackedValue().GetStatus() == VariableBinding.ValueStatus.Resolved)
                {
                    // If site objects are not ready, the subscription and first snapshot are
                    // deferred to the initialized handler, and Initialize returns here.
                    if (!GetRunContext().SiteObjectsRunSpace().IsInitialized())
                    {

                        GetRunContext().SiteObjectsRunSpace().AddInitializedHandler(new System.EventHandler(OnSiteObjectsInitialized));

                        return;
                    }

                    GetTrackedValue().Subscribe(OnTrackedValueChanged);
                    RecordSnapshot(RecordStateSnapshotReason.Unspecified);
                }
            }
        }

        /// <summary>
        /// Deferred run-start step. It captures the update time that the replication block skipped,
        /// then subscribes and records the first snapshot through the full RecordSnapshot path.
        /// </summary>
        private void OnSiteObjectsInitialized(object sender,
            System.EventArgs e)
        {

            statistic.CaptureUpdateTime();

            GetTrackedValue().Subscribe(OnTrackedValueChanged);
            RecordSnapshot(RecordStateSnapshotReason.Unspecified);
        }

        /// <summary>
        /// Unsubscribing is limited to resolved states, the only case that subscribes. The event is
        /// unscheduled, returned to the pool and nulled so the next run rents a fresh one, and
        /// base.Clear runs last.
        /// </summary>
        public override void Clear(DisplayMode mode)
        {

            if (GetTrackedValue().GetStatus() == VariableBinding.ValueStatus.Resolved)
            {
                GetTrackedValue().Unsubscribe(OnTrackedValueChanged);
            }

            if (implicitChangeEvent != null)
            {
                GetRunContext().Clock().Unschedule(implicitChangeEvent);
                GetRunContext().Clock().Pool().Return(implicitChangeEvent);
                implicitChangeEvent = null;
            }

            statistic = null;
            observers = null;

            base.Clear(mode);
        }

        public Dorvetec.DorvetecEnums.UnitType UnitType
        {
            get { return GetTrackedValue().Unit; }
        }

        /// <summary>
        /// These results fields are set only in Initialize at the start of a run after the state
        /// resolves. The logging calls and statistic reports read them.
        /// </summary>
        private string resultsObjectType;

        public string ResultsObjectType
        {
            get { return resultsObjectType; }
        }

        private void SetResultsObjectType(string value)
        {

            resultsObjectType = value;

        }
        private string resultsObjectName;

        public string ResultsObjectName
        {
            get { return resultsObjectName; }
        }

        private void SetResultsObjectName(string value)
        {

            resultsObjectName = value;

        }
        private string resultsDataSource;

        public string ResultsDataSource
        {
            get { return resultsDataSource; }
        }

        private void SetResultsDataSource(string value)
        {

            resultsDataSource = value;

        }
        private string resultsFullDataSource;

        public string ResultsFullDataSource
        {
            get { return resultsFullDataSource; }
        }

        private void SetResultsFullDataSource(string value)
        {

            resultsFullDataSource = value;

        }
        private string resultsCategory;

        public string ResultsCategory
        {
            get { return resultsCategory; }
        }

        private void SetResultsCategory(string value)
        {

            resultsCategory = value;

        }
        private string resultsDataItem;

        public string ResultsDataItem
        {
            get { return resultsDataItem; }
        }

        private void SetResultsDataItem(string value)
        {

            resultsDataItem = value;

        }
        private string loggingDisplayCategory;

        public string LoggingDisplayCategory
        {
            get { return loggingDisplayCategory; }
        }

        private void SetLoggingDisplayCategory(string value)
        {

            loggingDisplayCategory = value;

        }
        /// <summary>
        /// True when DataItem was empty and the StateValue default was substituted.
        /// </summary>
        private bool isDefaultedResultsDataItem;

        public bool IsDefaultedResultsDataItem
        {
            get { return isDefaultedResultsDataItem; }
        }

        private void SetIsDefaultedResultsDataItem(bool value)
        {

            isDefaultedResultsDataItem = value;

        }
    }
}
