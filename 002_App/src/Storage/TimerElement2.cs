/*
 * Runs a timer element during a model run and raises the timer's event according to the interval
 * type. Time and TimeInState give the activity value to a CrossingScheduler. RateTable samples a
 * delay into a pooled calendar event. EventCount counts raises of another event. ArrivalTable lets
 * the nested ArrivalScheduler fire from table rows. Every path ends in Fire, which raises the
 * event and then calls ScheduleNext. The _needsSchedule flag makes ScheduleNext act once per fire
 * or reset. Initialize with resetState sets everything up, and Clear releases the subscriptions
 * and pooled resources.
 */
using System;
using System.Collections.Generic;
using App.Collections;
using App.Experiments;
using Bindings;
using Calendars;
using Constraints;
using Descriptors;
using Localization;
using LogExpressions;
using ModelElements;
using PeriodicStatistics;
using Properties;
using Tables;
using CrossDirection = Dorvetec.DorvetecEnums.CrossDirection;
using TimerIntervalType = Dorvetec.DorvetecEnums.TimerIntervalType;
using UnitType = Dorvetec.DorvetecEnums.UnitType;
using ErrorReporter = Properties.ErrorReporter;

namespace Storage;

/// <summary>Run-time state of a timer element that raises its event on a schedule.</summary>
internal class TimerElement2 : ElementRunSpace
{
    /// <summary>
    /// Every property read evaluates this definition against this run space and ParentRunSpace.
    /// </summary>
    private readonly TimerElement _definition;
    private int _fireCount;
    /// <summary>
    /// Fire and ResetTimer set this flag and ScheduleNext consumes it. An extra ScheduleNext call,
    /// such as the one from OnEnabledChanged, books nothing unless a fire or reset is still waiting
    /// for its schedule.
    /// </summary>
    private bool _needsSchedule;
    private readonly TableRowHandler _fireCallback;
    /// <summary>
    /// Stopping limits as read by ReadStoppingLimits. The event limit is the evaluated value
    /// clamped to the int range.
    /// </summary>
    private int _maximumEvents;
    private double _maximumTime;
    /// <summary>
    /// Makes the stopping-condition trace appear once per reset instead of on every ScheduleNext.
    /// </summary>
    private bool _stopTraced;
    private RuleVisitor _stateChangedHandler;
    /// <summary>
    /// Counts raises of _triggeringEvent since the last EventCount schedule. The timer fires when
    /// this count reaches _triggerCountTarget.
    /// </summary>
    private int _triggerCount;
    private int _triggerCountTarget;
    private readonly EventHandler<ScheduledEventArgs> _triggeringEventHandler;
    /// <summary>
    /// Holds the previous controller value, so OnEnabledChanged reacts only to real off-to-on or
    /// on-to-off changes.
    /// </summary>
    private bool _wasEnabled;
    private readonly EventHandler<ScheduledEventArgs> _resetEventHandler;
    /// <summary>
    /// Bound only for TimeInState while the timer is enabled. Its status and numeric value decide
    /// the activity rate.
    /// </summary>
    private VariableBinding _stateVariable;
    private EventSource _triggeringEvent;
    private TimerIntervalType _intervalType;
    /// <summary>
    /// Random stream index used for rate-table sampling. For ArrivalTable it is passed to the
    /// ArrivalScheduler.
    /// </summary>
    private int _randomStream;
    private ArrivalScheduler _arrivalScheduler;
    private RateTable _rateTable;
    /// <summary>
    /// One pooled calendar event, reused for every rate-table firing. Initialize rents it and Clear
    /// returns it.
    /// </summary>
    private CalendarEvent _rateTableEvent;
    private CrossingScheduler _intervalScheduler;
    private EventSource _resetEvent;
    /// <summary>
    /// Delay used by the latest schedule, kept so TraceNextEvent can report it. A value of
    /// double.Epsilon is handled separately in both scheduling and tracing.
    /// </summary>
    private double _currentInterval;
    /// <summary>
    /// Stays NaN until the first reset. While it is NaN, the time test in IsStopped compares
    /// against NaN and is false, so only the event limit can stop the timer.
    /// </summary>
    private double _lastResetTime = double.NaN;

    /// <summary>
    /// The state run spaces are read by position: slot 0 is the controller and slot 1 is the
    /// activity. The casts throw if a slot holds another type.
    /// </summary>
    public BooleanColumn GetController() => (BooleanColumn)StateRunSpaces[0];

    public CostValues GetActivity() => (CostValues)StateRunSpaces[1];

    public EventSource GetTimerState() => EventRunSpaces[0];

    /// <summary>
    /// The delegates are kept in fields, so the same instances are passed to
    /// AddHandler/RemoveHandler and Subscribe/Unsubscribe and each removal matches its addition.
    /// The controller subscription made here is not removed anywhere in this class.
    /// </summary>
    public TimerElement2(ObjectRunSpace owner, ModelRun modelRun, ModelElement element)
        : base(owner, modelRun, element)
    {
        _definition = ElementDefinition as TimerElement;
        _fireCallback = new TableRowHandler(OnTimerEvent);
        _resetEventHandler = new EventHandler<ScheduledEventArgs>(OnResetEvent);
        _triggeringEventHandler = new EventHandler<ScheduledEventArgs>(OnTriggeringEvent);
        _stateChangedHandler = new RuleVisitor(OnStateVariableChanged);
        GetController().AddSubscription(new RuleVisitor(OnEnabledChanged), default(StateInstance.NotificationScope?));
    }

    public int GetFireCount() => _fireCount;

    private void SetFireCount(int value) => _fireCount = value;

    /// <summary>
    /// Books the next firing for the current interval type. It returns at once unless
    /// _needsSchedule is set, and it clears the flag before doing anything else. When the timer is
    /// enabled but stopped, it traces the stop once and cancels any pending crossing instead of
    /// scheduling.
    /// </summary>
    private void ScheduleNext()
    {
        if (!_needsSchedule)
            return;

        _needsSchedule = false;
        if (GetController().GetValue() && IsStopped)
        {
            if (!_stopTraced)
            {
                if (TraceFlag)
                {
                    string message = string.Format(ResourceStrings.TraceTimerElementStoppingConditionDetected(), HierarchicalName);
                    traceMethod(null, ScopeKind.Scope0, message);
                }
                _stopTraced = true;
            }
            // Only the crossing-based types have a pending schedule to cancel here. A rate-table
            // event is simply not booked again.
            if (_intervalType == TimerIntervalType.Time || _intervalType == TimerIntervalType.TimeInState)
                _intervalScheduler.Cancel();
            return;
        }

        switch (_intervalType)
        {
            case TimerIntervalType.EventCount:
                if (_triggeringEvent != null)
                {
                    // EventCount counting restarts from zero on every schedule.
                    _triggerCount = 0;
                    double count = (double)_definition.GetTriggeringEventCount().Evaluate(this, ParentRunSpace);
                    // Clamping before the cast keeps it from overflowing. For example, 3e10
                    // becomes int.MaxValue and -3e10 becomes int.MinValue.
                    if (count > int.MaxValue)
                        _triggerCountTarget = int.MaxValue;
                    else if (count < int.MinValue)
                        _triggerCountTarget = int.MinValue;
                    else
                        _triggerCountTarget = (int)count;

                    // A negative target is reported but kept. The run option below changes only an
                    // exact zero to one.
                    if (_triggerCountTarget < 0)
                    {
                        ErrorReporter.ReportPropertyError(this, _definition.GetTriggeringEventCount(),
                            string.Format(ResourceStrings.ErrorNegativeValueException(), _triggerCountTarget.ToString(), string.Empty, _definition.GetTriggeringEventCount().GetDisplayName()));
                    }
                    if (_triggerCountTarget == 0 && GetRunContext().AutomaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOne())
                        _triggerCountTarget = 1;
                }
                break;

            case TimerIntervalType.RateTable:
                if (_rateTable != null)
                {
                    // The scale factor is floored at zero. The uniform draw and the current hour
                    // go to the rate table, which returns the delay until the next event. For
                    // example, a delay of 0.5 sampled at hour 10 sets the event priority to 10.5.
                    double scaleFactor = Math.Max((double)_definition.GetRateScaleFactor().Evaluate(this, ParentRunSpace), 0d);
                    double uniform = GetRunContext().EventRegistry().GetStream(_randomStream).Uniform(0d, 1d, GetRunContext().RandomnessDisabled());
                    _currentInterval = _rateTable.SampleTimeToEvent(uniform, GetModelContext().CurrentHours(), scaleFactor, GetRunContext().RandomnessDisabled());
                    _rateTableEvent.SetPriority(GetModelContext().CurrentHours() + _currentInterval);
                    GetModelContext().Schedule(_rateTableEvent);
                }
                break;

            case TimerIntervalType.Time:
            case TimerIntervalType.TimeInState:
                // The first firing after a reset (fire count 0) waits the time offset, and later
                // firings wait the time interval. A negative value is reported and still passed
                // on.
                _currentInterval = (double)(GetFireCount() == 0
                    ? _definition.GetTimeOffset().Evaluate(this, ParentRunSpace)
                    : _definition.GetTimeInterval().Evaluate(this, ParentRunSpace));
                if (_currentInterval < 0d)
                {
                    ErrorReporter.ReportPropertyError(this, GetFireCount() == 0 ? _definition.GetTimeOffset() : _definition.GetTimeInterval(),
                        string.Format(ResourceStrings.ErrorNegativeValueException(),
                            GetRunContext().ScaleToDisplayUnits(_currentInterval, UnitType.Time).ToString(),
                            GetRunContext().GetDisplayUnitName(UnitType.Time) + " ",
                            GetFireCount() == 0 ? _definition.GetTimeOffset().GetDisplayName() : _definition.GetTimeInterval().GetDisplayName()));
                }
                // double.Epsilon is passed on as a zero delay with the first integer argument set
                // to 2 instead of 3. Any other interval is passed unchanged.
                _intervalScheduler.Schedule(_currentInterval == double.Epsilon ? 0d : _currentInterval, CrossDirection.Positive, _fireCallback, this,
                    _currentInterval == double.Epsilon ? 2 : 3, 3, false);
                break;

            case TimerIntervalType.ArrivalTable:
                break;
        }

        // Tracing runs after every schedule, including EventCount and ArrivalTable, which book
        // nothing here.
        TraceNextEvent();
    }

    /// <summary>
    /// Calendar callback shared by the crossing scheduler and the rate-table event.
    /// </summary>
    private void OnTimerEvent(CalendarEvent calendarEvent)
    {
        Fire();
    }

    /// <summary>
    /// Common firing path for every interval type. ArrivalScheduler supplies the optional table
    /// arguments, so the raised event carries the arrival row.
    /// </summary>
    private void Fire(BoundTable table = null, int rowIndex = -1, ObjectRunSpace rowContext = null)
    {
        // The flag is set whether or not the event is raised, so ScheduleNext below always
        // evaluates the next step.
        _needsSchedule = true;
        // Limits are re-read only while the timer is not stopped, so once a limit is hit it stays
        // hit until ResetTimer.
        if (!IsStopped)
            ReadStoppingLimits();

        if (GetController().GetValue() && !IsStopped)
        {
            if (TraceFlag)
            {
                string message = string.Format(ResourceStrings.TraceTimerElementFiringEvent(), GetTimerState().GetHierarchicalName());
                traceMethod(null, ScopeKind.Scope0, message);
            }
            // The count goes up before ScheduleNext tests IsStopped. For example, with maximum
            // events 3, the third firing sets the count to 3 and the ScheduleNext that follows
            // sees the timer stopped.
            SetFireCount(GetFireCount() + 1);
            // Restarts the activity at zero, so the next interval is measured from this firing.
            GetActivity().ResetSegment(0d, GetActivityRate());
            if (table != null)
                GetTimerState().Raise(ParentRunSpace, table, rowContext, rowIndex);
            else
                GetTimerState().Raise(ParentRunSpace);
        }

        ScheduleNext();
    }

    /// <summary>
    /// Returns the rate at which the activity grows. It is 0 when the timer is disabled. For
    /// TimeInState it is 1 only while the state variable has the default status and its value
    /// equals the evaluated state value, and 0 otherwise. Every other type uses 1.
    /// </summary>
    private double GetActivityRate()
    {
        if (!GetController().GetValue())
            return 0d;

        if (_intervalType == TimerIntervalType.TimeInState)
        {
            if (_stateVariable.GetStatus() == default && _stateVariable.NumericValue == (double)_definition.GetStateValue().Evaluate(this, ParentRunSpace))
                return 1d;
            return 0d;
        }
        return 1d;
    }

    /// <summary>
    /// Re-evaluates the maximum events and maximum time expressions, whose values can change
    /// between reads.
    /// </summary>
    private void ReadStoppingLimits()
    {
        double maximumEvents = (double)_definition.GetMaximumEvents().Evaluate(this, ParentRunSpace);
        if (maximumEvents > int.MaxValue)
            _maximumEvents = int.MaxValue;
        else if (maximumEvents < int.MinValue)
            _maximumEvents = int.MinValue;
        else
            _maximumEvents = (int)maximumEvents;

        _maximumTime = (double)_definition.GetMaximumTime().Evaluate(this, ParentRunSpace);
        if (_maximumTime < 0d)
        {
            ErrorReporter.ReportPropertyError(this, _definition.GetMaximumTime(),
                string.Format(ResourceStrings.ErrorNegativeValueException(),
                    GetRunContext().ScaleToDisplayUnits(_maximumTime, UnitType.Time).ToString(),
                    GetRunContext().GetDisplayUnitName(UnitType.Time) + " ",
                    _definition.GetMaximumTime().GetDisplayName()));
        }
    }

    /// <summary>
    /// True once the fire count reaches the event limit, or once the time since the last reset
    /// reaches the time limit.
    /// </summary>
    private bool IsStopped =>
        GetFireCount() >= _maximumEvents || GetModelContext().CurrentHours() - _lastResetTime >= _maximumTime;

    /// <summary>
    /// Changes only the activity's start rate, which pauses or resumes time-in-state accumulation
    /// without restarting it.
    /// </summary>
    private void OnStateVariableChanged(StateInstance state)
    {
        GetActivity().StartValue = GetActivityRate();
        TraceNextEvent();
    }

    /// <summary>
    /// Fires only when the incremented count equals the target exactly. After firing, ScheduleNext
    /// resets the count.
    /// </summary>
    private void OnTriggeringEvent(object sender, ScheduledEventArgs e)
    {
        _triggerCount++;
        if (_triggerCount == _triggerCountTarget)
            Fire();
    }

    /// <summary>
    /// Writes a trace of what is awaited next, but only when tracing is on and the timer is
    /// enabled. Types with nothing pending return without tracing.
    /// </summary>
    private void TraceNextEvent()
    {
        if (!TraceFlag || !GetController().GetValue())
            return;

        string message;
        switch (_intervalType)
        {
            case TimerIntervalType.EventCount:
                if (_triggeringEvent == null)
                    return;
                message = string.Format(ResourceStrings.TraceTimerElementTriggeringEventCountUntilNextEvent(),
                    _triggeringEvent.GetHierarchicalName(), HierarchicalName, (_triggerCountTarget - _triggerCount).ToString());
                break;

            case TimerIntervalType.RateTable:
                if (_rateTable == null)
                    return;
                message = string.Format(ResourceStrings.TraceTimerElementTimeUntilNextEvent(), HierarchicalName,
                    GetRunContext().ScaleToDisplayUnits(_rateTableEvent.Priority() - GetModelContext().CurrentHours(), UnitType.Time).ToString(),
                    GetRunContext().GetDisplayUnitName(UnitType.Time));
                break;

            case TimerIntervalType.Time:
                message = _currentInterval == double.Epsilon
                    ? string.Format(ResourceStrings.TraceTimerElementEpsilonTimeUntilNextEvent(), HierarchicalName, GetRunContext().GetDisplayUnitName(UnitType.Time))
                    : string.Format(ResourceStrings.TraceTimerElementTimeUntilNextEvent(), HierarchicalName,
                        GetRunContext().ScaleToDisplayUnits(_currentInterval, UnitType.Time).ToString(),
                        GetRunContext().GetDisplayUnitName(UnitType.Time));
                break;

            case TimerIntervalType.TimeInState:
                // Nothing is traced while the state variable is not bound with default status, or
                // while the activity rate is zero, that is, while the timer is not in the watched
                // state.
                if (_stateVariable.GetStatus() != default || !(GetActivity().StartValue > 0d))
                    return;
                if (_currentInterval != double.Epsilon)
                {
                    message = string.Format(ResourceStrings.TraceTimerElementTimeInStateUntilNextEvent(),
                        _stateVariable.QualifiedName(this),
                        _stateVariable.NumericValue.ToString(),
                        HierarchicalName,
                        GetRunContext().ScaleToDisplayUnits(_currentInterval, UnitType.Time).ToString(),
                        GetRunContext().GetDisplayUnitName(UnitType.Time));
                }
                else
                {
                    message = string.Format(ResourceStrings.TraceTimerElementEpsilonTimeInStateUntilNextEvent(),
                        _stateVariable.QualifiedName(this),
                        _stateVariable.NumericValue.ToString(),
                        HierarchicalName,
                        GetRunContext().GetDisplayUnitName(UnitType.Time));
                }
                break;

            default:
                return;
        }

        traceMethod(null, ScopeKind.Scope0, message);
    }

    /// <summary>
    /// Acts only on changes, using _wasEnabled. Disabling drops the trigger subscriptions and sets
    /// the activity rate to zero. Enabling resubscribes, restores the rate and calls ScheduleNext,
    /// which books only if a fire or reset left _needsSchedule set.
    /// </summary>
    private void OnEnabledChanged(StateInstance state)
    {
        if (!GetController().GetValue() && _wasEnabled)
        {
            UnsubscribeTriggers();
            GetActivity().StartValue = 0d;
        }
        else if (GetController().GetValue() && !_wasEnabled)
        {
            SubscribeTriggers();
            GetActivity().StartValue = GetActivityRate();
            ScheduleNext();
        }
        _wasEnabled = GetController().GetValue();
    }

    private void OnResetEvent(object sender, ScheduledEventArgs e)
    {
        ResetTimer();
    }

    /// <summary>
    /// Starts a fresh cycle. Any booked rate-table event is withdrawn, the limits are re-read, the
    /// fire count and activity return to zero, and the reset time becomes now. Scheduling happens
    /// at once when the timer is enabled; for RateTable it happens even while disabled.
    /// </summary>
    private void ResetTimer()
    {
        if (TraceFlag && GetController().GetValue())
        {
            string message = string.Format(ResourceStrings.TraceTimerElementResettingTimer(), HierarchicalName);
            traceMethod(null, ScopeKind.Scope0, message);
        }

        _needsSchedule = true;
        if (_rateTableEvent != null)
            GetModelContext().Unschedule(_rateTableEvent);

        ReadStoppingLimits();
        _stopTraced = false;
        SetFireCount(0);
        GetActivity().ResetSegment(0d, GetActivityRate());
        _lastResetTime = GetModelContext().CurrentHours();

        if (GetController().GetValue() || _intervalType == TimerIntervalType.RateTable)
            ScheduleNext();
    }

    /// <summary>
    /// Resolves and subscribes the trigger for the current type. A state binding that reports the
    /// default status, or a non-null triggering event, counts as already subscribed, so repeated
    /// calls add no second subscription.
    /// </summary>
    private void SubscribeTriggers()
    {
        if (_intervalType == TimerIntervalType.TimeInState)
        {
            if (_stateVariable.GetStatus() != default)
            {
                _stateVariable = ElementResolver.ResolveStateOfType(this, _definition.GetStateVariableName(), ElementResolver.StateValueDataType.Number);
                if (_stateVariable.GetStatus() == default)
                    _stateVariable.Subscribe(_stateChangedHandler);
            }
        }
        else if (_intervalType == TimerIntervalType.EventCount && _triggeringEvent == null)
        {
            _triggeringEvent = ElementResolver.ResolveEvent(this, _definition.GetTriggeringEventName());
            if (_triggeringEvent != null)
                _triggeringEvent.AddHandler(_triggeringEventHandler);
        }
    }

    /// <summary>
    /// Reverses SubscribeTriggers and clears the binding or event, so the next enable resolves it
    /// again.
    /// </summary>
    private void UnsubscribeTriggers()
    {
        if (_intervalType == TimerIntervalType.TimeInState)
        {
            if (_stateVariable.GetStatus() == default)
            {
                _stateVariable.Unsubscribe(_stateChangedHandler);
                _stateVariable = VariableBinding.Empty;
            }
        }
        else if (_intervalType == TimerIntervalType.EventCount && _triggeringEvent != null)
        {
            _triggeringEvent.RemoveHandler(_triggeringEventHandler);
            _triggeringEvent = null;
        }
    }

    /// <summary>
    /// Setup runs only when resetState is true. Per-type resources come first, then the reset event
    /// is hooked, then ResetTimer starts the cycle, and last the controller takes its initial
    /// value.
    /// </summary>
    public override void Initialize(bool resetState, bool isFirstRun)
    {
        base.Initialize(resetState, isFirstRun);
        if (resetState)
        {
            _intervalType = (TimerIntervalType)_definition.GetIntervalType().GetEnumValue(this, ParentRunSpace);
            switch (_intervalType)
            {
                case TimerIntervalType.ArrivalTable:
                    // The stream expression is floored, so 2.7 gives stream 2. A negative result
                    // is reported.
                    _randomStream = (int)Math.Floor((double)_definition.GetRandomNumberStream().Evaluate(this, ParentRunSpace));
                    if (_randomStream < 0)
                    {
                        ErrorReporter.ReportPropertyError(this, _definition.GetRandomNumberStream(),
                            string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), _randomStream.ToString()));
                    }
                    // The scheduler object is created once and rebuilt on each reset-state
                    // initialization.
                    if (_arrivalScheduler == null)
                        _arrivalScheduler = new ArrivalScheduler(this);
                    _arrivalScheduler.BuildSchedule(_randomStream);
                    break;

                case TimerIntervalType.RateTable:
                    _randomStream = (int)Math.Floor((double)_definition.GetRandomNumberStream().Evaluate(this, ParentRunSpace));
                    if (_randomStream < 0)
                    {
                        ErrorReporter.ReportPropertyError(this, _definition.GetRandomNumberStream(),
                            string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), _randomStream.ToString()));
                    }
                    _rateTable = ElementResolver.ResolveRateTable(this, _definition.GetRateTable());
                    // Rented from the run's event pool and left inactive until ScheduleNext books
                    // it. Its callback is the same one the crossing scheduler uses.
                    _rateTableEvent = GetRunContext().GetEventPool().Rent();
                    _rateTableEvent.SetActive(false);
                    _rateTableEvent.SetCallback(_fireCallback);
                    break;

                case TimerIntervalType.Time:
                case TimerIntervalType.TimeInState:
                    // The crossing scheduler is built on the activity value, and ScheduleNext asks
                    // for a positive crossing of that value at the current interval. The activity
                    // grows at GetActivityRate, so for TimeInState, time spent outside the state
                    // adds nothing.
                    _intervalScheduler = new CrossingScheduler(GetActivity());
                    break;
            }

            _resetEvent = ElementResolver.ResolveEvent(this, _definition.GetResetEventName());
            if (_resetEvent != null)
                _resetEvent.AddHandler(_resetEventHandler);

            // ResetTimer runs before the controller is set, so with the controller still off it
            // leaves _needsSchedule set. If setting the value reaches OnEnabledChanged through the
            // constructor's subscription, that call subscribes the triggers and makes the first
            // schedule.
            ResetTimer();
            GetController().SetValue(_definition.GetInitiallyEnabled().Evaluate(this, ParentRunSpace).GetNumber() > 0d);
        }
    }

    /// <summary>
    /// For any non-default mode it releases the subscriptions, returns the pooled rate-table event
    /// and drops per-run state. It also clears _wasEnabled, so the next enable is seen as a change.
    /// The base class then runs for every mode.
    /// </summary>
    public override void Clear(DisplayMode mode)
    {
        if (mode != default(DisplayMode))
        {
            UnsubscribeTriggers();
            if (_rateTableEvent != null)
            {
                GetModelContext().Unschedule(_rateTableEvent);
                GetRunContext().GetEventPool().Return(_rateTableEvent);
            }
            _rateTableEvent = null;

            if (_resetEvent != null)
                _resetEvent.RemoveHandler(_resetEventHandler);
            _resetEvent = null;

            _rateTable = null;
            // The arrival scheduler object is kept and only emptied, so Initialize can reuse it.
            _arrivalScheduler?.Reset();
            _intervalScheduler?.Cancel();
            _intervalScheduler = null;
            _lastResetTime = double.NaN;
            SetFireCount(0);
            _wasEnabled = false;
            _stopTraced = false;
        }
        base.Clear(mode);
    }

    /// <summary>Schedules timer events from the rows of an arrival table.</summary>
    private class ArrivalScheduler
    {
        private readonly TimerElement2 _timer;
        private readonly TimerElement _definition;
        private readonly ObjectRunSpace _parentRunSpace;
        private readonly ModelRun _modelRun;
        /// <summary>
        /// Binding for the arrival times: the table node, its context, and the property that holds
        /// each row's time.
        /// </summary>
        private NodeBinding _arrivalTimes;
        private bool _repeating;
        /// <summary>
        /// Length of one repeat cycle: the largest base arrival time over the rows, floored at
        /// zero. It is NaN when the pattern does not repeat.
        /// </summary>
        private double _repeatPeriod;
        /// <summary>
        /// Position in the sorted _arrivals list of the next first-occurrence arrival to book. Only
        /// one list entry is pending at a time.
        /// </summary>
        private int _nextArrivalIndex;
        private int _randomStream;
        /// <summary>
        /// Head of a singly linked free list of PooledArrival objects, linked through NextNode.
        /// </summary>
        private PooledArrival _freeArrivals;
        private readonly List<ScheduledArrival> _arrivals = new List<ScheduledArrival>();
        /// <summary>
        /// Arrivals currently booked on the clock, kept so Reset can release them.
        /// </summary>
        private readonly HashSet<PooledArrival> _pendingArrivals = new HashSet<PooledArrival>();
        /// <summary>
        /// For each row, the highest repeat occurrence already booked. It stops several same-slot
        /// arrivals from each booking the next cycle.
        /// </summary>
        private readonly Dictionary<int, int> _occurrences = new Dictionary<int, int>();

        public ArrivalScheduler(TimerElement2 timer)
        {
            _timer = timer;
            _definition = timer.ElementDefinition as TimerElement;
            _parentRunSpace = timer.ParentRunSpace;
            _modelRun = timer.GetRunContext();
        }

        /// <summary>
        /// Reads each included row once, expands it into timed arrivals, sorts them and books only
        /// the first. A missing node, a non-numeric property or zero rows leaves nothing scheduled.
        /// </summary>
        public void BuildSchedule(int randomStream)
        {
            _arrivalTimes = _definition.GetArrivalTimeProperty().ResolveValue(null, _parentRunSpace);
            if (_arrivalTimes == null || _arrivalTimes.Node == null || !(_arrivalTimes.Property is NumericProperty))
                return;

            // When the run option is on, only the row indexes returned by the fence lookup are
            // used. Otherwise every row of the table is used, in order.
            int[] rowIndices = _modelRun.ExcludeUnrelatedRowsInTimerArrivalTables()
                ? FenceLookup.FindFenceOut(_arrivalTimes.Node, _arrivalTimes.Context, _timer, _timer, _modelRun, StatisticsLevel.Level0, "Timer Initialization")
                    .GetRowIndexes(_arrivalTimes.Node, _arrivalTimes.Context)
                : null;
            int rowCount = rowIndices != null ? rowIndices.Length : _arrivalTimes.Node.GetTableInfo().Rows.Count;
            if (rowCount == 0)
                return;

            _repeating = (double)_definition.GetRepeatingArrivalPattern().Evaluate(_timer, _parentRunSpace) > 0d;
            _arrivals.Capacity = rowCount;
            double latestArrival = double.NaN;

            for (int i = 0; i < rowCount; i++)
            {
                int row = rowIndices != null ? rowIndices[i] : i;
                // Each row is evaluated in a pooled run context bound to that row, so per-row
                // expressions see their own row. The using block disposes the context.
                using (RunContext context = _modelRun.GetRunSpacePool().Rent(_parentRunSpace, _timer, _parentRunSpace, _arrivalTimes.Node, _arrivalTimes.Context, row))
                {
                    double arrivalTime = (double)_arrivalTimes.Node.GetTableInfo().Rows[row][_arrivalTimes.Property.PropertyIndex].Evaluate(context, _arrivalTimes.Context);
                    // A negative arrival time produces no arrival, but the row still counts toward
                    // the repeat period below.
                    if (arrivalTime >= 0d)
                    {
                        int eventsPerSlot;
                        double slotValue = Math.Floor((double)_definition.GetArrivalEventsPerTimeSlot().Evaluate(context, _parentRunSpace));
                        if (slotValue > int.MaxValue)
                            eventsPerSlot = int.MaxValue;
                        else if (slotValue < int.MinValue)
                            eventsPerSlot = int.MinValue;
                        else
                            eventsPerSlot = (int)slotValue;

                        // With one or more events per slot, each event gets its own deviation and
                        // a time floored at zero; for example, time 1.0 with deviation -1.5
                        // becomes 0. With zero or fewer, one IsSingle placeholder is added. It
                        // never fires but keeps the row's repeat chain going.
                        if (eventsPerSlot > 0)
                        {
                            // int.MaxValue here means the slot value was clamped, so the error is
                            // reported and the build stops before anything is scheduled.
                            if (eventsPerSlot == int.MaxValue)
                            {
                                ErrorReporter.ReportPropertyError(_timer, _definition.GetArrivalEventsPerTimeSlot(),
                                    string.Format(ResourceStrings.ErrorTimerArrivalEventsPerTimeSlotMaximumSizeLimitExceeded(),
                                        _timer.HierarchicalName, eventsPerSlot.ToString(), _definition.GetArrivalEventsPerTimeSlot().GetName()));
                                return;
                            }
                            for (int j = 0; j < eventsPerSlot; j++)
                            {
                                double deviation = !_modelRun.RandomnessDisabled()
                                    ? (double)_definition.GetArrivalTimeDeviation().Evaluate(context, _parentRunSpace)
                                    : 0d;
                                try
                                {
                                    _arrivals.Add(new ScheduledArrival(Math.Max(arrivalTime + deviation, 0d), row, false));
                                }
                                catch (OutOfMemoryException)
                                {
                                    // Running out of memory while expanding is reported with the
                                    // same message and also stops the build.
                                    ErrorReporter.ReportPropertyError(_timer, _definition.GetArrivalEventsPerTimeSlot(),
                                        string.Format(ResourceStrings.ErrorTimerArrivalEventsPerTimeSlotMaximumSizeLimitExceeded(),
                                            _timer.HierarchicalName, eventsPerSlot.ToString(), _definition.GetArrivalEventsPerTimeSlot().GetName()));
                                    return;
                                }
                            }
                        }
                        else
                        {
                            _arrivals.Add(new ScheduledArrival(arrivalTime, row, true));
                        }
                    }

                    // The repeat period uses each row's base time without deviation. When the
                    // pattern does not repeat the value is NaN, so latestArrival ends as NaN.
                    double baseArrivalTime = _repeating
                        ? (double)_arrivalTimes.Node.GetTableInfo().Rows[row][_arrivalTimes.Property.PropertyIndex].Evaluate(context, _arrivalTimes.Context).GetNumber()
                        : double.NaN;
                    if (double.IsNaN(latestArrival) || baseArrivalTime > latestArrival)
                        latestArrival = baseArrivalTime;
                }
            }

            // For example, rows at 2, 5 and 8 hours give a period of 8, so the row at 2 recurs at
            // 10, then 18, and so on.
            _repeatPeriod = !double.IsNaN(latestArrival) ? Math.Max(latestArrival, 0d) : double.NaN;
            _randomStream = randomStream;
            // Sorting by time and then by row makes equal times fire in row order.
            _arrivals.Sort(ScheduledArrival.Comparer);
            _nextArrivalIndex = 0;
            if (_arrivals.Count > 0)
                Schedule(_arrivals[0]);
        }

        private void Schedule(ScheduledArrival arrival)
        {
            Schedule(arrival.Time, arrival.Index, arrival.IsSingle, 0);
        }

        /// <summary>
        /// Takes a PooledArrival from the free list, or creates one if the list is empty, then
        /// books it and records it as pending.
        /// </summary>
        private void Schedule(double time, int rowIndex, bool isSingle, int occurrence)
        {
            PooledArrival arrival;
            if (_freeArrivals == null)
            {
                arrival = new PooledArrival(_modelRun, this);
            }
            else
            {
                arrival = _freeArrivals;
                _freeArrivals = arrival.NextNode;
                arrival.SetNextNode(null);
            }
            arrival.Schedule(time, rowIndex, isSingle, occurrence);
            _pendingArrivals.Add(arrival);
        }

        /// <summary>
        /// Handles one booked arrival. Its fields are copied first, because it goes back to the
        /// free list and a later Schedule call may reuse the same object.
        /// </summary>
        private void OnArrival(PooledArrival arrival)
        {
            int rowIndex = arrival.ArrivalIndex;
            bool isSingle = arrival.IsSingle;
            int occurrence = arrival.Occurrence;
            _pendingArrivals.Remove(arrival);
            ReturnToPool(arrival);

            // Only first-occurrence arrivals come from the sorted list, so only they advance it
            // and book the next list entry.
            if (occurrence == 0)
            {
                _nextArrivalIndex++;
                if (_nextArrivalIndex < _arrivals.Count)
                    Schedule(_arrivals[_nextArrivalIndex]);
            }

            if (_repeating)
            {
                // A row seen for the first time starts at repeat count 0.
                if (!_occurrences.TryGetValue(rowIndex, out int repeatCount))
                {
                    repeatCount = 0;
                    _occurrences.Add(rowIndex, repeatCount);
                }
                // Only arrivals of the newest booked occurrence book the next cycle. The first of
                // them raises the count, so its same-slot siblings skip this step. For example,
                // with period 8 and base time 2, occurrence 0 books occurrence 1 at 10.
                if (occurrence == repeatCount)
                {
                    repeatCount++;
                    using (RunContext context = _timer.GetRunContext().GetRunSpacePool().Rent(_parentRunSpace, _timer, _parentRunSpace, _arrivalTimes.Node, _arrivalTimes.Context, rowIndex))
                    {
                        double nextTime = _repeatPeriod * repeatCount
                            + (double)_arrivalTimes.Node.GetTableInfo().Rows[rowIndex][_arrivalTimes.Property.PropertyIndex].Evaluate(context, _arrivalTimes.Context);
                        // A cycle whose time already lies before the clock is dropped. Deviations
                        // here are floored at the current hour rather than at zero.
                        if (nextTime >= _modelRun.Clock().CurrentHours())
                        {
                            double eventsPerSlot = Math.Floor((double)_definition.GetArrivalEventsPerTimeSlot().Evaluate(context, _parentRunSpace));
                            if (eventsPerSlot > 0d)
                            {
                                for (int i = 0; i < eventsPerSlot; i++)
                                {
                                    double deviation = !_modelRun.RandomnessDisabled()
                                        ? (double)_definition.GetArrivalTimeDeviation().Evaluate(context, _parentRunSpace)
                                        : 0d;
                                    Schedule(Math.Max(nextTime + deviation, _modelRun.Clock().CurrentHours()), rowIndex, false, repeatCount);
                                }
                            }
                            else
                            {
                                Schedule(nextTime, rowIndex, true, repeatCount);
                            }
                        }
                    }
                    _occurrences[rowIndex] = repeatCount;
                }
            }

            // Placeholders never fire. Other arrivals may be skipped as no-shows: a probability
            // outside 0 to 1 is reported, and a draw from the stream at or below it skips the
            // firing. With randomness disabled, no draw is made.
            if (!isSingle)
            {
                bool noShow = false;
                if (!_modelRun.RandomnessDisabled())
                {
                    using (RunContext context = _timer.GetRunContext().GetRunSpacePool().Rent(_parentRunSpace, _timer, _parentRunSpace, _arrivalTimes.Node, _arrivalTimes.Context, rowIndex))
                    {
                        double probability = (double)_definition.GetArrivalNoShowProbability().Evaluate(context, _parentRunSpace);
                        if (probability < 0d || probability > 1d)
                        {
                            ErrorReporter.ReportPropertyError(_timer, _definition.GetArrivalNoShowProbability(),
                                string.Format(ResourceStrings.ErrorProbabilityValueOutOfRangeException(), probability.ToString()));
                        }
                        if (probability > 0d && _modelRun.EventRegistry().GetStream(_randomStream).Uniform(0d, 1d, false) <= probability)
                            noShow = true;
                    }
                }
                // Fires through the timer with the table node, row and context, so the raised
                // event carries this row.
                if (!noShow)
                    _timer.Fire(_arrivalTimes.Node, rowIndex, _arrivalTimes.Context);
            }
        }

        /// <summary>
        /// Pushes the object onto the head of the free list.
        /// </summary>
        private void ReturnToPool(PooledArrival arrival)
        {
            arrival.SetNextNode(_freeArrivals);
            _freeArrivals = arrival;
        }

        /// <summary>
        /// Withdraws every pending arrival, returning its calendar event and object to their pools,
        /// then forgets the schedule. The free list is kept for reuse.
        /// </summary>
        public void Reset()
        {
            foreach (PooledArrival arrival in _pendingArrivals)
                arrival.Release();

            _arrivalTimes = null;
            _arrivals.Clear();
            _pendingArrivals.Clear();
            _occurrences.Clear();
        }

        /// <summary>An arrival read from a table row, ordered by time and then by row.</summary>
        private struct ScheduledArrival
        {
            public readonly double Time;
            public readonly int Index;
            public readonly bool IsSingle;

            public ScheduledArrival(double time, int index, bool isSingle)
            {
                Time = time;
                Index = index;
                IsSingle = isSingle;
            }

            public static Comparer<ScheduledArrival> Comparer => _timeComparer;

            /// <summary>
            /// Orders arrivals by time, and by row index when times tie.
            /// </summary>
            private static readonly Comparer<ScheduledArrival> _timeComparer = Comparer<ScheduledArrival>.Create((x, y) =>
            {
                int result = x.Time.CompareTo(y.Time);
                if (result != 0)
                    return result;
                return x.Index.CompareTo(y.Index);
            });
        }

        /// <summary>A reusable calendar entry for one pending arrival.</summary>
        private class PooledArrival
        {
            private readonly ModelRun _modelRun;
            private readonly ArrivalScheduler _scheduler;
            private CalendarEvent _calendarEvent;
            private readonly TableRowHandler _callback;
            private PooledArrival _nextNode;

            public PooledArrival(ModelRun modelRun, ArrivalScheduler scheduler)
            {
                _modelRun = modelRun;
                _scheduler = scheduler;
                _callback = new TableRowHandler(OnCalendarEvent);
            }

            /// <summary>
            /// Rents a new calendar event for each booking and carries this object as its payload.
            /// Release or the firing callback later drops the reference.
            /// </summary>
            public void Schedule(double time, int arrivalIndex, bool isSingle, int occurrence)
            {
                ArrivalIndex = arrivalIndex;
                IsSingle = isSingle;
                Occurrence = occurrence;
                _calendarEvent = _modelRun.GetEventPool().Rent();
                _calendarEvent.SetCallback(_callback);
                _calendarEvent.SetPriority(time);
                _calendarEvent.SetPayload(this);
                _modelRun.Clock().Schedule(_calendarEvent);
            }

            /// <summary>
            /// NaN while the object is not booked.
            /// </summary>
            public double Time => _calendarEvent == null ? double.NaN : _calendarEvent.Priority();

            public int ArrivalIndex { get; private set; }

            public bool IsSingle { get; private set; }

            public int Occurrence { get; private set; }

            /// <summary>
            /// Meant for pending arrivals only: it unbooks and returns the calendar event, then
            /// puts this object on the free list.
            /// </summary>
            public void Release()
            {
                _modelRun.Clock().Unschedule(_calendarEvent);
                _modelRun.GetEventPool().Return(_calendarEvent);
                _calendarEvent = null;
                _scheduler.ReturnToPool(this);
            }

            /// <summary>
            /// Clears the event reference before handing control to the scheduler, which returns
            /// this object to the free list.
            /// </summary>
            private void OnCalendarEvent(CalendarEvent calendarEvent)
            {
                _calendarEvent = null;
                _scheduler.OnArrival(this);
            }

            public PooledArrival NextNode => _nextNode;

            public void SetNextNode(PooledArrival next)
            {
                _nextNode = next;
            }
        }
    }
}
