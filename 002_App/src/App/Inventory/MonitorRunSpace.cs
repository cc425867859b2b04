/*
 * Runs a Monitor during a simulation by watching one or more numeric states. When a watched value
 * changes or crosses a threshold, it raises the element's event and can send a new token into a
 * process. The Enabled state drives the lifecycle: turning it on calls Activate, which resolves
 * the main state and each table row into a CrossingTracker, and turning it off calls Deactivate,
 * which releases them. Each tracker subscribes to its state and threshold and, for continuous
 * states in crossing mode, asks a CrossingScheduler to call back at the predicted crossing time.
 * Trackers report detections to OnChangeDetected, which checks the trigger condition before
 * firing.
 */
using Localization;
using Constraints;
using AllocationModel;
using Descriptors;
using Properties;
using Bindings;
using App.Experiments;
using Calendars;
using LogExpressions;
using Storage;
using Definitions;
using PeriodicStatistics;
using System;
using System.Collections.Generic;
using System.Linq;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ElementDefinition = Hosting.ElementDefinition;
using ConnectionArgument = ModelElements.ConnectionArgument;

namespace App.Inventory
{
    class MonitorRunSpace : ElementRunSpace
    {
        /// <summary>
        /// Set with an as-cast, so it is null when the defining element is not a MonitorElement.
        /// </summary>
        private readonly MonitorElement element_;
        private bool hasTriggerCondition_;
        /// <summary>
        /// Index 0 is the Enabled output and index 1 is CurrentThresholdValue, matching the order
        /// MonitorDefinition appends them.
        /// </summary>
        public BooleanColumn ChangeNotifier()
        {
            return (BooleanColumn)StateRunSpaces[0];
        }
        public DoubleState ProcessNotifier()
        {
            return (DoubleState)StateRunSpaces[1];
        }
        public EventSource ClockEvent()
        {
            return EventRunSpaces[0];
        }
        /// <summary>
        /// The resolved triggered process; when it is null, firings only raise the event.
        /// </summary>
        private StepSequence myBaseTransaction_;
        /// <summary>
        /// Count of live trackers at the front of myMonitoredStateVariables_. Entries beyond it
        /// have been released and are kept for reuse, because the list is only ever appended to.
        /// </summary>
        private int myMonitoredStateVariablesCount_;
        private List<CrossingTracker> myMonitoredStateVariables_
            = new List<CrossingTracker>();
        /// <summary>
        /// active_ stops Activate from building trackers twice; wasEnabled_ holds the Enabled value
        /// seen at the last notification, so OnEnabledChanged reacts only to real transitions.
        /// </summary>
        private bool active_;
        private bool wasEnabled_;
        public MonitorRunSpace(ObjectRunSpace context, ModelRun runSpaceInitializer, ModelElement definingElement) : base(context, runSpaceInitializer, definingElement)
        {
            element_ = ElementDefinition as MonitorElement;
            // The subscription is made in the constructor, before Initialize sets Enabled, so
            // later changes of Enabled reach OnEnabledChanged.
            ChangeNotifier().AddSubscription(new RuleVisitor(OnEnabledChanged), default(StateInstance.NotificationScope?));
        }
        /// <summary>
        /// Called by a tracker when it detects a change or crossing. With no trigger condition it
        /// always fires; otherwise the condition must evaluate above zero, so 0 or a negative value
        /// suppresses this detection. Firing writes trace messages when tracing is on and raises
        /// the event. If a process resolved, it then spawns a token, assigns the process's named
        /// targets to it and hands it to the process.
        /// </summary>
        private void OnChangeDetected(CrossingTracker monitoredStateVariable)
        {
            if (!hasTriggerCondition_ || (double)element_.TriggerConditionProperty().Evaluate(this, ParentRunSpace) > 0d)
            {
                if (TraceFlag)
                {
                    string message;
                    if (monitoredStateVariable.TrackedMonitorType() == Dorvetec.DorvetecEnums.MonitorType.DiscreteStateChange)
                    {
                        message = String.Format(
                            ResourceStrings.MonitorElementDetectedDiscreteStateChange(),
                            HierarchicalName,
                            monitoredStateVariable.CurrentState().QualifiedName((ExecutionContext)this));
                        traceMethod(null, ScopeKind.Scope0, message);
                    }
                    else
                    {
                        // The crossing message shows the tracker's threshold converted to display
                        // units. The unit name is appended only for a non-default unit type;
                        // otherwise the postfix is null, which String.Format renders as nothing.
                        Dorvetec.DorvetecEnums.UnitType unitType = monitoredStateVariable.CurrentState().Unit;
                        string crossingValue = GetRunContext().ScaleToDisplayUnits(monitoredStateVariable.CurrentValue(), unitType).ToString();
                        string unitPostfix = (unitType == default(Dorvetec.DorvetecEnums.UnitType)) ?
                            null : (" " + GetRunContext().GetDisplayUnitName(unitType));
                        message = String.Format(
                            ResourceStrings.MonitorElementDetectedCrossingStateChange(),
                            HierarchicalName,
                            monitoredStateVariable.CurrentState().QualifiedName((ExecutionContext)this),
                            crossingValue,
                            unitPostfix,
                            monitoredStateVariable.TrackedCrossDirection().ToString().ToLower());
                        traceMethod(null, ScopeKind.Scope0, message);
                    }
                    message = String.Format(ResourceStrings.MonitorElementFiringEvent(), ClockEvent().GetHierarchicalName());
                    traceMethod(null, ScopeKind.Scope0, message);
                }

                ClockEvent().Raise(ParentRunSpace);
                if (myBaseTransaction_ != null)
                {
                    TokenRunSpace2 baseTransaction = myBaseTransaction_.SpawnToken(
                        null,
                        null,
                        ParentRunSpace,
                        myBaseTransaction_.ParentRunSpace,
                        null,
                        null,
                        tableRowReferences);
                    NamedTarget[] completionActionsWithTransaction
                        = element_.TriggeredProcessProperty().GetNamedTargets(baseTransaction, ParentRunSpace);
                    // Named targets may be null, in which case the token goes to the process
                    // without assigned attributes.
                    if (completionActionsWithTransaction != null)
                    {
                        myBaseTransaction_.AssignAttributes(baseTransaction, completionActionsWithTransaction);
                    }
                    myBaseTransaction_.ProcessToken(baseTransaction);
                }
            }
        }
        /// <summary>
        /// Does nothing and returns false unless Enabled is true and trackers are not already
        /// active. Otherwise it resolves the main property set first, with an empty threshold state
        /// handle and index -1. It then resolves each MonitoredStateVariables row, so trackers are
        /// added main-first, then in row order.
        /// </summary>
        private bool Activate()
        {
            if (ChangeNotifier().GetValue() && !active_)
            {
                ResolveMonitoredStateVariable(
                    new ElementHandle<ConnectionArgument>(element_.StateVariableNameProperty()),
                    new ElementHandle<EnumGridProperty>(element_.MonitorTypeProperty()),
                    new ElementHandle<EnumGridProperty>(element_.CrossingDirectionProperty()),
                    ElementHandle<ConnectionArgument>.Empty,
                    new ElementHandle<NumericExpression>(element_.InitialThresholdValueProperty()), -1);
                // The row count is read at each activation, so disabling and re-enabling the
                // monitor picks up the table's current rows.
                int numberOfChildren = element_.MonitoredStateVariablesTable().GetRowCount((ExecutionContext)this, ParentRunSpace, this);
                for (int i = 0; i < numberOfChildren; i++)
                {
                    using (ResolutionScope childInstance = element_.MonitoredStateVariablesTable().CreateRowScope(i, (ExecutionContext)this, ParentRunSpace, this, StatisticsOption.Option0))
                    {
                        // Handles are passed in column order 0, 1, 2, 4, 3 so that they line up
                        // with the parameters state, type, direction, threshold state and
                        // threshold expression.
                        ResolveMonitoredStateVariable(
                            childInstance.CreateHandle<ConnectionArgument>(0),
                            childInstance.CreateHandle<EnumGridProperty>(1), 
                            childInstance.CreateHandle<EnumGridProperty>(2),
                            childInstance.CreateHandle<ConnectionArgument>(4),
                            childInstance.CreateHandle<NumericExpression>(3), i);
                    }
                }
                // Marked active even if no state resolved, so further calls stay no-ops until
                // Deactivate clears the flag.
                active_ = true;
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Deferred activation once site objects finish initializing. Activate rechecks Enabled, so
        /// if Enabled went false in the meantime nothing happens.
        /// </summary>
        private void OnSiteObjectsInitialized(object sender, System.EventArgs e)
        {
            Activate();
        }
        /// <summary>
        /// Resolves the watched state as a number and adds a tracker only when its status equals
        /// the default value; any other status drops the entry without a tracker. Crossing mode
        /// also resolves the direction and the initial threshold. Any other monitor type gets
        /// Positive, an empty threshold binding and NaN, which its tracker does not use for
        /// discrete checks.
        /// </summary>
        private void ResolveMonitoredStateVariable(
            ElementHandle<ModelElements.ConnectionArgument> stateVariableNamePropertyInstance,
            ElementHandle<EnumGridProperty> monitorTypePropertyInstance,
            ElementHandle<EnumGridProperty> crossingDirectionPropertyInstance,
            ElementHandle<ModelElements.ConnectionArgument> thresholdStateVariableNamePropertyInstance,
            ElementHandle<NumericExpression> initialThresholdValuePropertyInstance,
            int index)
        {
            VariableBinding stateVariableValue = ElementResolver.ResolveStateByPropertyOfType(
                (ExecutionContext)this,
                stateVariableNamePropertyInstance,
                index,
                ElementResolver.StateValueDataType.Number);
            if (stateVariableValue.GetStatus() == default)
            {
                Dorvetec.DorvetecEnums.MonitorType monitorType = (Dorvetec.DorvetecEnums.MonitorType)monitorTypePropertyInstance.ResolveEnum(
                    this, ParentRunSpace, index);
                if (monitorType == Dorvetec.DorvetecEnums.MonitorType.CrossingStateChange)
                {
                    Dorvetec.DorvetecEnums.CrossDirection crossDirection = 
                        (Dorvetec.DorvetecEnums.CrossDirection)crossingDirectionPropertyInstance.ResolveEnum(
                        this, ParentRunSpace, index);
                    double initialThresholdValue = (double)initialThresholdValuePropertyInstance.Resolve(
                        (ExecutionContext)this, ParentRunSpace, index);
                    VariableBinding thresholdValueStateVariableValue;
                    if (thresholdStateVariableNamePropertyInstance.HasTarget())
                    {
                        // The threshold state is resolved in the watched state's unit, so both
                        // values compare in the same unit.
                        thresholdValueStateVariableValue = ElementResolver.ResolveStateWithUnit(
                            (ExecutionContext)this,
                            thresholdStateVariableNamePropertyInstance,
                            index,
                            ElementResolver.StateValueDataType.Number,
                            stateVariableValue.Unit);
                    }
                    else
                    {
                        // Fallback used when there is no threshold state target; every tracker
                        // that lands here shares the CurrentThresholdValue output.
                        thresholdValueStateVariableValue = new VariableBinding(ProcessNotifier());
                    }
                    AddMonitoredStateVariable(
                        stateVariableValue,
                        monitorType,
                        crossDirection,
                        thresholdValueStateVariableValue,
                        initialThresholdValue);
                }
                else
                {
                    AddMonitoredStateVariable(
                    stateVariableValue,
                    monitorType,
                    Dorvetec.DorvetecEnums.CrossDirection.Positive,
                    VariableBinding.Empty, 
                    double.NaN);
                }
            }
        }
        /// <summary>
        /// Reuses the list slot at the live count when one exists, otherwise appends a new tracker,
        /// then increments the count and starts that tracker. For example, after a deactivation
        /// that released three trackers, reactivating with two states reuses slots 0 and 1 and
        /// leaves slot 2 idle.
        /// </summary>
        private void AddMonitoredStateVariable(
            VariableBinding stateVariableValue,
            Dorvetec.DorvetecEnums.MonitorType monitorType,
            Dorvetec.DorvetecEnums.CrossDirection crossDirection,
            VariableBinding thresholdValueStateVariableValue,
            double thresholdConstantValue)
        {
            CrossingTracker monitoredStateVariable;
            if (myMonitoredStateVariablesCount_ < myMonitoredStateVariables_.Count)
            {
                monitoredStateVariable = myMonitoredStateVariables_[myMonitoredStateVariablesCount_];
            }
            else
            {
                monitoredStateVariable = new CrossingTracker(this);
                myMonitoredStateVariables_.Add(monitoredStateVariable);
            }
            myMonitoredStateVariablesCount_++;
            monitoredStateVariable.Start(
                stateVariableValue,
                monitorType,
                crossDirection,
                thresholdValueStateVariableValue,
                thresholdConstantValue);
        }
        /// <summary>
        /// Releases only the live trackers and resets the count, so the next Activate refills from
        /// slot 0; with a count of 0 the loop does nothing.
        /// </summary>
        private void Deactivate()
        {
            for (int i = 0; i < myMonitoredStateVariablesCount_; i++)
            {
                myMonitoredStateVariables_[i].Release();
            }
            myMonitoredStateVariablesCount_ = 0;
            active_ = false;

        }
        /// <summary>
        /// Acts on transitions measured against wasEnabled_: true to false deactivates, false to
        /// true activates, and a repeat of the same value changes nothing. Activation is deferred
        /// to OnSiteObjectsInitialized while site objects are not yet initialized and the run
        /// context asks to prevent monitor triggering during state initialization. wasEnabled_ is
        /// updated last on every path.
        /// </summary>
        private void OnEnabledChanged(StateInstance state)
        {
            if (!ChangeNotifier().GetValue() && wasEnabled_)
            {
                Deactivate();
            }
            else if (ChangeNotifier().GetValue() && !wasEnabled_)
            {
                if (GetRunContext().SiteObjectsRunSpace().IsInitialized()
                    || !GetRunContext().PreventMonitorTriggeringDuringStateInitialization())
                {
                    Activate();
                }
                else
                {
                    GetRunContext().SiteObjectsRunSpace().AddInitializedHandler(new EventHandler(OnSiteObjectsInitialized));
                }
            }
            wasEnabled_ = ChangeNotifier().GetValue();
        }
        /// <summary>
        /// The trigger flag, process and initial Enabled value are set only for the first run space
        /// of a run; other calls just run the base.
        /// </summary>
        public override void Initialize(bool firstRunSpaceThisRun, bool firstRunSpaceThisReplication)
        {
            base.Initialize(firstRunSpaceThisRun, firstRunSpaceThisReplication);
            if (firstRunSpaceThisRun)
            {
                hasTriggerCondition_ = !element_.TriggerConditionProperty().IsEmpty((ExecutionContext)this, ParentRunSpace);
                myBaseTransaction_
                    = ElementResolver.ResolveSpecificElement<StepSequence>(
                        (ExecutionContext)this,
                        element_.TriggeredProcessProperty(),
                        false,
                        false);
                // Enabled is set last, after the trigger flag and process are known, because a
                // change here is what OnEnabledChanged watches in order to activate the trackers.
                ChangeNotifier().SetValue(element_.InitiallyEnabledProperty().Evaluate(this, ParentRunSpace).GetNumber() > 0.0);
            }
        }
        /// <summary>
        /// Releases all trackers and forgets the previous Enabled value, so the next true
        /// notification counts as a fresh transition and activates again.
        /// </summary>
        public override void Clear(DisplayMode displayMode)
        {
            Deactivate();
            wasEnabled_ = false;
            base.Clear(displayMode);
        }
        /// <summary>
        /// Watches one state for its monitor. Discrete mode fires when the numeric value differs
        /// from the saved snapshot, or for continuous states from the value extrapolated from it.
        /// Crossing mode fires when the value passes the threshold in the chosen direction. For
        /// continuous states, a CrossingScheduler also calls back at the predicted crossing. The
        /// tracker holds subscriptions between Start and Release, and the owner calls Release
        /// before a slot is started again.
        /// </summary>
        private class CrossingTracker
        {
            private readonly MonitorRunSpace owner_;
            private VariableBinding currentState_;
            private Dorvetec.DorvetecEnums.MonitorType monitorType_;
            private Dorvetec.DorvetecEnums.CrossDirection crossDirection_;
            private VariableBinding thresholdState_;
            /// <summary>
            /// The handlers are created once in the constructor, so Release can unsubscribe the
            /// same delegate instances that Start subscribed.
            /// </summary>
            private readonly RuleVisitor thresholdChangedHandler_;
            private readonly RuleVisitor stateChangedHandler_;
            private bool isContinuous_;
            /// <summary>
            /// NaN marks unset values. currentValue_ is the active threshold,
            /// previousThresholdValue_ is the threshold before the latest threshold change, and
            /// lastValue_, lastRate_ and lastTime_ hold the state snapshot used for comparison and
            /// extrapolation.
            /// </summary>
            private double currentValue_ = double.NaN;
            private double thresholdConstantValue_ = double.NaN;
            private double previousThresholdValue_ = double.NaN;
            private double lastValue_ = double.NaN;
            private double lastRate_ = double.NaN;
            private double lastTime_ = double.NaN;
            private readonly TableRowHandler crossingHandler_;
            private readonly RuleVisitor levelLimitChangedHandler_;
            /// <summary>
            /// Set only when a continuous crossing tracker watches parameter 0 or 2 of a
            /// container's EntityQueue state; it tells ScheduleCrossing and Release which level
            /// limit is involved.
            /// </summary>
            private ContainerRunSpace container_;
            private CrossingScheduler crossingScheduler_;
            public CrossingTracker(MonitorRunSpace owner)
            {
                owner_ = owner;
                stateChangedHandler_ = new RuleVisitor(this.OnMonitoredStateChanged);
                thresholdChangedHandler_ = new RuleVisitor(this.OnThresholdStateChanged);
                levelLimitChangedHandler_ = new RuleVisitor(this.OnLevelLimitChanged);
                crossingHandler_ = new TableRowHandler(this.OnCrossingTime);
            }
            /// <summary>
            /// In crossing mode, when the threshold state resolved and reports IsChanged, its
            /// current value becomes the threshold. When it resolved but is unchanged, the constant
            /// is used and written into it. When it did not resolve, only the constant is used. The
            /// threshold is then copied to previousThresholdValue_, so the first crossing test
            /// compares against the same value.
            /// </summary>
            internal void Start(
                VariableBinding stateVariableValue,
                Dorvetec.DorvetecEnums.MonitorType monitorType,
                Dorvetec.DorvetecEnums.CrossDirection crossDirection,
                VariableBinding thresholdStateVariableValue,
                double thresholdConstantValue)
            {
                SetCurrentState(stateVariableValue);
                isContinuous_ = stateVariableValue.IsContinuous;
                SetTrackedMonitorType(monitorType);
                SetTrackedCrossDirection(crossDirection);
                thresholdState_ = thresholdStateVariableValue;
                thresholdConstantValue_ = thresholdConstantValue;
                if (TrackedMonitorType() == Dorvetec.DorvetecEnums.MonitorType.CrossingStateChange)
                {
                    if (thresholdState_.GetStatus() == default)
                    {
                        if (thresholdState_.Variable.IsChanged())
                        {
                            SetCurrentValue(thresholdState_.NumericValue);
                        }
                        else
                        {
                            SetCurrentValue(thresholdConstantValue_);
                            thresholdState_.SetNumericValue(CurrentValue());
                        }
                    }
                    else
                    {
                        SetCurrentValue(thresholdConstantValue_);
                    }
                    previousThresholdValue_ = CurrentValue();
                }
                // The snapshot is taken before subscribing so the first notification compares
                // against the value at start; a NaN snapshot would make every discrete comparison
                // report a change.
                SaveLastValue();
                CurrentState().Subscribe(stateChangedHandler_);
                if (thresholdState_.GetStatus() == default)
                {
                    thresholdState_.Subscribe(thresholdChangedHandler_);
                }

                if (TrackedMonitorType() == Dorvetec.DorvetecEnums.MonitorType.CrossingStateChange && isContinuous_)
                {
                    ContainerRunSpace stateVariableInfo = CurrentState().Variable.GetRunSpace() as ContainerRunSpace;
                    if (stateVariableInfo != null)
                    {
                        if (CurrentState().Variable == stateVariableInfo.EntityQueue())
                        {
                            // Parameter 0 follows LevelOneLimit and parameter 2 follows
                            // LevelTwoLimit; other parameters of the queue get no level-limit
                            // subscription.
                            if (CurrentState().ParameterIndex == 0 || CurrentState().ParameterIndex == 2)
                            {
                                container_ = stateVariableInfo;
                                if (CurrentState().ParameterIndex == 0)
                                {
                                    container_.LevelOneLimit().AddSubscription(levelLimitChangedHandler_, default(StateInstance.NotificationScope?));
                                }
                                else
                                {
                                    container_.LevelTwoLimit().AddSubscription(levelLimitChangedHandler_, default(StateInstance.NotificationScope?));
                                }
                            }
                        }
                    }
                    ScheduleCrossing();
                }
            }
            internal VariableBinding CurrentState()
            {
                return currentState_;
            }
            private void SetCurrentState(VariableBinding value)
            {
                currentState_ = value;
            }
            internal Dorvetec.DorvetecEnums.MonitorType TrackedMonitorType()
            {
                return monitorType_;
            }
            private void SetTrackedMonitorType(Dorvetec.DorvetecEnums.MonitorType value)
            {
                monitorType_ = value;
            }
            internal Dorvetec.DorvetecEnums.CrossDirection TrackedCrossDirection()
            {
                return crossDirection_;
            }
            private void SetTrackedCrossDirection(Dorvetec.DorvetecEnums.CrossDirection value)
            {
                crossDirection_ = value;
            }
            internal double CurrentValue()
            {
                return currentValue_;
            }
            private void SetCurrentValue(double value)
            {
                currentValue_ = value;
            }
            /// <summary>
            /// Adopts the new threshold and reschedules the predicted crossing. It then checks for
            /// a trigger while previousThresholdValue_ still holds the old threshold, and only
            /// after that records the new one, so a threshold moving past the value can fire.
            /// </summary>
            private void OnThresholdStateChanged(
                StateInstance validPropertyInstancesToSkip)
            {
                if (thresholdState_.GetStatus() == default)
                {
                    SetCurrentValue(thresholdState_.NumericValue);
                    ScheduleCrossing();
                    CheckForTrigger();
                    previousThresholdValue_ = CurrentValue();
                }
            }
            private void OnMonitoredStateChanged(StateInstance validPropertyInstancesToSkip)
            {
                if (CurrentState().GetStatus() == default)
                {
                    CheckForTrigger();
                }
            }
            private void CheckForTrigger()
            {
                // && binds tighter than ||, so this reads as (discrete and changed) or (crossing
                // and crossed). The snapshot is saved on both paths, and before OnChangeDetected
                // is called.
                if (TrackedMonitorType() == Dorvetec.DorvetecEnums.MonitorType.DiscreteStateChange
                    && HasValueChanged()
                    || TrackedMonitorType() == Dorvetec.DorvetecEnums.MonitorType.CrossingStateChange && HasCrossedThreshold())
                {
                    SaveLastValue();
                    owner_.OnChangeDetected(this);
                }
                else
                {
                    SaveLastValue();
                }
            }
            /// <summary>
            /// For continuous states the snapshot is projected forward: lastValue_ 10, lastRate_ 2,
            /// saved at hour 5 and checked at hour 6 gives 10 + (6 - 5) * 2 = 12, so a current
            /// value of 12 counts as no change.
            /// </summary>
            private bool HasValueChanged()
            {
                double t = (isContinuous_) ? ExtrapolatedValue() : lastValue_;
                return (CurrentState().NumericValue != t) ? true : false;
            }
            /// <summary>
            /// Positive requires the value now above the threshold and the earlier value at or
            /// below the previous threshold; for continuous states, the extrapolated value must be
            /// strictly below it. Negative mirrors this. Example: Positive, threshold 5, discrete,
            /// lastValue_ 5: a new value of 6 fires, a new value of 5 does not. Directions other
            /// than these two return false.
            /// </summary>
            private bool HasCrossedThreshold()
            {
                switch (TrackedCrossDirection())
                {
                    case Dorvetec.DorvetecEnums.CrossDirection.Positive:
                        if (CurrentState().NumericValue > CurrentValue())
                        {
                            if ((!isContinuous_ && lastValue_ <= previousThresholdValue_) || (isContinuous_ && ExtrapolatedValue() < previousThresholdValue_))
                            {
                                return true;
                            }
                        }
                        break;
                    case Dorvetec.DorvetecEnums.CrossDirection.Negative:
                        if (CurrentState().NumericValue < CurrentValue())
                        {
                            if ((!isContinuous_ && lastValue_ >= previousThresholdValue_) || (isContinuous_ && ExtrapolatedValue() > previousThresholdValue_))
                            {
                                return true;
                            }
                        }
                        break;
                }
                return false;
            }
            /// <summary>
            /// Linear projection from the snapshot. With no snapshot, every term is NaN and so is
            /// the result, which makes the crossing comparisons false.
            /// </summary>
            private double ExtrapolatedValue()
            {
                return lastValue_ + (owner_.GetModelContext().CurrentHours() - lastTime_) * lastRate_;
            }
            private void SaveLastValue()
            {
                lastValue_ = CurrentState().NumericValue;
                lastTime_ = owner_.GetModelContext().CurrentHours();
                lastRate_ = CurrentState().RateValue;
            }
            /// <summary>
            /// Creates the scheduler on first use for this state and parameter. Priority is 3
            /// normally, and 4 when a container level is tracked and either a Positive crossing
            /// sits exactly at that level limit or a Negative crossing sits at exactly 0.0. It
            /// reschedules only when the threshold, direction or either priority differs from what
            /// is already scheduled.
            /// </summary>
            private void ScheduleCrossing()
            {
                if (crossingScheduler_ == null)
                {
                    crossingScheduler_ = new CrossingScheduler(CurrentState().Variable, CurrentState().ParameterIndex);
                }

                int stateValuePriority = 3;
                int notificationPriority = 3;
                if (container_ != null)
                {
                    if (TrackedCrossDirection() == Dorvetec.DorvetecEnums.CrossDirection.Positive)
                    {
                        if ((CurrentState().ParameterIndex == 0 && CurrentValue() == container_.LevelOneLimit().GetValue())
                            || (CurrentState().ParameterIndex == 2 && CurrentValue() == container_.LevelTwoLimit().GetValue()))
                        {
                            stateValuePriority = 4;
                            notificationPriority = 4;
                        }
                    }
                    else
                    {
                        if (CurrentState().ParameterIndex == 0 || CurrentState().ParameterIndex == 2)
                        {
                            if (CurrentValue() == 0.0)
                            {
                                stateValuePriority = 4;
                                notificationPriority = 4;
                            }
                        }
                    }
                }
                if (crossingScheduler_.CrossTime != CurrentValue()
                    || crossingScheduler_.Direction != TrackedCrossDirection()
                    || crossingScheduler_.CurrentPriority() != stateValuePriority
                    || crossingScheduler_.FuturePriority() != notificationPriority)
                {
                    crossingScheduler_.Schedule(CurrentValue(), TrackedCrossDirection(), crossingHandler_, this,
                        stateValuePriority,
                        notificationPriority,
                        false);
                }
            }
            /// <summary>
            /// Fires on the scheduler's callback without CheckForTrigger's comparison, subject only
            /// to the owner's trigger condition. The snapshot is refreshed first so the next
            /// notification compares from the crossing point.
            /// </summary>
            private void OnCrossingTime(CalendarEvent change)
            {
                SaveLastValue();
                owner_.OnChangeDetected(this);
            }
            /// <summary>
            /// ScheduleCrossing's priority choice compares the threshold with the current level
            /// limit, so a changed limit can change the priority and cause a reschedule.
            /// </summary>
            private void OnLevelLimitChanged(StateInstance validPropertyInstancesToSkip)
            {
                if (container_ != null)
                {
                    ScheduleCrossing();
                }
            }
            /// <summary>
            /// Undoes Start: it unsubscribes with the same handler instances and removes the
            /// level-limit subscription using the same parameter test. It also resets every value
            /// to empty or NaN, so a reused tracker carries nothing over.
            /// </summary>
            internal void Release()
            {
                CurrentState().Unsubscribe(stateChangedHandler_);
                if (thresholdState_.GetStatus() == default)
                {
                    thresholdState_.Unsubscribe(thresholdChangedHandler_);
                }
                if (container_ != null)
                {
                    if (CurrentState().ParameterIndex == 0)
                    {
                        container_.LevelOneLimit().RemoveSubscription(levelLimitChangedHandler_, default(StateInstance.NotificationScope?));
                    }
                    else
                    {
                        container_.LevelTwoLimit().RemoveSubscription(levelLimitChangedHandler_, default(StateInstance.NotificationScope?));
                    }
                    container_ = null;
                }
                if (crossingScheduler_ != null)
                {
                    // The scheduler is discarded because it is built for one state and parameter;
                    // the next ScheduleCrossing builds a new one for whatever state Start binds.
                    crossingScheduler_.Cancel();
                    crossingScheduler_ = null;
                }
                SetCurrentState(VariableBinding.Empty);
                isContinuous_ = false;
                thresholdState_ = VariableBinding.Empty;
                thresholdConstantValue_ = double.NaN;
                previousThresholdValue_ = double.NaN;
                SetCurrentValue(double.NaN);
                lastValue_ = double.NaN;
                lastRate_ = double.NaN;
                lastTime_ = double.NaN;
            }
        }
    }
}
