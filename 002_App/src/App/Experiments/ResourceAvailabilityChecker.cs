/*
 * Tracks one seize request for a single resource requirement within a model run: it collects
 * matching resources, checks each for availability, seizes units, and waits in resource allocation
 * queues until enough resources are granted or the request is released. Begin must be called
 * first, because it sets the requirement and the model run that later methods use. Queue callbacks
 * call ShouldProceed to decide and Advance to act; the non-blocked paths go through
 * AllocateCandidates and CommitCandidates, or through a single-resource check and TrySeize, and
 * then reach Complete. Complete either finishes or aborts the request and undoes its queue
 * entries, or re-enqueues it. Constraint state changes schedule deferred rechecks of
 * seize-constraint logic, and two small Routing types carry resource state-change data and a
 * source-to-target amount.
 */
namespace App.Experiments {
    internal class ResourceAvailabilityChecker : Routing.ITokenRunContext {
        /// <summary>
        /// Resource matches collected by Begin. SeizeAmount removes an entry once it is seized, and
        /// Complete empties the list. The indexes stored in checkedConstraintIndexes are positions
        /// in this list.
        /// </summary>
        private System.Collections.Generic.List<Routing.ResourceCandidate> candidates = new System.Collections.Generic.List<Routing.ResourceCandidate>();
        private readonly Routing.SeizeRequestContext context;
        /// <summary>
        /// Candidates that passed IsResourceAvailable in the current AllocateCandidates pass.
        /// IsResourceAvailable also reads this list, so units already earmarked for the same
        /// resource earlier in the pass count against that resource's capacity.
        /// </summary>
        private readonly System.Collections.Generic.List<Routing.ResourceCandidate> availableCandidates = new System.Collections.Generic.List<Routing.ResourceCandidate>();
        /// <summary>
        /// Per-resource execution contexts built lazily by GetOrCreateGrant. An entry is dropped
        /// when its resource is seized, and all entries are dropped in Complete.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<Storage.ObjectRunSpace, TypedExecutionContext<ResourceAvailabilityChecker>> grants = new System.Collections.Generic.Dictionary<Storage.ObjectRunSpace, TypedExecutionContext<ResourceAvailabilityChecker>>();
        /// <summary>
        /// Total units seized per resource, summed across repeated seizes of the same resource.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<Storage.ObjectRunSpace, int> seizedAmounts = new System.Collections.Generic.Dictionary<Storage.ObjectRunSpace, int>();
        /// <summary>
        /// One allocation-queue entry per candidate resource, keyed by resource object, so a
        /// resource matched with several resource lists still gets a single entry. Complete cancels
        /// every entry left here.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<Storage.ObjectRunSpace, QueueEntry<ResourceAvailabilityChecker>> queueEntries = new System.Collections.Generic.Dictionary<Storage.ObjectRunSpace, QueueEntry<ResourceAvailabilityChecker>>();
        /// <summary>
        /// Indexes into candidates whose seize-constraint logic has been evaluated since the last
        /// clear. The single-argument IsResourceAvailable path can add -1.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<int> checkedConstraintIndexes = new System.Collections.Generic.HashSet<int>();
        private Routing.ResourceRequirement currentRequirement;
        private ModelRun modelRun;
        private Recording.ConstraintRecord availabilityRecord;
        private int grantedCount;
        /// <summary>
        /// Set by ForceRelease. It makes Complete end the request even while resources are still
        /// outstanding.
        /// </summary>
        private bool releaseRequested;
        private readonly global::System.EventHandler<Constraints.ConstraintStateEventArgs> constraintStateChangedHandler;
        /// <summary>
        /// The single pending recheck event, or null when none is scheduled.
        /// </summary>
        private Constraints.CalendarEvent recheckEvent;
        private readonly Constraints.TableRowHandler recheckCallback;
        /// <summary>
        /// finished and aborted together form the stop state read by IsStopped. Begin clears both,
        /// and Complete sets exactly one of them.
        /// </summary>
        private bool finished;
        private bool aborted;
        public ResourceAvailabilityChecker(Routing.SeizeRequestContext ac) {
            context = ac;
            // Both delegates are created once and held in fields. The instance passed to
            // AddStateChangedHandler can then be passed to RemoveStateChangedHandler in Complete,
            // and the recheck callback is reused for every rented event.
            constraintStateChangedHandler = new global::System.EventHandler<Constraints.ConstraintStateEventArgs>(this.OnConstraintStateChanged);
            recheckCallback = new Constraints.TableRowHandler(this.OnConstraintRecheck);
        }
        #region 属性
        [global::System.Runtime.CompilerServices.SpecialName]
        public Routing.SeizeRequestContext Context() { return context; }
        [global::System.Runtime.CompilerServices.SpecialName]
        public Routing.ResourceRequirement CurrentRequirement() { return currentRequirement; }
        [global::System.Runtime.CompilerServices.SpecialName]
        private void SetCurrentRequirement(Routing.ResourceRequirement ac) { currentRequirement = ac; }
        #endregion
        /// <summary>
        /// Starts a new request for one requirement: it resets per-request counters and flags,
        /// opens the constraint record when logging is on, and fills candidates. Queue entries are
        /// not created here; EnsureQueueStates creates them when Complete finds the request
        /// unfinished.
        /// </summary>
        internal void Begin(Routing.ResourceRequirement ac) {
            this.SetCurrentRequirement(ac);
            // The model run comes from the resource key cast to an element run space. Every later
            // method uses this field.
            modelRun = ((LogExpressions.ElementRunSpace)this.Context().GetResourceKey()).GetRunContext();
            releaseRequested = false;
            this.SetGrantedCount(0);
            seizedAmounts.Clear();
            this.SetFinished(false);
            this.SetAborted(false);
            // Registers a constraint on the entity's pending transfer, if there is one; Complete
            // removes it when the request stops.
            this.Context().GetEntity().GetPendingTransfer()?.AddConstraint();
            if (modelRun.IsConstraintLogEnabled()) {
                availabilityRecord = modelRun.CreateConstraintRecord(this.Context().GetResourceKey(), this.Context().GetEntity().GetPendingTransfer()?.InstanceId ?? 0, "Resource Availability", ac.DisplayName, ac.ModelName, ac.ResourceName);
                // The handler for constraint state changes is added, and a first recheck
                // scheduled, only when the gate has constraints and tracing is enabled in addition
                // to constraint logging.
                if (this.Context().GetSeizeGate()?.GetAllConstraints().Count > 0 && modelRun.IsTraceEnabled()) {
                    this.Context().GetSeizeGate().AddStateChangedHandler(constraintStateChangedHandler);
                    ScheduleConstraintRecheck();
                }
            }
            // CollectMatches receives the list by reference and fills it with the resources that
            // match the requirement.
            this.CurrentRequirement().CollectMatches(ref candidates);
            // Each matched resource's new-seize-request process runs once, if the resource defines
            // one, with the resource key as its context.
            for (int ad = 0; ad < candidates.Count; ad++) {
                candidates[ad].GetResourceObject().ResourceState().OnNewSeizeRequestProcess()?.ExecuteEntity(this.Context().GetResourceKey(), null, null, null, null, default(PropertyGrid.ColumnValue), false, false);
            }
        }
        /// <summary>
        /// Enqueues this request in the allocation queue of every candidate resource that is not
        /// yet queued. The count check skips the loop when each candidate already has an entry.
        /// Does nothing once the request is stopped.
        /// </summary>
        internal void EnsureQueueStates() {
            if (IsStopped()) {
                return;
            }
            if (this.Context().GetEntity().TraceFlag) {
                string ak = global::Localization.ResourceStrings.ResourceSeizeRequestWaitingToSeizeResources();
                string ad = string.Format(ak, this.Context().GetResourceKey().HierarchicalName, this.RemainingCapacity().ToString(), this.CurrentRequirement().ObjectSeizeType.ToString(), this.CurrentRequirement().HierarchicalName);
                this.Context().GetEntity().traceMethod(this.Context().GetEntity(), global::Localization.ScopeKind.Scope0, ad);
            }
            // The counts can stay unequal when one resource appears more than once in candidates,
            // because entries are keyed by resource; the TryGetValue check keeps such a resource
            // from being queued twice.
            if (queueEntries.Count < candidates.Count) {
                for (int ag = 0; ag < candidates.Count; ag++) {
                    QueueEntry<ResourceAvailabilityChecker> ah;
                    if (!queueEntries.TryGetValue(candidates[ag].GetResourceObject(), out ah)) {
                        // Entries come from the run's pooled population, and StartAllocation
                        // places the entry in the resource's allocation queue.
                        QueueEntry<ResourceAvailabilityChecker> aj = modelRun.availabilityCheckerPopulation.Acquire(this);
                        queueEntries.Add(candidates[ag].GetResourceObject(), aj);
                        candidates[ag].GetResourceObject().ResourceState().StartAllocation(aj);
                    }
                }
            }
        }
        internal bool HasQueueState(Storage.ObjectRunSpace ac) { return queueEntries.ContainsKey(ac); }
        /// <summary>
        /// Evaluates every candidate, orders the available ones, and records the first
        /// RemainingCapacity of them as requirements on the context without seizing anything.
        /// Returns true when enough candidates are available to cover the remaining count, and also
        /// when the request is stopped or nothing remains. CommitCandidates does the actual seizing
        /// from availableCandidates.
        /// </summary>
        internal bool AllocateCandidates() {
            if (IsStopped()) {
                return true;
            }
            Scheduling.ProfilerHost.ProfilerScope? ac = modelRun?.Clock().Tracer?.BeginScope("Checking availability of all necessary resources to complete resource requirement");
            try {
                if (this.Context().GetEntity().TraceFlag) {
                    string bd = global::Localization.ResourceStrings.ResourceSeizeRequestCheckingResourcesAvailability();
                    string ag = string.Format(bd, this.Context().GetResourceKey().HierarchicalName, this.RemainingCapacity().ToString(), this.CurrentRequirement().ObjectSeizeType.ToString(), this.CurrentRequirement().HierarchicalName);
                    this.Context().GetEntity().traceMethod(this.Context().GetEntity(), global::Localization.ScopeKind.Scope0, ag);
                }
                // Having nothing left to seize counts as satisfied.
                if (this.RemainingCapacity() <= 0) {
                    return true;
                }
                // Both per-pass collections restart empty, because IsResourceAvailable reads
                // availableCandidates and adds to checkedConstraintIndexes while the loop runs.
                availableCandidates.Clear();
                checkedConstraintIndexes.Clear();
                for (int ak = 0; ak < candidates.Count; ak++) {
                    Storage.ObjectRunSpace al = candidates[ak].GetResourceObject();
                    PropertyGrid.ColumnValue am = candidates[ak].GetResourceList();
                    // The candidate index ak is passed so the constraint check can mark this index
                    // as evaluated.
                    if (this.IsResourceAvailable(al, am, ak)) {
                        // The score of -1 and the false flags are placeholders, filled in below
                        // only when there is more than one candidate to order. The candidate's
                        // index in candidates is kept.
                        availableCandidates.Add(new Routing.ResourceCandidate(al, am, -1d, false, false, ak, 0));
                    }
                }
                // The stop state is read again after the evaluation loop. A stopped request
                // reports true without recording any requirements.
                if (IsStopped()) {
                    return true;
                }
                if (this.Context().GetEntity().TraceFlag) {
                    string bg = global::Localization.ResourceStrings.ResourceSeizeRequestFinishedCheckingResourcesAvailability();
                    string ao = string.Format(bg, this.Context().GetResourceKey().HierarchicalName, availableCandidates.Count.ToString(), this.CurrentRequirement().ObjectSeizeType.ToString(), this.CurrentRequirement().HierarchicalName);
                    this.Context().GetEntity().traceMethod(this.Context().GetEntity(), global::Localization.ScopeKind.Scope0, ao);
                }
                // Scoring and sorting are skipped for zero or one available candidate, where order
                // cannot matter.
                if (availableCandidates.Count > 1) {
                    for (int ap = 0; ap < availableCandidates.Count; ap++) {
                        Storage.ObjectRunSpace aq = availableCandidates[ap].GetResourceObject();
                        PropertyGrid.ColumnValue ar = availableCandidates[ap].GetResourceList();
                        // Two flags are computed for the comparer: whether this resource holds a
                        // reservation for the resource key, and whether that reservation's
                        // GetTimeUnit value equals the requirement's ResourceList.
                        bool @as = aq.ResourceState().GetReservedAmount(this.Context().GetResourceKey()) > 0d;
                        bool at = false;
                        if (@as) {
                            Routing.TimedHold au;
                            aq.ResourceState().TryGetReservation(this.Context().GetResourceKey(), out au);
                            at = au.GetTimeUnit().Equals(this.CurrentRequirement().ResourceList);
                        }
                        // The rebuilt candidate carries the requirement's selection score for this
                        // resource and list.
                        availableCandidates[ap] = new Routing.ResourceCandidate(aq, ar, this.CurrentRequirement().ComputeSelectionScore(aq, ar), @as, at, availableCandidates[ap].GetListIndex(), 0);
                    }
                    availableCandidates.Sort(Routing.ResourceCandidate.GetComparer());
                }

                // Only the leading candidates, up to the remaining count, are recorded. With 4
                // available and a RemainingCapacity of 2, the first two in sorted order each get a
                // requirement of their units per resource.
                for (int aw = 0; aw < availableCandidates.Count && aw < this.RemainingCapacity(); aw++) {
                    Storage.ObjectRunSpace ax = availableCandidates[aw].GetResourceObject();
                    PropertyGrid.ColumnValue ay = availableCandidates[aw].GetResourceList();
                    this.Context().AddRequirement(ax, this.CurrentRequirement().ComputeUnitsPerResource(ax, ay));
                }
                // True when the available count covers the remaining count, for example 3
                // available against 2 remaining. With 1 available against 2 the result is false,
                // though that one candidate is still recorded as a requirement above.
                return (availableCandidates.Count >= this.RemainingCapacity());
            }
            finally { ac?.Dispose(); }
        }
        /// <summary>
        /// Checks one resource outside a full pass, resolving its resource list from the
        /// requirement. The index -1 marks that the resource has no position in candidates.
        /// </summary>
        private bool IsResourceAvailable(Storage.ObjectRunSpace ac) {
            PropertyGrid.ColumnValue ad;
            this.CurrentRequirement().TryGetResourceSpecifier(ac, out ad);
            return this.IsResourceAvailable(ac, ad, -1);
        }
        /// <summary>
        /// Runs the availability checks in order and returns false at the first one that fails:
        /// remaining count, units per resource, capacity, selection condition, seize rule sets,
        /// seize-constraint logic and the resource's capacity process. Each failure is traced when
        /// the entity's trace flag is set.
        /// </summary>
        private bool IsResourceAvailable(Storage.ObjectRunSpace ac, PropertyGrid.ColumnValue ad, int ae) {
            Scheduling.ProfilerHost.ProfilerScope? af = ac?.GetModelContext().Tracer?.BeginScope("Checking resource availability (" + ac.HierarchicalName + ")", ac.ElementDefinition);
            try {
                // The units this resource would supply for the requirement; a non-positive value
                // fails below.
                int ag = this.CurrentRequirement().ComputeUnitsPerResource(ac, ad);
                if (this.Context().GetEntity().TraceFlag) {
                    string al = string.Format(global::Localization.ResourceStrings.ResourceSeizeRequestCheckingResourceAvailability(), (object)this.Context().GetResourceKey().HierarchicalName, (object)ag.ToString(), (object)ac.HierarchicalName);
                    this.Context().GetEntity().traceMethod(this.Context().GetEntity(), global::Localization.ScopeKind.Scope0, al);
                }

                if (this.RemainingCapacity() <= 0) {
                    if (this.Context().GetEntity().TraceFlag) {
                        string am = string.Format(global::Localization.ResourceStrings.ResourceSeizeRequestCheckingResourceAvailabilityNonPositiveNumberOfResources(), (object)this.Context().GetResourceKey().HierarchicalName, (object)ac.HierarchicalName);
                        this.Context().GetEntity().traceMethod(this.Context().GetEntity(), global::Localization.ScopeKind.Scope0, am);
                    }
                    return false;
                }
                if (ag <= 0) {
                    if (this.Context().GetEntity().TraceFlag) {
                        string ao = string.Format(global::Localization.ResourceStrings.ResourceSeizeRequestCheckingResourceAvailabilityNonPositiveUnitsPerResource(), (object)this.Context().GetResourceKey().HierarchicalName, (object)ag.ToString(), (object)ac.HierarchicalName);
                        this.Context().GetEntity().traceMethod(this.Context().GetEntity(), global::Localization.ScopeKind.Scope0, ao);
                    }
                    return false;
                }
                // Capacity already spoken for: the context's recorded requirement for this
                // resource, plus ag for each time the resource already appears in
                // availableCandidates this pass. Example: a recorded 1, an ag of 2 and one earlier
                // entry give 3.
                double ah = this.Context().GetRequirement(ac);
                for (int ap = 0; ap < availableCandidates.Count; ap++) {
                    if ((object)availableCandidates[ap].GetResourceObject() == (object)ac) {
                        ah += ag;
                    }
                }
                // The selection condition is evaluated once up front because the shortcut below
                // also needs it.
                bool ai = this.CurrentRequirement().IsSelectionConditionMet(ac, ad);
                // Shortcut for when the resource is the resource key itself. Enough raw available
                // capacity after the committed amount, together with a true selection condition,
                // returns true at once and skips the per-entity capacity, rule-set, constraint and
                // process checks. If the condition is false, checking continues and still ends in
                // false.
                if ((object)ac == (object)this.Context().GetResourceKey() && ac.ResourceState().AvailableCapacity() - ah >= ag) {

                    if (ai) return true;
                }
                // Capacity available to this entity, less the committed amount. Continuing the
                // example: 5 available minus 3 leaves 2, which covers an ag of 2; 4 available
                // would leave 1 and fail.
                double aj = ac.ResourceState().GetAvailableForEntity(this.Context().GetResourceKey()) - ah;
                if (aj < ag) {
                    if (this.Context().GetEntity().TraceFlag) {
                        string ar = string.Format(global::Localization.ResourceStrings.ResourceSeizeRequestCheckingResourceAvailabilityInsufficientCapacityAvailable(), (object)this.Context().GetResourceKey().HierarchicalName, (object)ag.ToString(), (object)ac.HierarchicalName);
                        this.Context().GetEntity().traceMethod(this.Context().GetEntity(), global::Localization.ScopeKind.Scope0, ar);
                    }
                    return false;
                }
                if (this.Context().GetEntity().TraceFlag) {
                    string @as = string.Format(global::Localization.ResourceStrings.ResourceSeizeRequestFinishedCheckingResourceAvailability(), (object)this.Context().GetResourceKey().HierarchicalName, (object)aj.ToString(), (object)ac.HierarchicalName);
                    this.Context().GetEntity().traceMethod(this.Context().GetEntity(), global::Localization.ScopeKind.Scope0, @as);
                }
                if (!ai) {
                    if (this.Context().GetEntity().TraceFlag) {
                        string at = string.Format(global::Localization.ResourceStrings.ResourceSeizeRequestCheckingResourceAvailabilityResourceSelectionConditionReturnedFalse(), (object)this.Context().GetResourceKey().HierarchicalName, (object)ag.ToString(), (object)ac.HierarchicalName);
                        this.Context().GetEntity().traceMethod(this.Context().GetEntity(), global::Localization.ScopeKind.Scope0, at);
                    }
                    return false;
                }
                // When a seize rule set exists, the run decides whether the key may seize this
                // target, scoped by the key's current location parent. The target is named by the
                // requirement's resource list instance name when that list is set, and by the
                // resource's display path otherwise.
                if (this.modelRun.HasSeizeRuleSetCreated()) {
                    if (!this.modelRun.IsSeizeAllowed(
                        ((LogExpressions.ElementRunSpace)this.Context().GetResourceKey()).GetDisplayPath(),
                        !this.CurrentRequirement().ResourceList.IsEmpty() ? this.CurrentRequirement().ResourceList.GetInstanceName() : ((LogExpressions.ElementRunSpace)ac).GetDisplayPath(),
                        this.Context().GetResourceKey().CurrentLocationParent?.HierarchicalName)) {
                        if (this.Context().GetEntity().TraceFlag) {
                            string av = string.Format(global::Localization.ResourceStrings.ResourceSeizeRequestCheckingResourceAvailabilityStipulatedResourceAllocationDependencyPreventingSeize(), (object)this.Context().GetResourceKey().HierarchicalName, (object)ag.ToString(), (object)ac.HierarchicalName);
                            this.Context().GetEntity().traceMethod(this.Context().GetEntity(), global::Localization.ScopeKind.Scope0, av);
                        }
                        return false;
                    }
                }
                // Resource-list rules apply only when the requirement names a non-empty resource
                // list. The list and the specific resource are checked together.
                if (this.modelRun.HasSeizeRuleSet()) {
                    if (!this.CurrentRequirement().ResourceList.IsEmpty()) {
                        if (!this.modelRun.IsResourceListAllowed(
                            ((LogExpressions.ElementRunSpace)this.Context().GetResourceKey()).GetDisplayPath(),
                            this.CurrentRequirement().ResourceList.GetInstanceName(),
                            ((LogExpressions.ElementRunSpace)ac).GetDisplayPath(),
                            this.Context().GetResourceKey().CurrentLocationParent?.HierarchicalName)) {
                            if (this.Context().GetEntity().TraceFlag) {
                                string aw = string.Format(global::Localization.ResourceStrings.ResourceSeizeRequestCheckingResourceAvailabilityStipulatedResourceListRequirementPreventingSeize(), (object)this.Context().GetResourceKey().HierarchicalName, (object)ag.ToString(), (object)ac.HierarchicalName);
                                this.Context().GetEntity().traceMethod(this.Context().GetEntity(), global::Localization.ScopeKind.Scope0, aw);
                            }
                            return false;
                        }
                    }
                }
                // Seize-constraint logic runs only when the gate has constraints. The index is
                // marked as evaluated whether the check passes or fails, so OnConstraintRecheck
                // skips it.
                if (this.Context().GetSeizeGate()?.GetAllConstraints().Count > 0) {
                    if (this.Context().GetEntity().TraceFlag) {
                        string ax = string.Format(global::Localization.ResourceStrings.ResourceSeizeRequestCheckingResourceAvailabilityCheckingSeizeConstraintLogic(), (object)this.Context().GetResourceKey().HierarchicalName, (object)ac.HierarchicalName);
                        this.Context().GetEntity().traceMethod(this.Context().GetEntity(), global::Localization.ScopeKind.Scope0, ax);
                    }
                    bool br = this.Context().GetSeizeGate().CheckLocationConstraints(ac, ad);
                    this.checkedConstraintIndexes.Add(ae);
                    if (!br) {
                        if (this.Context().GetEntity().TraceFlag) {
                            string ay = string.Format(global::Localization.ResourceStrings.ResourceSeizeRequestCheckingResourceAvailabilitySeizeConstraintLogicIsNotSatisfied(), (object)this.Context().GetResourceKey().HierarchicalName, (object)ag.ToString(), (object)ac.HierarchicalName);
                            this.Context().GetEntity().traceMethod(this.Context().GetEntity(), global::Localization.ScopeKind.Scope0, ay);
                        }
                        return false;
                    }
                }
                // The resource's own capacity process, when it has one, gives the final answer for
                // this key and resource list.
                if (ac.ResourceState().HasCapacityProcess()) {
                    if (this.Context().GetEntity().TraceFlag) {
                        string az = string.Format(global::Localization.ResourceStrings.ResourceSeizeRequestCheckingResourceAvailabilityExecutingOnEvaluatingSeizeRequestProcess(), (object)this.Context().GetResourceKey().HierarchicalName, (object)ac.HierarchicalName);
                        this.Context().GetEntity().traceMethod(this.Context().GetEntity(), global::Localization.ScopeKind.Scope0, az);
                    }
                    if (!ac.ResourceState().CheckCapacityProcess(this.Context().GetResourceKey(), ad)) {
                        if (this.Context().GetEntity().TraceFlag) {
                            string ba = string.Format(global::Localization.ResourceStrings.ResourceSeizeRequestCheckingResourceAvailabilityOnEvaluatingSeizeRequestProcessReturnedFalse(), (object)this.Context().GetResourceKey().HierarchicalName, (object)ag.ToString(), (object)ac.HierarchicalName);
                            this.Context().GetEntity().traceMethod(this.Context().GetEntity(), global::Localization.ScopeKind.Scope0, ba);
                        }
                        return false;
                    }
                }
                return true;
            }
            finally { af?.Dispose(); }
        }
        /// <summary>
        /// Returns the cached execution context for a resource, creating it on first request. It is
        /// built from the passed execution context, the resource key, the selector's context object
        /// and the resource's queue entry, which is the default value when the resource has no
        /// entry in queueEntries.
        /// </summary>
        internal TypedExecutionContext<ResourceAvailabilityChecker> GetOrCreateGrant(Storage.ObjectRunSpace ac, AddInLoading.ContextSelector ad, Calendars.ExecutionContext ae) {
            TypedExecutionContext<ResourceAvailabilityChecker> af;
            if (!this.grants.TryGetValue(ac, out af)) {
                QueueEntry<ResourceAvailabilityChecker> ag;
                this.queueEntries.TryGetValue(ac, out ag);
                af = new TypedExecutionContext<ResourceAvailabilityChecker>(ae, ac, this.Context().GetResourceKey(), ad.ContextObject(), ag);
                this.grants.Add(ac, af);
            }
            return af;
        }
        /// <summary>
        /// Seizes from availableCandidates in their sorted order, then clears the list and calls
        /// Complete. Nothing is seized when the list is empty or the context is already finished.
        /// Returns whether the request is now stopped.
        /// </summary>
        internal bool CommitCandidates() {
            if (this.IsStopped()) {
                return true;
            }
            if (this.availableCandidates.Count > 0 && !this.Context().IsFinished()) {
                for (int ac = 0; ac < this.availableCandidates.Count; ac++) {
                    // Failed seizes do not stop the loop. The order of the operands means the loop
                    // ends early only right after a successful seize that leaves RemainingCapacity
                    // at zero or below.
                    if (this.SeizeAmount(this.availableCandidates[ac].GetResourceObject(), this.availableCandidates[ac].GetResourceList()) && this.RemainingCapacity() <= 0) {
                        break;
                    }
                }
            }
            this.availableCandidates.Clear();
            this.Complete();
            return this.IsStopped();
        }
        /// <summary>
        /// Seizes a single resource chosen by the queue, resolving its resource list from the
        /// requirement.
        /// </summary>
        internal bool TrySeize(Storage.ObjectRunSpace ac) {
            PropertyGrid.ColumnValue ad;
            this.CurrentRequirement().TryGetResourceSpecifier(ac, out ad);
            return this.SeizeAmount(ac, ad);
        }
        /// <summary>
        /// Seizes units of one resource for the entity. This requires a request that is not
        /// stopped, a positive remaining count, positive units per resource, and units no greater
        /// than the resource's available capacity. Returns true after the seize; otherwise it
        /// traces the first failing condition and returns false.
        /// </summary>
        internal bool SeizeAmount(Storage.ObjectRunSpace ac, PropertyGrid.ColumnValue ad) {
            if (this.IsStopped()) {
                return false;
            }
            int ae = this.CurrentRequirement().ComputeUnitsPerResource(ac, ad);
            if (this.RemainingCapacity() > 0 && ae > 0 && ae <= ac.ResourceState().AvailableCapacity()) {
                // The granted count rises by one per seized resource, not by units: seizing 3
                // units counts as 1 toward ComputeNumberOfResources, while seizedAmounts gains 3.
                int af = this.GrantedCount() + 1;
                this.SetGrantedCount(af);
                int ag;
                if (this.seizedAmounts.TryGetValue(ac, out ag)) {
                    this.seizedAmounts[ac] = ag + ae;
                } else {
                    this.seizedAmounts.Add(ac, ae);
                }
                QueueEntry<ResourceAvailabilityChecker> ah;
                // A queued resource leaves its allocation queue and loses its cached grant. A
                // resource seized without a queue entry has its allocation queue statistics
                // cleared instead.
                if (this.queueEntries.TryGetValue(ac, out ah)) {
                    this.queueEntries.Remove(ac);
                    this.grants.Remove(ac);
                    ac.ResourceState().CancelAllocation(ah);
                } else {
                    ac.GetAllocationQueue().ClearStatistics();
                }
                // Only the first candidate with the same resource object and an equal resource
                // list is removed, so other lists for the same resource remain candidates.
                for (int ai = 0; ai < this.candidates.Count; ai++) {
                    if ((object)this.candidates[ai].GetResourceObject() == (object)ac) {
                        if (this.candidates[ai].GetResourceList().Equals(ad)) {
                            this.candidates.RemoveAt(ai);
                            break;
                        }
                    }
                }
                // The seize itself happens on the resource key. It receives the entity, the units,
                // the efficiency, and the requirement's processes, cost settings, resource list
                // and destination.
                this.Context().GetResourceKey().SeizeUnits(this.Context().GetEntity(), ac, ae, this.CurrentRequirement().ComputeResourceEfficiency(ac, ad), this.Context().GetRequestedResource(), this.Context().GetDemand(), this.CurrentRequirement().OnSeizedProcess, this.CurrentRequirement().RecordResourceCost, this.CurrentRequirement().PerUseCostMethod, this.CurrentRequirement().ResourceList, this.CurrentRequirement().DestinationNode, this.CurrentRequirement().OnCapacityChangedProcess);
                if (this.Context().GetSeizeGate() != null) {
                    if (this.Context().GetEntity().TraceFlag) {
                        string al = string.Format(global::Localization.ResourceStrings.ResourceSeizeRequestCheckingReservationsToSatisfySeizeConstraintLogic(), (object)this.Context().GetResourceKey().HierarchicalName, (object)ac.HierarchicalName);
                        this.Context().GetEntity().traceMethod(this.Context().GetEntity(), global::Localization.ScopeKind.Scope0, al);
                    }
                    // With a seize gate present, its constraints are refreshed for the seized
                    // resource and list after every seize.
                    this.Context().GetSeizeGate().RefreshConstraints(ac, ad);
                }
                this.Context().ForwardVisit(ac, ad, this.CurrentRequirement());
                return true;
            }
            // Failure reasons are traced in the same precedence as the condition above: remaining
            // count first, then units, then capacity. A stopped request has already returned false
            // without tracing.
            if (this.Context().GetEntity().TraceFlag) {
                if (this.RemainingCapacity() <= 0) {
                    string am = string.Format(global::Localization.ResourceStrings.ResourceSeizeRequestCheckingResourceAvailabilityNonPositiveNumberOfResources(), (object)this.Context().GetResourceKey().HierarchicalName, (object)ac.HierarchicalName);
                    this.Context().GetEntity().traceMethod(this.Context().GetEntity(), global::Localization.ScopeKind.Scope0, am);
                } else if (ae <= 0) {
                    string an = string.Format(global::Localization.ResourceStrings.ResourceSeizeRequestCheckingResourceAvailabilityNonPositiveUnitsPerResource(), (object)this.Context().GetResourceKey().HierarchicalName, (object)ae.ToString(), ac.HierarchicalName);
                    this.Context().GetEntity().traceMethod(this.Context().GetEntity(), global::Localization.ScopeKind.Scope0, an);
                } else {
                    string ao = string.Format(global::Localization.ResourceStrings.ResourceSeizeRequestCheckingResourceAvailabilityInsufficientCapacityAvailable(), (object)this.Context().GetResourceKey().HierarchicalName, (object)ae.ToString(), ac.HierarchicalName);
                    this.Context().GetEntity().traceMethod(this.Context().GetEntity(), global::Localization.ScopeKind.Scope0, ao);
                }
            }
            return false;
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public int GrantedCount() { return grantedCount; }
        [global::System.Runtime.CompilerServices.SpecialName]
        private void SetGrantedCount(int ac) { grantedCount = ac; }
        [global::System.Runtime.CompilerServices.SpecialName]
        public int RemainingCapacity() { return this.CurrentRequirement().ComputeNumberOfResources() - this.GrantedCount(); }
        /// <summary>
        /// Resets the requirement's evaluation state and traces the remaining count. Complete then
        /// decides whether the request ends or stays queued.
        /// </summary>
        internal void ReleaseRequests() {
            this.CurrentRequirement().Reset();
            if (this.Context().GetEntity().TraceFlag) {
                string ag = global::Localization.ResourceStrings.ResourceSeizeRequestCheckingRemainingNumberResourcesRequired();
                string ad = string.Format(ag, this.Context().GetResourceKey().HierarchicalName, this.CurrentRequirement().ObjectSeizeType.ToString(), this.CurrentRequirement().HierarchicalName, this.RemainingCapacity().ToString());
                this.Context().GetEntity().traceMethod(this.Context().GetEntity(), global::Localization.ScopeKind.Scope0, ad);
            }
            this.Complete();
        }
        public int GetSeizedAmount(Storage.ObjectRunSpace ac) {
            int ad;
            if (this.seizedAmounts.TryGetValue(ac, out ad)) {
                return ad;
            }
            return 0;
        }
        /// <summary>
        /// Called with a queue entry to decide whether this request can go ahead now; Advance
        /// performs the matching action. Returns true for a stopped request and false when the
        /// context's constraint check fails. Requirements recorded on the context are cleared
        /// first, so the evaluation that follows starts from zero committed capacity.
        /// </summary>
        internal bool ShouldProceed(QueueEntry<ResourceAvailabilityChecker> ac) {
            if (this.IsStopped()) {
                return true;
            }
            if (!this.Context().CheckConstraint()) {
                return false;
            }
            this.Context().ClearRequirements();
            // For a blocked context, which must seize all its slots together, every slot's
            // requirement is reset and the context tries to acquire them all at once.
            if (this.Context().IsBlocked()) {
                int ad;
                for (ad = 0; ad < this.Context().GetSlotCount(); ad++) {
                    this.Context().GetSeizeSlots()[ad].CurrentRequirement().Reset();
                }
                if (this.Context().GetEntity().TraceFlag) {
                    string ae = string.Format(global::Localization.ResourceStrings.ResourceSeizeRequestCheckingResourcesAvailabilityToSatisfyMustSimultaneouslySeizeRequirement(), (object)this.Context().GetResourceKey().HierarchicalName);
                    this.Context().GetEntity().traceMethod(this.Context().GetEntity(), global::Localization.ScopeKind.Scope0, ae);
                }
                return this.Context().TryAcquireAll();
            } else {
                this.CurrentRequirement().Reset();
                // Full candidate evaluation is used when the run always applies the selection goal
                // or the context is not a pending seize. It passes when enough candidates are
                // available or when at least one is. Otherwise only the resource that owns the
                // queue entry is checked.
                if (this.modelRun.AlwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueue() || !this.Context().IsPendingSeize()) {
                    bool ag = this.AllocateCandidates() || this.availableCandidates.Count > 0;
                    return ag;
                }
                // The run space of the queue entry's parent queue state is taken as the resource
                // being evaluated.
                Storage.ObjectRunSpace ad = ac.ParentQueueStateRunSpace.GetRunSpace() as Storage.ObjectRunSpace;
                bool ae = this.IsResourceAvailable(ad);
                return ae;
            }
        }
        /// <summary>
        /// Acts on ShouldProceed with the same branch choice: try to satisfy all slots together,
        /// commit the sorted candidates, or seize just the queue's resource and then call Complete.
        /// </summary>
        internal void Advance(QueueEntry<ResourceAvailabilityChecker> ac) {
            if (this.Context().IsBlocked()) {
                this.Context().TrySatisfySlots();
            } else {
                if (this.modelRun.AlwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueue() || !this.Context().IsPendingSeize()) {
                    this.CommitCandidates();
                } else {
                    Storage.ObjectRunSpace ad = ac.ParentQueueStateRunSpace.GetRunSpace() as Storage.ObjectRunSpace;
                    this.TrySeize(ad);
                    this.Complete();
                }
            }
        }
        /// <summary>
        /// Ends the request whatever remains. Complete then marks it finished if anything was
        /// granted and aborted otherwise.
        /// </summary>
        internal void ForceRelease() {
            this.releaseRequested = true;
            this.Complete();
        }
        /// <summary>
        /// Ends the request when the context is unfinished and nothing remains to seize, or when a
        /// release was requested; otherwise it re-enqueues through EnsureQueueStates. Does nothing
        /// once the request is stopped, so the cleanup below runs at most once per Begin.
        /// </summary>
        internal void Complete() {
            if (this.IsStopped()) {
                return;
            }
            // && binds tighter than ||, so a release request ends the request even if the context
            // is already finished or resources remain.
            if (!this.Context().IsFinished() && this.RemainingCapacity() <= 0 || this.releaseRequested) {
                // The request is finished if at least one resource was granted or none remain, and
                // aborted otherwise. A forced release with 0 of 2 granted aborts; with 1 of 2
                // granted it finishes.
                if (this.GrantedCount() > 0 || this.RemainingCapacity() <= 0) {
                    this.SetFinished(true);
                } else {
                    this.SetAborted(true);
                }
                if (this.Context().GetEntity().TraceFlag) {
                    if (this.IsFinished()) {
                        string ak = global::Localization.ResourceStrings.ResourceSeizeRequestCompletedSeizeOfResources();
                        string ad = string.Format(ak, this.Context().GetResourceKey().HierarchicalName, this.GrantedCount().ToString(), this.CurrentRequirement().ObjectSeizeType.ToString(), this.CurrentRequirement().HierarchicalName);
                        this.Context().GetEntity().traceMethod(this.Context().GetEntity(), global::Localization.ScopeKind.Scope0, ad);
                    } else {
                        string ah = global::Localization.ResourceStrings.ResourceSeizeRequestCancellingRequest();
                        string ai = string.Format(ah, this.Context().GetResourceKey().HierarchicalName, this.RemainingCapacity().ToString(), this.CurrentRequirement().ObjectSeizeType.ToString(), this.CurrentRequirement().HierarchicalName);
                        this.Context().GetEntity().traceMethod(this.Context().GetEntity(), global::Localization.ScopeKind.Scope0, ai);
                    }
                }
                // The cleanup undoes Begin: it removes the pending transfer constraint, closes the
                // constraint record, cancels every outstanding queue entry and empties all
                // per-request collections.
                this.Context().GetEntity().GetPendingTransfer()?.RemoveConstraint();
                this.modelRun.EndConstraintRecord(this.availabilityRecord);
                this.availabilityRecord = null;
                foreach (global::System.Collections.Generic.KeyValuePair<Storage.ObjectRunSpace, QueueEntry<ResourceAvailabilityChecker>> keyValuePair in this.queueEntries) {
                    Storage.ObjectRunSpace wv = keyValuePair.Key;
                    QueueEntry<ResourceAvailabilityChecker> entry = keyValuePair.Value;
                    wv.ResourceState().CancelAllocation(entry);
                }
                this.queueEntries.Clear();
                this.grants.Clear();
                this.candidates.Clear();
                this.availableCandidates.Clear();
                // Whenever the gate has constraints, the handler is removed, and any pending
                // recheck event is unscheduled and returned to the event pool.
                if (this.Context().GetSeizeGate()?.GetAllConstraints().Count > 0) {
                    this.Context().GetSeizeGate().RemoveStateChangedHandler(this.constraintStateChangedHandler);
                    this.checkedConstraintIndexes.Clear();
                    if (this.recheckEvent != null) {
                        this.modelRun.Clock().Unschedule(this.recheckEvent);
                        this.modelRun.GetEventPool().Return(this.recheckEvent);
                        this.recheckEvent = null;
                    }
                }
                // A finished request is handed on through Distributions; an aborted one increments
                // the context's pending count.
                if (this.IsFinished()) {
                    this.Context().Distributions();
                    return;
                }
                this.Context().IncrementPending();
                return;
            }
            this.EnsureQueueStates();
        }

        /// <summary>
        /// Any constraint state change invalidates earlier evaluations, so all indexes are cleared.
        /// A recheck is scheduled for every constraint type except Material.
        /// </summary>
        private void OnConstraintStateChanged(object ac, Constraints.ConstraintStateEventArgs ad) {
            this.checkedConstraintIndexes.Clear();
            if (ad.Constraint().GetConstraintType() != Dorvetec.DorvetecEnums.ConstraintType.Material) {
                this.ScheduleConstraintRecheck();
            }
        }
        /// <summary>
        /// Rents an event from the clock's pool and schedules it with the shared callback, unless
        /// one is already pending, so a burst of changes produces a single recheck.
        /// </summary>
        private void ScheduleConstraintRecheck() {
            if (this.recheckEvent == null) {
                this.recheckEvent = this.modelRun.Clock().Pool().Rent();
                this.recheckEvent.SetCallback(this.recheckCallback);
                this.modelRun.Clock().Schedule(this.recheckEvent);
            }
        }
        /// <summary>
        /// Clears the pending reference first so later changes can schedule a new recheck. It then
        /// evaluates seize-constraint logic for every candidate index not yet checked; the results
        /// are not used here, and each index is only marked as evaluated.
        /// </summary>
        private void OnConstraintRecheck(Constraints.CalendarEvent ac) {
            this.recheckEvent = null;
            // The loop is skipped when the number of checked indexes has reached the candidate
            // count.
            if (this.Context().GetSeizeGate().GetAllConstraints().Count > 0 && this.checkedConstraintIndexes.Count < this.candidates.Count) {
                for (int ad = 0; ad < this.candidates.Count; ad++) {
                    if (!this.checkedConstraintIndexes.Contains(ad)) {
                        if (this.Context().GetEntity().TraceFlag) {
                            string ae = string.Format(global::Localization.ResourceStrings.ResourceSeizeRequestCheckingResourceAvailabilityCheckingSeizeConstraintLogic(), (object)this.Context().GetResourceKey().HierarchicalName, (object)this.candidates[ad].GetResourceObject().HierarchicalName);
                            this.Context().GetEntity().traceMethod(this.Context().GetEntity(), global::Localization.ScopeKind.Scope0, ae);
                        }
                        this.Context().GetSeizeGate().CheckLocationConstraints(this.candidates[ad].GetResourceObject(), this.candidates[ad].GetResourceList());
                        this.checkedConstraintIndexes.Add(ad);
                    }
                }
            }
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public bool IsFinished() { return this.finished; }
        [global::System.Runtime.CompilerServices.SpecialName]
        private void SetFinished(bool ac) { this.finished = ac; }
        [global::System.Runtime.CompilerServices.SpecialName]
        public bool IsAborted() { return this.aborted; }
        [global::System.Runtime.CompilerServices.SpecialName]
        private void SetAborted(bool ac) { this.aborted = ac; }
        /// <summary>
        /// Stopped means finished or aborted. Many of the methods above return early once this is
        /// true.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public bool IsStopped() { return this.IsFinished() || this.IsAborted(); }

        // Explicit interface members
        Definitions.TokenRunSpace2 Routing.ITokenRunContext.TokenRunSpace
        {
            // Through the interface, the token run space is the context's entity.
            get { return this.Context().GetEntity(); }
        }
        Storage.ObjectRunSpace Routing.ITokenRunContext.AssociatedObjectRunSpace
        {
            // Through the interface, the associated object run space is the request's resource
            // key.
            get { return this.Context().GetResourceKey(); }
        }
    }
}
namespace Routing {
    /// <summary>
    /// Event data carrying a resource's automatic state before and after a change; the first
    /// constructor argument is the old state.
    /// </summary>
    internal class ResourceStateChangeArgs : System.EventArgs {
        private readonly Dorvetec.Engine.Resources.ResourceAutoState oldState;
        private readonly Dorvetec.Engine.Resources.ResourceAutoState newState;
        public ResourceStateChangeArgs(Dorvetec.Engine.Resources.ResourceAutoState y, Dorvetec.Engine.Resources.ResourceAutoState z) {
            oldState = y;
            newState = z;
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public Dorvetec.Engine.Resources.ResourceAutoState OldState() { return oldState; }
        [global::System.Runtime.CompilerServices.SpecialName]
        public Dorvetec.Engine.Resources.ResourceAutoState NewState() { return newState; }
    }

    /// <summary>
    /// Immutable value pairing a source and a target run space with a double amount. The readonly
    /// accessors return the stored fields.
    /// </summary>
    internal struct ResourceTransfer {
        private readonly Storage.ObjectRunSpace source;
        private readonly Storage.ObjectRunSpace target;
        private readonly double amount;
        public ResourceTransfer(Storage.ObjectRunSpace y, Storage.ObjectRunSpace z, double aa) {
            source = y;
            target = z;
            amount = aa;
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public readonly Storage.ObjectRunSpace Source() { return source; }
        [global::System.Runtime.CompilerServices.SpecialName]
        public readonly Storage.ObjectRunSpace Target() { return target; }
        [global::System.Runtime.CompilerServices.SpecialName]
        public readonly double Amount() { return amount; }
    }
}
