/*
 * Manages one seize request in a simulation run, from its first allocation attempt until every
 * requested slot is either seized or pending. SeizeRequestPool2 keeps spare contexts on a singly
 * linked free list threaded through each context's next field. Acquire calls Initialize, which
 * rents a completion event, builds the seize gate and starts one ResourceAvailabilityChecker per
 * active requirement. TrySatisfySlots checks the constraint logic, tries to allocate and commits
 * candidates. Distributions and IncrementPending then count results and schedule the completion
 * check. Once seized plus pending equals the slot count, OnCompletionCheck finishes the entity and
 * calls Dispose, which hands the context to the pool's Release, and Release calls Reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Dorvetec.DorvetecEnums;
using GalteZa;
using debug = System.Diagnostics.Debug;

#nullable enable

namespace Routing {
    using Localization;
    using Constraints;
    using App.Experiments;
    using Scheduling;
    using LogExpressions;
    using Definitions;
    using Storage;
    using AddInLoading;
    using PropertyGrid;
    using Tables;
    
    
    /// <summary>
    /// Instances are reused through SeizeRequestPool2. Reset clears the counters, events, handlers
    /// and links between uses, and Initialize sets the request, flags, run and gate again.
    /// </summary>
    internal class SeizeRequestContext : System.IDisposable {
        
        private SeizeRequest seizeRequest;

        /// <summary>
        /// Taken from the seize node's run context in Initialize and set to null in Reset. Reset
        /// and Dispose both read it, so Reset nulls it only after unscheduling and returning
        /// events.
        /// </summary>
        private App.Experiments.ModelRun modelRun;

        /// <summary>
        /// When true, one failed slot stops TryAcquireAll and marks the context finished, and
        /// OnRefreshEvent completes nothing while any slot still has capacity left. TrySatisfySlots
        /// clears it after issuing its warning.
        /// </summary>
        private bool isBlocked;

        private bool isPendingSeize;

        /// <summary>
        /// This list grows but never shrinks across pooled uses. Only the first slotCount entries
        /// belong to the current request; AddRequirementChecker reuses the later ones before
        /// creating new checkers.
        /// </summary>
        private readonly System.Collections.Generic.List<App.Experiments.ResourceAvailabilityChecker> checkers = new System.Collections.Generic.List<App.Experiments.ResourceAvailabilityChecker>();

        private readonly Scheduling.ReadOnlyListView<App.Experiments.ResourceAvailabilityChecker> checkersView;

        /// <summary>
        /// Number of active checkers. The request is complete when seizedCount + pendingCount
        /// equals this value, e.g. 3 slots with 2 seized and 1 pending.
        /// </summary>
        private int slotCount;

        private int seizedCount;

        private int pendingCount;

        private Constraints.ConstraintManager seizeGate;

        /// <summary>
        /// Callback delegates are bound once in the constructor, so the same instances are attached
        /// to events and handlers again on every pooled use.
        /// </summary>
        private readonly Constraints.TableRowHandler refreshCallback;

        /// <summary>
        /// Null means no refresh is outstanding. ScheduleRefresh relies on this to keep at most one
        /// refresh event scheduled.
        /// </summary>
        private Constraints.CalendarEvent refreshEvent;

        private VisitRequestGroup visitor;

        private readonly System.EventHandler<SeizeRecordEventArgs> seizedHandler;

        /// <summary>
        /// Keeps the seized handler from being added more than once when several requirements are
        /// Deficient. Reset clears it after removing the handler.
        /// </summary>
        private bool seizedHandlerAttached;

        /// <summary>
        /// Per-resource quantity totals built up by AddRequirement. TrySatisfySlots empties it
        /// before each new allocation pass.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<Storage.ObjectRunSpace, int> requirementCounts = new System.Collections.Generic.Dictionary<Storage.ObjectRunSpace, int>();

        private readonly Constraints.TableRowHandler completionCallback;

        private Constraints.CalendarEvent completionEvent;

        private readonly System.EventHandler<Constraints.ConstraintStateEventArgs> constraintStateChangedHandler;

        /// <summary>
        /// Null when no constraint check is scheduled. OnConstraintCheck clears it first, so a
        /// later state change can schedule a new check.
        /// </summary>
        private Constraints.CalendarEvent constraintCheckEvent;

        private readonly Constraints.TableRowHandler constraintCheckCallback;

        /// <summary>
        /// Stops OnConstraintCheck from running the constraint logic again after it has already
        /// run. OnConstraintStateChanged clears it whenever a constraint changes.
        /// </summary>
        private bool constraintLogicChecked;

        /// <summary>
        /// Set when allocation of a blocked request fails, or when the constraint logic is not
        /// satisfied. It stops OnRefreshEvent from completing slots and suppresses the
        /// simultaneous-seize warning.
        /// </summary>
        private bool isFinished;

        /// <summary>
        /// Link used only by the pool's free list. It is null while the context is in use.
        /// </summary>
        private SeizeRequestContext next;
        
        internal SeizeRequestContext() {
            this.completionCallback = new Constraints.TableRowHandler(this.OnCompletionCheck);
            this.constraintStateChangedHandler = new System.EventHandler<Constraints.ConstraintStateEventArgs>(this.OnConstraintStateChanged);
            this.constraintCheckCallback = new Constraints.TableRowHandler(this.OnConstraintCheck);
            this.refreshCallback = new Constraints.TableRowHandler(this.OnRefreshEvent);
            this.seizedHandler = new System.EventHandler<SeizeRecordEventArgs>(this.OnSeizeRecorded);
            this.checkersView = Scheduling.ReadOnlyListExtensions.AsReadOnly<App.Experiments.ResourceAvailabilityChecker>(this.checkers);
        }
        
        /// <summary>
        /// The run context must come from the seize node before any event is rented. The completion
        /// event starts inactive and is scheduled only by Distributions or IncrementPending.
        /// </summary>
        internal void Initialize(SeizeRequest request, bool blocked, bool pendingSeize, Tables.RepeatGroup repeatGroup) {
            this.seizeRequest = request;
            this.SetIsBlocked(blocked);
            this.SetIsPendingSeize(pendingSeize);
            this.modelRun = ((LogExpressions.ElementRunSpace)(request.GetSeizeNode())).GetRunContext();
            this.completionEvent = this.modelRun.GetEventPool().Rent();
            this.completionEvent.SetActive(false);
            this.completionEvent.SetCallback(this.completionCallback);
            // The code treats a null gate as "no constraints": every later use goes through ?. or
            // a null check.
            this.SetSeizeGate(global::Constraints.ConstraintManager.CreateConstraintManager(this.GetEntity(), this.GetResourceKey(), repeatGroup, ((Tables.RepeatGroup)(null))));
            // If the gate is null, the lifted comparison null > 0 is false. State-change tracking
            // is wired up only when local constraints exist and both constraint logging and
            // tracing are enabled.
            if ((this.GetSeizeGate()?.GetLocalConstraints().Count > 0) 
                        && (this.modelRun.IsConstraintLogEnabled() && this.modelRun.IsTraceEnabled())) {
                this.GetSeizeGate().AddStateChangedHandler(this.constraintStateChangedHandler);
                this.ScheduleConstraintCheck();
            }
            // Creates one checker per active request, in RequestView order, so checker index i
            // matches request i.
            for (int i = 0; (i < this.seizeRequest.GetActiveCount()); i = (i + 1)) {
                this.AddRequirementChecker(this.seizeRequest.RequestView[i]);
                if (((this.seizeRequest.RequestView[i].QuantityKind == Dorvetec.Engine.Resources.QuantityType.Deficient) 
                            && (this.seizedHandlerAttached == false))) {
                    this.GetResourceKey().AddSeizedHandler(this.seizedHandler);
                    this.seizedHandlerAttached = true;
                }
            }
        }
        
        public Definitions.TokenRunSpace2 GetEntity() {
            return this.seizeRequest.GetSeizer();
        }
        
        public Storage.ObjectRunSpace GetResourceKey() {
            return this.seizeRequest.GetSeizeNode();
        }
        
        public bool IsBlocked() {
            return this.isBlocked;
        }
        
        private void SetIsBlocked(bool value) {
            this.isBlocked = value;
        }
        
        public bool IsPendingSeize() {
            return this.isPendingSeize;
        }
        
        private void SetIsPendingSeize(bool value) {
            this.isPendingSeize = value;
        }
        
        public Scheduling.ReadOnlyListView<App.Experiments.ResourceAvailabilityChecker> GetSeizeSlots() {
            return this.checkersView;
        }
        
        /// <summary>
        /// Reuses a checker left over from an earlier use if one exists at index slotCount. For
        /// example, after a use with 4 checkers, a 2-requirement request reuses indices 0 and 1 and
        /// leaves 2 and 3 idle.
        /// </summary>
        private void AddRequirementChecker(ResourceRequirement requirement) {
            App.Experiments.ResourceAvailabilityChecker checker;
            if ((this.GetSlotCount() < this.checkers.Count)) {
                checker = this.checkers[this.GetSlotCount()];
            }
            else {
                checker = new App.Experiments.ResourceAvailabilityChecker(this);
                this.checkers.Add(checker);
            }
            int count = this.GetSlotCount();
            this.SetSlotCount((count + 1));
            checker.Begin(requirement);
        }
        
        public int GetSlotCount() {
            return this.slotCount;
        }
        
        private void SetSlotCount(int value) {
            this.slotCount = value;
        }
        
        /// <summary>
        /// Counts one seized slot. Several calls at the same moment share a single completion
        /// event, because it is scheduled only if it is not already scheduled.
        /// </summary>
        internal void Distributions() {
            int count = this.GetSeizedCount();
            this.SetSeizedCount((count + 1));
            if ((this.completionEvent.IsScheduled() == false)) {
                this.modelRun.Clock().ScheduleNormalNow(this.completionEvent);
            }
        }
        
        public int GetSeizedCount() {
            return this.seizedCount;
        }
        
        private void SetSeizedCount(int value) {
            this.seizedCount = value;
        }
        
        /// <summary>
        /// Counts one pending slot and schedules the same shared completion check as Distributions.
        /// </summary>
        internal void IncrementPending() {
            int count = this.GetPendingCount();
            this.SetPendingCount((count + 1));
            if ((this.completionEvent.IsScheduled() == false)) {
                this.modelRun.Clock().ScheduleNormalNow(this.completionEvent);
            }
        }
        
        public int GetPendingCount() {
            return this.pendingCount;
        }
        
        private void SetPendingCount(int value) {
            this.pendingCount = value;
        }
        
        public Definitions.TokenRunSpace2 GetRequestedResource() {
            return this.seizeRequest.GetObservedEntity();
        }
        
        public AddInLoading.TaskNode GetDemand() {
            return this.seizeRequest.GetSelectionItem();
        }
        
        public Constraints.ConstraintManager GetSeizeGate() {
            return this.seizeGate;
        }
        
        private void SetSeizeGate(Constraints.ConstraintManager value) {
            this.seizeGate = value;
        }
        
        /// <summary>
        /// Schedules the final-phase refresh first, then makes sure each active checker has its
        /// queue states.
        /// </summary>
        public void RefreshSlots() {
            this.ScheduleRefresh();
            for (int i = 0; (i < this.GetSlotCount()); i = (i + 1)) {
                this.checkers[i].EnsureQueueStates();
            }
        }
        
        /// <summary>
        /// Clears the field first so that a later RefreshSlots can schedule a new refresh.
        /// Requirements are reset only up to the first blocking slot. Example: unblocked with
        /// remaining capacities 0 and 2, checker 0 is completed and checker 1 is not.
        /// </summary>
        private void OnRefreshEvent(Constraints.CalendarEvent calendarEvent) {
            this.refreshEvent = null;
            bool allAvailable = true;
            for (int i = 0; (i < this.GetSlotCount()); i = (i + 1)) {
                this.checkers[i].CurrentRequirement().Reset();
                if (((this.checkers[i].RemainingCapacity() > 0) 
                            && this.IsBlocked())) {
                    allAvailable = false;
                    break;
                }
            }
            if ((allAvailable == true)) {
                for (int i = 0; (i < this.GetSlotCount()); i = (i + 1)) {
                    if (((this.IsFinished() == false) 
                                && (this.checkers[i].RemainingCapacity() <= 0))) {
                        this.checkers[i].Complete();
                    }
                }
            }
        }
        
        /// <summary>
        /// Uses the final scheduling phase and keeps at most one refresh event outstanding.
        /// </summary>
        private void ScheduleRefresh() {
            if ((this.refreshEvent == null)) {
                this.refreshEvent = this.modelRun.Clock().Pool().Rent();
                this.refreshEvent.SetCallback(this.refreshCallback);
                this.modelRun.Clock().ScheduleFinal(this.refreshEvent);
            }
        }
        
        /// <summary>
        /// Returns false if any slot fails to allocate. An unblocked request keeps trying the
        /// remaining slots. A blocked one stops at the first failure, traces it and marks itself
        /// finished.
        /// </summary>
        internal bool TryAcquireAll() {
            this.SetIsFinished(false);
            bool allAllocated = true;
            for (int i = 0; (i < this.GetSlotCount()); i = (i + 1)) {
                if (this.checkers[i].AllocateCandidates() == false) {
                    allAllocated = false;
                    if (this.IsBlocked()) {
                        if (this.GetEntity().TraceFlag) {
                            string message = string.Format(ResourceStrings.ResourceSeizeRequestMustSimultaneouslySeizeNotSatisfied(), this.GetResourceKey().HierarchicalName);
                            this.GetEntity().traceMethod(this.GetEntity(), global::Localization.ScopeKind.Scope0, message);
                        }
                        this.SetIsFinished(true);
                        break;
                    }
                }
            }
            return allAllocated;
        }
        
        /// <summary>
        /// Quantities of zero or less are ignored. Repeated calls add up: AddRequirement(r, 2) then
        /// AddRequirement(r, 3) leaves 5 for r.
        /// </summary>
        internal void AddRequirement(Storage.ObjectRunSpace resource, int quantity) {
            if ((quantity > 0)) {
                int current;
                if (this.requirementCounts.TryGetValue(resource, out current)) {
                    this.requirementCounts[resource] = (current + quantity);
                }
                else {
                    this.requirementCounts.Add(resource, quantity);
                }
            }
        }
        
        /// <summary>
        /// A resource with no recorded requirement reads as 0.
        /// </summary>
        internal int GetRequirement(Storage.ObjectRunSpace resource) {
            int quantity;
            if (this.requirementCounts.TryGetValue(resource, out quantity)) {
                return quantity;
            }
            return 0;
        }
        
        internal void ClearRequirements() {
            this.requirementCounts.Clear();
        }
        
        /// <summary>
        /// Allocation runs only when the constraint logic passes, but candidates are committed on
        /// every call. The boolean from TryAcquireAll is not used; the result depends only on the
        /// counters.
        /// </summary>
        public bool TrySatisfySlots() {
            if ((this.CheckConstraint() == true)) {
                this.ClearRequirements();
                this.TryAcquireAll();
            }
            for (int i = 0; (i < this.GetSlotCount()); i = (i + 1)) {
                this.checkers[i].CommitCandidates();
            }
            bool allDone = ((this.GetSeizedCount() + this.GetPendingCount()) == this.GetSlotCount());
            // A blocked request that is not finished and not done, yet has some slot already
            // granted, breaks the must-seize-simultaneously rule. It warns and drops the blocked
            // flag, so later calls do not warn again during this use.
            if (((this.IsBlocked() 
                        && (this.IsFinished() == false)) 
                        && (allDone == false))) {
                for (int i = 0; (i < this.GetSlotCount()); i = (i + 1)) {
                    if ((this.checkers[i].GrantedCount() > 0)) {
                        this.GetEntity().runtimeWarningHandler(this.GetEntity().ParentRunSpace, new RuntimeWarning("ResourceSeizeRequest_ViolationOfMustSimultaneouslySeizeRequirementDet" +
                                        "ected"), this.GetEntity(), global::Localization.ResourceStrings.MustSimultaneouslySeizeViolationTitle(), string.Format(global::Localization.ResourceStrings.MustSimultaneouslySeizeViolationMessage(), this.GetResourceKey().HierarchicalName), null);
                        this.SetIsBlocked(false);
                        break;
                    }
                }
            }
            return allDone;
        }
        
        /// <summary>
        /// Requirements with the default visit type are skipped. The visit group is acquired from
        /// the run's pool the first time it is needed, then reused for later visits.
        /// </summary>
        internal void ForwardVisit(Storage.ObjectRunSpace resource, PropertyGrid.ColumnValue value, ResourceRequirement requirement) {
            if ((requirement.RequestVisitType != default(SeizeRequestVisitType))) {
                if ((this.GetVisitor() == null)) {
                    this.SetVisitor(this.modelRun.GetVisitRequestGroupPool().Acquire(this.seizeRequest));
                }
                this.GetVisitor().StartVisitRequest(resource, value, requirement);
            }
        }
        
        public VisitRequestGroup GetVisitor() {
            return this.visitor;
        }
        
        private void SetVisitor(VisitRequestGroup value) {
            this.visitor = value;
        }
        
        /// <summary>
        /// Fires for every seize recorded on the resource key. Only Deficient checkers whose queue
        /// holds the entity from the recorded seize release their requests.
        /// </summary>
        private void OnSeizeRecorded(object sender, SeizeRecordEventArgs e) {
            for (int i = 0; (i < this.GetSlotCount()); i = (i + 1)) {
                App.Experiments.ResourceAvailabilityChecker checker = this.checkers[i];
                if (((checker.CurrentRequirement().QuantityKind == Dorvetec.Engine.Resources.QuantityType.Deficient) 
                            && checker.HasQueueState(e.GetRecord().GetEntity()))) {
                    checker.ReleaseRequests();
                }
            }
        }
        
        /// <summary>
        /// Does nothing until every slot is seized or pending. With at least one seized slot, the
        /// entity leaves by its primary exit, or the visit group is closed. With none seized, the
        /// constraints are reset and the token is released. In both cases the context then goes
        /// back to the pool and must not be used again.
        /// </summary>
        private void OnCompletionCheck(Constraints.CalendarEvent calendarEvent) {
            if (((this.GetSeizedCount() + this.GetPendingCount()) 
                        == this.GetSlotCount())) {
                if ((this.GetSeizedCount() > 0)) {
                    if ((this.GetVisitor() == null)) {
                        this.GetEntity().traceInfo.PrimaryExit.Execute(this.GetEntity(), true);
                    }
                    else {
                        this.GetVisitor().Close();
                    }
                }
                else {
                    this.GetSeizeGate()?.ResetAllConstraints();
                    this.GetEntity().GetOwner().ReleaseToken(this.GetEntity());
                }
                this.Dispose();
            }
        }
        
        /// <summary>
        /// Any change makes the earlier check stale, but only changes to constraints that are not
        /// Hard schedule a new check.
        /// </summary>
        private void OnConstraintStateChanged(object sender, Constraints.ConstraintStateEventArgs e) {
            this.constraintLogicChecked = false;
            if ((e.Constraint().GetConstraintType() != global::Dorvetec.DorvetecEnums.ConstraintType.Hard)) {
                this.ScheduleConstraintCheck();
            }
        }
        
        /// <summary>
        /// Uses the deferred phase at the current time, and at most one such check is pending at
        /// once.
        /// </summary>
        private void ScheduleConstraintCheck() {
            if ((this.constraintCheckEvent == null)) {
                this.constraintCheckEvent = this.modelRun.Clock().Pool().Rent();
                this.constraintCheckEvent.SetCallback(this.constraintCheckCallback);
                this.modelRun.Clock().ScheduleDeferredNow(this.constraintCheckEvent);
            }
        }
        
        /// <summary>
        /// Clears the field first so the next state change can schedule another check. The logic
        /// runs only if local constraints exist and it has not been checked since the last change.
        /// </summary>
        private void OnConstraintCheck(Constraints.CalendarEvent calendarEvent) {
            this.constraintCheckEvent = null;
            Constraints.ConstraintManager manager = this.GetSeizeGate();
            if (manager != null)
            {
                if (manager.GetLocalConstraints().Count > 0 && !this.constraintLogicChecked)
                {
                    if (this.GetEntity().TraceFlag)
                    {
                        string message = string.Format(ResourceStrings.ResourceSeizeRequestCheckingSeizeConstraintLogic(), this.GetResourceKey().HierarchicalName);
                        this.GetEntity().traceMethod(this.GetEntity(), ScopeKind.Scope0, message);
                    }
                    this.GetSeizeGate().CheckAllConstraintLogic();
                    this.constraintLogicChecked = true;
                }
            }
        }
        
        /// <summary>
        /// Returns true when there is no gate or no local constraints. Otherwise it returns the
        /// constraint logic result and marks the context finished when that result is false.
        /// </summary>
        internal bool CheckConstraint() {
            this.SetIsFinished(false);
            Constraints.ConstraintManager manager = this.GetSeizeGate();
            if (manager != null)
            {
                if (manager.GetLocalConstraints().Count > 0)
                {
                    if (this.GetEntity().TraceFlag)
                    {
                        string str = string.Format(ResourceStrings.ResourceSeizeRequestCheckingSeizeConstraintLogic(), this.GetResourceKey().HierarchicalName);
                        this.GetEntity().traceMethod(this.GetEntity(), ScopeKind.Scope0, str);
                    }
                    bool flag = this.GetSeizeGate().CheckAllConstraintLogic();
                    this.constraintLogicChecked = true;
                    if (!flag)
                    {
                        this.SetIsFinished(true);
                        if (this.GetEntity().TraceFlag)
                        {
                            string str = string.Format(ResourceStrings.ResourceSeizeRequestSeizeConstraintLogicIsNotSatisfied(), this.GetResourceKey().HierarchicalName);
                            this.GetEntity().traceMethod(this.GetEntity(), ScopeKind.Scope0, str);
                        }
                    }
                    return flag;
                }
            }
            return true;
        }
        
        public bool IsFinished() {
            return this.isFinished;
        }
        
        private void SetIsFinished(bool value) {
            this.isFinished = value;
        }
        
        public SeizeRequestContext GetNext() {
            return this.next;
        }
        
        public void SetNext(SeizeRequestContext value) {
            this.next = value;
        }
        
        /// <summary>
        /// The order matters. Events are unscheduled before they return to the pool, and handlers
        /// are removed before the gate is released to its constraint pool. The seize request is
        /// disposed here only if no visit group was acquired with it.
        /// </summary>
        internal void Reset() {
            SeizeRequestContext context = this;
            context.modelRun.Clock().Unschedule(context.completionEvent);
            context.modelRun.GetEventPool().Return(context.completionEvent);
            context.completionEvent = null;
            context.GetResourceKey().RemoveSeizedHandler(context.seizedHandler);
            context.seizedHandlerAttached = false;
            if ((context.GetSeizeGate() != null)) {
                context.GetSeizeGate().RemoveStateChangedHandler(context.constraintStateChangedHandler);
                context.constraintLogicChecked = false;
                if ((context.constraintCheckEvent != null)) {
                    context.modelRun.Clock().Unschedule(context.constraintCheckEvent);
                    context.modelRun.GetEventPool().Return(context.constraintCheckEvent);
                    context.constraintCheckEvent = null;
                }
                context.GetSeizeGate().GetContext().GetConstraintPool().Release(context.GetSeizeGate());
                context.SetSeizeGate(((Constraints.ConstraintManager)(null)));
            }
            if ((context.refreshEvent != null)) {
                context.modelRun.Clock().Unschedule(context.refreshEvent);
                context.modelRun.GetEventPool().Return(context.refreshEvent);
                context.refreshEvent = null;
            }
            context.modelRun = null;
            if ((context.GetVisitor() == null)) {
                context.seizeRequest.Dispose();
            }
            context.SetVisitor(((VisitRequestGroup)(null)));
            context.seizedCount = (0);
            context.slotCount = (0);
            context.pendingCount = (0);
            context.requirementCounts.Clear();
            context.seizeRequest = null;
            context.isFinished = false;
            context.SetNext(((SeizeRequestContext)(null)));
        }
        
        /// <summary>
        /// Does not reset the context directly: the pool's Release calls Reset and puts the context
        /// on the free list. It reads modelRun, so it needs a context that has been initialized and
        /// not yet reset.
        /// </summary>
        public void Dispose() {
            this.modelRun.GetSeizeRequestContextPool().Release(this);
        }
    }
    
    /// <summary>
    /// A last-in, first-out free list of contexts, linked through each context's next field.
    /// </summary>
    internal class SeizeRequestPool2 {
        
        private SeizeRequestContext firstFree;
        
        public SeizeRequestPool2() {
        }
        
        /// <summary>
        /// Takes the most recently released context, or makes a new one if the list is empty. It
        /// unlinks the context before initializing it, so next is null while the context is in use.
        /// </summary>
        public SeizeRequestContext Acquire(SeizeRequest request, bool blocked, bool pendingSeize, Tables.RepeatGroup repeatGroup) {
            SeizeRequestContext context;
            if ((this.firstFree == null)) {
                context = new SeizeRequestContext();
            }
            else {
                context = this.firstFree;
                this.firstFree = context.GetNext();
                context.SetNext(((SeizeRequestContext)(null)));
            }
            context.Initialize(request, blocked, pendingSeize, repeatGroup);
            return context;
        }
        
        /// <summary>
        /// Resets first so that the context's events, handlers and gate are released before it is
        /// pushed onto the list head.
        /// </summary>
        public void Release(SeizeRequestContext context) {
            context.Reset();
            context.SetNext(this.firstFree);
            this.firstFree = context;
        }
    }
}
