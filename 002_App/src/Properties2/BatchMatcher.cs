/*
 * Holds a batch parent entity while it waits in a queue block for members, and owns reusable lists
 * of MatchGroup requirements and ReleaseBatchTrigger triggers. Enter builds both from the queue
 * block element, then queues the matcher or, when no requirement needs members, exits at once.
 * TryRelease calls CanRelease, which lets each requirement reserve members in one shared set, then
 * commits them. Once all requirements are met or a trigger is active, it dequeues the matcher and
 * exits its token. Every finishing path calls ScheduleCheck, whose callback returns the instance
 * to its pool for reuse.
 */
namespace Properties2
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using AllocationModel;
    using App.Experiments;
    using App.Inventory;
    using Constraints;
    using DataTable2;
    using Descriptors;
    using Localization;
    using LogExpressions;
    using Nodes;
    using Resources2;
    using Routing;
    using Storage;

    /// <summary>
    /// Represents an entity that is waiting in a batch queue for matching members. It stores the
    /// arguments required to check for the match, along with the release triggers.
    /// </summary>
    internal class BatchMatcher : ITokenRunContext
    {
        private Definitions.TokenRunSpace2 runSpace;
        private QueueBlockRunSpace parentEntity;

        private QueueEntry<BatchMatcher> memberHandle;

        /// <summary>
        /// Set by every finishing path; it guards CanRelease and Cancel, and MatchGroup checks it
        /// to stop further transfers.
        /// </summary>
        private bool isFinished;

        [AllowNull] private BatchMatcher nextInPool;
        private readonly ModelRun modelRun;

        /// <summary>
        /// Created once per instance, so the same delegate is added to and removed from each entity
        /// it is attached to.
        /// </summary>
        private readonly EventHandler entityHandler;

        /// <summary>
        /// Callback for the pooled calendar event rented in ScheduleCheck.
        /// </summary>
        private readonly TableRowHandler checkCallback;

        /// <summary>
        /// Grows but never shrinks; only the first requirementCount entries are live, and the rest
        /// are kept for reuse.
        /// </summary>
        private readonly List<MatchGroup> requirements = new List<MatchGroup>();
        private readonly List<ReleaseBatchTrigger> triggers = new List<ReleaseBatchTrigger>();
        /// <summary>
        /// Members reserved during one CanRelease pass, shared by all requirements so that none
        /// claims a member another has already taken.
        /// </summary>
        private readonly HashSet<QueueingMember> candidates = new HashSet<QueueingMember>();

        /// <summary>
        /// The number of requirements that must be met.
        /// </summary>
        private int requirementCount;

        /// <summary>
        /// The number of requirements that have been met.
        /// </summary>
        private int metRequirementCount;

        /// <summary>
        /// The number of release triggers in use.
        /// </summary>
        private int triggerCount;

        /// <summary>
        /// When set, any unmet requirement blocks release unless a trigger is active; when clear,
        /// partial matches may release.
        /// </summary>
        private bool requireAllMatches;

        [AllowNull][NotNull] private TravelingEntity currentLocation;
        /// <summary>
        /// Non-null while a pooled event is held, which keeps ScheduleCheck from renting a second
        /// one.
        /// </summary>
        private CalendarEvent scheduledCheck;

        /// <summary>
        /// The delegates are bound once here and survive pooling, because Reset never replaces
        /// them.
        /// </summary>
        internal BatchMatcher(ModelRun owningModel)
        {
            this.modelRun = owningModel;
            entityHandler = this.OnEntityEvent;
            checkCallback = this.OnScheduledCheck;
        }

        /// <summary>
        /// Called by the owning pool to set up this instance (either fresh or recycled)
        /// to hold batch requirements for an entity.
        /// </summary>
        /// <param name="flowToken">The flow token.</param>
        /// <param name="en">The waiting entity.</param>
        /// <param name="es">The queue block run space.</param>
        internal void Enter(Definitions.TokenRunSpace2 flowToken, TravelingEntity en, QueueBlockRunSpace es)
        {
            this.SetRunSpace(flowToken);
            this.CurrentLocation = en;
            this.SetParentEntity(es);

            using (PooledRunSpace execution = this.modelRun.GetTokenRunSpacePool().Acquire(this.CurrentLocation, this.CurrentLocation.CurrentLocationParent, es.ParentRunSpace, this.RunSpace().GetTableRowReferences()))
            {
                // The parent's element definition is cast to QueueBlockElement; an element of
                // another type throws InvalidCastException.
                QueueBlockElement element = (QueueBlockElement)this.ParentEntity().ElementDefinition;

                // The element's own properties form the first requirement, with order -1 to set it
                // apart from the output action rows, which are numbered from 0.
                this.AddRequirement(new ElementHandle<NumericExpression>(element.GetCapacity()), new ElementHandle<EnumGridProperty>(element.GetProcessRanking()), new ElementHandle<NumericExpression>(element.GetProcessKey()), new ElementHandle<NumericExpression>(element.GetProcessLimit()), -1);

                // The row count and each row scope are resolved with the pooled run space acquired
                // above, which is returned when the using block ends.
                int count = element.GetOutputAction().GetRowCount(execution, es.ParentRunSpace, es);
                for (int i = 0; i < count; ++i)
                {
                    using (ResolutionScope association = element.GetOutputAction().CreateRowScope(i, execution, es.ParentRunSpace, es, StatisticsOption.Option1))
                    {
                        ElementHandle<NumericExpression> batchQuantity = association.CreateHandle<NumericExpression>(0);
                        ElementHandle<EnumGridProperty> matchingRule = association.CreateHandle<EnumGridProperty>(1);
                        ElementHandle<NumericExpression> memberMatchExpression = association.CreateHandle<NumericExpression>(2);
                        ElementHandle<NumericExpression> parentMatchExpression = association.CreateHandle<NumericExpression>(3);
                        // Each row becomes a requirement; rows whose quantity is 0 or less are
                        // resolved but not counted.
                        this.AddRequirement(batchQuantity, matchingRule, memberMatchExpression, parentMatchExpression, i);
                    }
                }

                // Triggers and queuing apply only when at least one requirement needs members.
                if (this.requirementCount > 0)
                {
                    this.requireAllMatches = element.GetShowCount().ResolveBooleanValue(execution, es.ParentRunSpace);

                    count = element.GetOnEntryAction().GetRowCount(execution, es.ParentRunSpace, es);
                    for (int i = 0; i < count; ++i)
                    {
                        using (ResolutionScope association = element.GetOnEntryAction().CreateRowScope(i, execution, es.ParentRunSpace, es, StatisticsOption.Option0))
                        {
                            ElementHandle<EnumGridProperty> triggerType = association.CreateHandle<EnumGridProperty>(0);
                            ElementHandle<NumericExpression> waitDuration = association.CreateHandle<NumericExpression>(1);
                            ElementHandle<LogExpressions.EventDefinition> triggeringEventName = association.CreateHandle<LogExpressions.EventDefinition>(2);
                            ElementHandle<EnumGridProperty> releaseDecisionType = association.CreateHandle<EnumGridProperty>(3);
                            ElementHandle<NumericExpression> releaseConditionOrProbability = association.CreateHandle<NumericExpression>(4);
                            this.AddTrigger(triggerType, waitDuration, triggeringEventName, releaseDecisionType, releaseConditionOrProbability, i);
                        }
                    }

                    // Calls Suspend on every trigger when the parent block's active count is above
                    // zero.
                    if (this.ParentEntity().GetActiveCount() > 0)
                    {
                        this.FireReleaseRules();
                    }

                    if (this.RunSpace().TraceFlag)
                    {
                        string message = string.Format(ResourceStrings.TraceBatchParentRequestNew(), this.CurrentLocation.HierarchicalName, this.ParentEntity().HierarchicalName);
                        this.RunSpace().traceMethod(this.RunSpace(), ScopeKind.Scope0, message);
                    }

                    // The queue entry is kept so that TryRelease and Cancel can remove this
                    // matcher later.
                    this.SetMemberHandle(this.modelRun.batchMatcherPopulation.Acquire(this));
                    es.ForwardFirstQueueEntity(this.MemberHandle());
                }
                else
                {
                    // No requirements to wait for
                    this.SetFinished(true);
                    this.ScheduleCheck();
                    this.RunSpace().traceInfo.PrimaryExit.Execute(this.RunSpace(), false);
                }
            }
        }

        internal Definitions.TokenRunSpace2 RunSpace()
        {
            return runSpace;
        }

        private void SetRunSpace(Definitions.TokenRunSpace2 value)
        {
            runSpace = value;
        }

        internal TravelingEntity CurrentLocation
        {
            get
            {
                return currentLocation;
            }

            private set
            {
                // The reference check avoids removing and re-adding the handler when the same
                // entity is set again.
                if (ReferenceEquals(value, currentLocation))
                {
                    return;
                }

                // Moves the initialized handler from the old entity to the new one; setting null,
                // as Reset and OnEntityEvent do, only detaches it.
                if (currentLocation != null)
                {
                    currentLocation.RemoveInitializedHandler(entityHandler);
                }

                currentLocation = value;

                if (currentLocation != null)
                {
                    currentLocation.AddInitializedHandler(entityHandler);
                }
            }
        }

        internal QueueBlockRunSpace ParentEntity()
        {
            return parentEntity;
        }

        private void SetParentEntity(QueueBlockRunSpace value)
        {
            parentEntity = value;
        }

        internal QueueEntry<BatchMatcher> MemberHandle()
        {
            return memberHandle;
        }

        private void SetMemberHandle(QueueEntry<BatchMatcher> value)
        {
            memberHandle = value;
        }

        internal bool HasParentMatchRule()
        {
            // Checks only the live requirements; stale groups past requirementCount are ignored.
            for (int i = 0; i < requirementCount; ++i)
            {
                if (requirements[i].CurrentRule() == Dorvetec.DorvetecEnums.MatchingRule.ByAssociation)
                {
                    return true;
                }
            }

            return false;
        }

        internal bool CanRelease()
        {
            // A finished matcher never qualifies, so a released or cancelled matcher is not
            // processed again.
            if (this.IsFinished())
            {
                return false;
            }

            // See if all matches are satisfied
            bool qualifies = true;
            // The set is rebuilt on each pass, so reservations from a pass that did not release
            // are dropped.
            this.candidates.Clear();

            for (int r = 0; r < requirementCount; ++r)
            {
                // Every requirement is scanned even after one fails, so each fills its candidate
                // list; a failing group still reserves what it found.
                if (!requirements[r].CollectCandidates(this.candidates))
                {
                    if (!this.AnyTriggerActive() && this.requireAllMatches)
                    {
                        qualifies = false;
                    }
                }
            }

            // Check release triggers as well
            if (qualifies)
            {
                // Even with all requirements satisfied, release needs a reserved member or an
                // active trigger; with requireAllMatches clear, one group failing while another
                // finds 2 members still qualifies.
                qualifies = this.AnyTriggerActive() || this.candidates.Count > 0;
            }

            if (this.RunSpace().TraceFlag && !qualifies)
            {
                string message = string.Format(ResourceStrings.TraceBatchParentRequestNotReady(), this.CurrentLocation.HierarchicalName, this.ParentEntity().HierarchicalName);
                this.RunSpace().traceMethod(this.RunSpace(), ScopeKind.Scope0, message);
            }

            return qualifies;
        }

        /// <summary>
        /// Checks for a match against the waiting batch members and transfers them if found.
        /// </summary>
        /// <param name="mayQualifyImmediately">Whether the candidates currently qualify for release.</param>
        /// <returns>If the batch is released.</returns>
        internal bool TryRelease(out bool mayQualifyImmediately)
        {
            // The out value reports only whether CanRelease qualified; the return value says
            // whether the batch was actually released.
            mayQualifyImmediately = this.CanRelease();

            if (!mayQualifyImmediately)
            {
                return false;
            }

            for (int r = 0; r < requirementCount; ++r)
            {
                // TryCommitCandidates returns true only on the call that completes a group, so
                // metRequirementCount counts each group once.
                if (requirements[r].TryCommitCandidates())
                {
                    ++metRequirementCount;
                }

                // If the matcher finished during a transfer, the release counts as done and the
                // remaining groups are left alone.
                if (this.IsFinished())
                {
                    return true;
                }
            }

            // If we've met all the requirements or a release trigger is active, we have a match
            if (metRequirementCount == requirementCount || this.AnyTriggerActive())
            {
                // Reached when all requirements are met or a trigger is active, so with 2
                // requirements and only 1 met, an active trigger still releases the batch.
                if (this.RunSpace().TraceFlag)
                {
                    string message = string.Format(ResourceStrings.TraceBatchParentRequestCompleted(), this.CurrentLocation.HierarchicalName, this.ParentEntity().HierarchicalName);
                    this.RunSpace().traceMethod(this.RunSpace(), ScopeKind.Scope0, message);
                }

                // This indicator has served its purpose
                this.SetFinished(true);

                // Remove me from the queue
                this.ParentEntity().GetFirstQueue().RemoveItem(this.MemberHandle());

                // The matcher is marked finished and dequeued before the exit runs, so anything
                // the exit sets off sees it as gone.
                this.RunSpace().traceInfo.PrimaryExit.Execute(this.RunSpace());

                // ScheduleCheck puts off the return to the pool until the rented event's callback
                // runs.
                this.ScheduleCheck();
                return true;
            }

            // Didn't meet a match
            return false;
        }

        internal void Cancel()
        {
            // A finished matcher was already released or dropped, so it must not be removed a
            // second time.
            if (this.IsFinished())
            {
                return;
            }

            if (this.RunSpace().TraceFlag)
            {
                // Traced before the state changes, while CurrentLocation and ParentEntity are
                // still set.
                string message = string.Format(ResourceStrings.TraceBatchParentRequestCancelling(), this.CurrentLocation.HierarchicalName, this.ParentEntity().HierarchicalName);
                this.RunSpace().traceMethod(this.RunSpace(), ScopeKind.Scope0, message);
            }

            // This indicator has served its purpose
            this.SetFinished(true);

            // Remove me from the queue
            this.ParentEntity().GetFirstQueue().RemoveItem(this.MemberHandle());

            // A cancelled matcher hands its token back to the owner instead of exiting through the
            // primary exit.
            this.RunSpace().GetOwner().ReleaseToken(this.RunSpace());
            this.ScheduleCheck();
        }

        internal void FireReleaseRules()
        {
            // Calls Suspend on each live trigger; ProcessReleaseRules below calls Resume on the
            // same range.
            for (int i = 0; i < triggerCount; ++i)
            {
                triggers[i].Suspend();
            }
        }

        internal void ProcessReleaseRules()
        {
            for (int i = 0; i < triggerCount; ++i)
            {
                triggers[i].Resume();
            }
        }

        internal bool IsFinished()
        {
            return isFinished;
        }

        private void SetFinished(bool value)
        {
            isFinished = value;
        }

        [AllowNull] internal BatchMatcher NextInPool
        {
            get
            {
                return nextInPool;
            }

            set
            {
                nextInPool = value;
            }
        }

        internal void Reset()
        {
            // Clears references so a pooled instance holds no entity or queue; setting
            // CurrentLocation to null also detaches the entity handler.
            this.SetRunSpace(null);
            this.CurrentLocation = null;
            this.SetParentEntity(null);
            this.SetMemberHandle(null);
            // NOTE: Don't interfere with Requirements... we'll just overwrite them later
            requirementCount = 0;
            metRequirementCount = 0;

            // Only live triggers are reset; requirement groups are set up again by Configure when
            // they are reused.
            for (int i = 0; i < triggerCount; ++i)
            {
                triggers[i].Reset();
            }

            triggerCount = 0;

            this.SetFinished(false);
        }

        #region ITokenRunContext

        Definitions.TokenRunSpace2 ITokenRunContext.TokenRunSpace => this.RunSpace();

        /// <summary>
        /// The associated object for the token context is the waiting entity itself.
        /// </summary>
        ObjectRunSpace ITokenRunContext.AssociatedObjectRunSpace => this.CurrentLocation;

        #endregion

        #region SearchItems

        /// <summary>
        /// Sets up one of this instance's requirements.
        /// </summary>
        /// <param name="batchQuantityPropertyInstance">The batch quantity property instance.</param>
        /// <param name="matchingRulePropertyInstance">The matching rule property instance.</param>
        /// <param name="memberMatchExpressionPropertyInstance">The member match expression property instance.</param>
        /// <param name="parentMatchExpressionPropertyInstance">The parent match expression property instance.</param>
        /// <param name="order">The order.</param>
        private void AddRequirement(ElementHandle<NumericExpression> batchQuantityPropertyInstance, ElementHandle<EnumGridProperty> matchingRulePropertyInstance, ElementHandle<NumericExpression> memberMatchExpressionPropertyInstance, ElementHandle<NumericExpression> parentMatchExpressionPropertyInstance, int order)
        {
            MatchGroup desc;
            // Reuses the group at requirementCount if one exists, and otherwise appends a new one.
            if (requirementCount < requirements.Count)
            {
                desc = requirements[requirementCount];
            }
            else
            {
                desc = new MatchGroup(this.modelRun, this);
                // The new group keeps a reference to this matcher for its whole life, since pooled
                // matchers reuse their groups.
                requirements.Add(desc);
            }

            desc.Configure(batchQuantityPropertyInstance, matchingRulePropertyInstance, memberMatchExpressionPropertyInstance, parentMatchExpressionPropertyInstance, order);

            // Only count requirements that need at least one member
            if (desc.TargetCount() > 0)
            {
                // A group with a target of 0 or less is configured but not counted, so the next
                // AddRequirement call overwrites its slot.
                ++requirementCount;
            }
            else if (this.RunSpace().TraceFlag)
            {
                string message = string.Format(ResourceStrings.TraceBatchParentRequestSkippingRequirement(), this.CurrentLocation.HierarchicalName, desc.TargetCount().ToString(), this.ParentEntity().HierarchicalName, desc.Describe());
                this.RunSpace().traceMethod(this.RunSpace(), ScopeKind.Scope0, message);
            }
        }

        /// <summary>
        /// Sets up one of this instance's release triggers.
        /// </summary>
        /// <param name="triggerTypePropertyInstance">The trigger type property instance.</param>
        /// <param name="waitDurationPropertyInstance">The wait duration property instance.</param>
        /// <param name="triggeringEventNamePropertyInstance">The triggering event name property instance.</param>
        /// <param name="releaseDecisionTypePropertyInstance">The release decision type property instance.</param>
        /// <param name="releaseConditionOrProbabilityPropertyInstance">The release condition or probability property instance.</param>
        /// <param name="order">The order.</param>
        private void AddTrigger(ElementHandle<EnumGridProperty> triggerTypePropertyInstance, ElementHandle<NumericExpression> waitDurationPropertyInstance, ElementHandle<LogExpressions.EventDefinition> triggeringEventNamePropertyInstance, ElementHandle<EnumGridProperty> releaseDecisionTypePropertyInstance, ElementHandle<NumericExpression> releaseConditionOrProbabilityPropertyInstance, int order)
        {
            ReleaseBatchTrigger desc;
            // Reuses slots the same way as AddRequirement, but every trigger is counted whatever
            // its settings.
            if (triggerCount < triggers.Count)
            {
                desc = triggers[triggerCount];
            }
            else
            {
                desc = new ReleaseBatchTrigger(this.modelRun, this);
                triggers.Add(desc);
            }

            // Configure receives the row index, so each trigger resolves its expressions against
            // its own row.
            desc.Configure(triggerTypePropertyInstance, waitDurationPropertyInstance, triggeringEventNamePropertyInstance, releaseDecisionTypePropertyInstance, releaseConditionOrProbabilityPropertyInstance, order);

            ++triggerCount;
        }

        #endregion

        /// <summary>
        /// Determines if any release trigger is active.
        /// </summary>
        /// <returns>
        /// If an active trigger was found.
        /// </returns>
        private bool AnyTriggerActive()
        {
            for (int i = 0; i < triggerCount; ++i)
            {
                // Returns on the first active trigger; with no triggers in use the result is
                // false.
                if (triggers[i].IsActive())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Attached to the entity through CurrentLocation; when it fires, the matcher is marked
        /// finished and detached from the entity, and its token exits.
        /// </summary>
        private void OnEntityEvent(object sender, EventArgs e)
        {
            // This indicator has served its purpose
            this.SetFinished(true);

            // Cleanup
            this.CurrentLocation = null;
            this.RunSpace().traceInfo.PrimaryExit.Execute(this.RunSpace());
            this.ScheduleCheck();
        }

        private void OnScheduledCheck(CalendarEvent calendarEvent)
        {
            // Cleared before Release so a recycled instance can rent a fresh event in its next
            // ScheduleCheck; Reset does not touch this field.
            this.scheduledCheck = null;

            // Schedule another check
            this.modelRun.GetBatchMatcherPool().Release(this);
        }

        /// <summary>
        /// Schedules another check for this instance.
        /// </summary>
        private void ScheduleCheck()
        {
            if (this.scheduledCheck == null)
            {
                // Rents one pooled event, sets its callback and passes it to the clock; later
                // calls while the event is held do nothing, so the pool release in
                // OnScheduledCheck happens once per use.
                this.scheduledCheck = this.modelRun.GetEventPool().Rent();
                this.scheduledCheck.SetCallback(checkCallback);
                this.modelRun.Clock().Unschedule(this.scheduledCheck);
            }
        }
    }
}
