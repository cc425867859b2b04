namespace PeriodicStatistics {
    using System;
    using System.Collections.Generic;
    using AllocationModel;
    using App.Collections;
    using Calendars;
    using Definitions;
    using Descriptors;
    using LogExpressions;
    using Storage;
    using Tables;
    using ElementRunSpace = LogExpressions.ElementRunSpace;
    using PooledRunSpace = DataTable2.PooledRunSpace;

    internal class ScheduledEventArgs : System.EventArgs {
        private readonly EventSource notifier;

        private readonly ScheduledEvent listener;

        private readonly ObjectRunSpace associatedObjectRunSpace;
        private readonly ObjectRunSpace contextElementRunSpace;
        private readonly BoundTable tableRowReferences;
        private readonly ObjectRunSpace parentObjectRunSpace;
        private readonly int cascadeLevel;

        public ScheduledEventArgs(EventSource notifierInstance, ScheduledEvent listenerInstance, ObjectRunSpace associatedObjectRunSpace, ObjectRunSpace contextElementRunSpace,
            BoundTable tableRowReferences, ObjectRunSpace parentObjectRunSpace, int cascadeLevel) {
            this.notifier = notifierInstance;
            this.listener = listenerInstance;
            this.associatedObjectRunSpace = associatedObjectRunSpace;
            this.contextElementRunSpace = contextElementRunSpace;
            this.tableRowReferences = tableRowReferences;
            this.parentObjectRunSpace = parentObjectRunSpace;
            this.cascadeLevel = cascadeLevel;
        }

        public EventSource GetElement() {
            return this.notifier;
        }

        public ScheduledEvent GetSource() {
            return this.listener;
        }

        public ObjectRunSpace GetAssociatedRunSpace() {
            return this.associatedObjectRunSpace;
        }

        public ObjectRunSpace GetContextRunSpace() {
            return this.contextElementRunSpace;
        }

        public BoundTable GetTableReferences() {
            return this.tableRowReferences;
        }

        public ObjectRunSpace GetParentRunSpace() {
            return this.parentObjectRunSpace;
        }

        public int GetDepth() {
            return this.cascadeLevel;
        }
    }

    /// <summary>
    /// Binds an event definition to the element that owns it.
    /// </summary>
    internal class EventDefinitionBinding {
        /// <summary>
        /// The event to be fired.
        /// </summary>
        public Recording.EventDefinition Definition;

        /// <summary>
        /// The element that owns this event.
        /// </summary>
        public LogExpressions.ModelElement Context;

        /// <summary>
        /// Constructor for <c>EventDefinitionBinding</c> objects.
        /// </summary>
        /// <param name="EventDef">The specific event this binding refers to</param>
        /// <param name="OwnerLogic">The element that owns this event</param>
        public EventDefinitionBinding(Recording.EventDefinition EventDef, LogExpressions.ModelElement OwnerLogic) {
            this.Definition = EventDef;
            this.Context = OwnerLogic;
        }


        /// <summary>
        /// Get the instance for this object.
        /// </summary>
        /// <param name="referent"></param>
        /// <returns></returns>
        public EventSource GetElementForRunSpace(ElementRunSpace referent) {
            // Indexes the run space's event list by the definition's Index, so that Index must
            // match the event's position in that list.
            return referent.EventRunSpaces[this.Definition.Index];
        }

        /// <summary>
        /// Rebinds this binding to another definition while keeping the same owner.
        /// </summary>
        internal void SetDefinition(Recording.EventDefinition phaseDefinition) {
            this.Definition = phaseDefinition;
        }
    }

    /// <summary>
    /// Describes a specific instance of an event on a specific object.
    /// </summary>
    internal class ScheduledEvent {
        /// <summary>
        /// The cascade limit.
        /// </summary>
        private int cascadeLimit = -1;

        /// <summary>
        /// The runspace for the object that called the event.
        /// </summary>
        private ExecutionContext eventRunSpace;

        /// <summary>
        /// The runspace of the object that contains the methods.
        /// </summary>
        private EventSource methodRunSpace;

        /// <summary>
        /// The cascade level.
        /// </summary>
        private ItemReference cascadeLevel;

        /// <summary>
        /// The event that has methods to be called.
        /// </summary>
        private EventHandler<ScheduledEventArgs> eventDelegate;

        /// <summary>
        /// C# event condition. Posisble optiomization not to instatiate it for all recorders
        /// </summary>
        private ElementHandle<NumericExpression> eventCondition;

        /// <summary>
        /// Event Condition Property Instance
        /// </summary>
        private ObjectRunSpace eventConditionOwner;

        /// <summary>
        /// Fired count
        /// </summary>
        private int firedCount;

        /// <summary>
        /// Whether the event is deactivated after it has fired once
        /// </summary>
        private bool isOneShot;

        /// <summary>
        /// Whether the event is active
        /// </summary>
        private bool isActive;

        /// <summary>
        /// The next event in the pool
        /// </summary>
        private ScheduledEvent next;

        /// <summary>
        /// Set the values.
        /// </summary>
        internal void Initialize(ExecutionContext eventObjectRunSpace, EventSource methodObjectRunSpace,
            ElementHandle<NumericExpression> eventConditionPropertyInstance, ObjectRunSpace eventConditionPropertyInstanceOwner,
            ItemReference cascadeLevel, int cascadeLimit, EventHandler<ScheduledEventArgs> eventDelegate,
            bool enabled) {
            this.SetRunSpace(eventObjectRunSpace);
            this.SetElement(methodObjectRunSpace);
            this.eventCondition = eventConditionPropertyInstance;
            this.eventConditionOwner = eventConditionPropertyInstanceOwner;
            this.SetTiming(cascadeLevel);
            this.SetIndex(cascadeLimit);
            this.eventDelegate = eventDelegate;
            // The enabled argument is stored as the one-shot flag.
            this.SetIsOneShot(enabled);
            // Every acquired listener starts active, including one that has been recycled after a
            // one-shot deactivation.
            this.SetIsActive(true);
        }

        /// <summary>
        /// Event Runspace is the runspace of the object that is calling the event.
        /// </summary>
        /// <returns></returns>
        public ExecutionContext GetRunSpace() {
            return this.eventRunSpace;
        }

        private void SetRunSpace(ExecutionContext value) {
            this.eventRunSpace = value;
        }

        /// <summary>
        /// Method runspace is the runspace of the object that has methods to be called.
        /// </summary>
        /// <returns></returns>
        public EventSource GetElement() {
            return this.methodRunSpace;
        }

        private void SetElement(EventSource value) {
            this.methodRunSpace = value;
        }

        public ItemReference GetTiming() {
            return this.cascadeLevel;
        }

        private void SetTiming(ItemReference value) {
            this.cascadeLevel = value;
        }

        public int GetIndex() {
            return this.cascadeLimit;
        }

        private void SetIndex(int value) {
            this.cascadeLimit = value;
        }

        /// <summary>
        /// Fire the event.
        /// </summary>
        internal void Fire(ObjectRunSpace newAssociatedObjectRunspace, ObjectRunSpace newContextElementRunSpace,
            BoundTable rowReferences, ObjectRunSpace newParentObjectRunSpace, int newCascadeLevel) {

            // If this event is disabled, then do nothing
            if (!this.GetIsActive()) {
                return;
            }

            #region Event Filtering
            // The condition is evaluated only when a condition is set. Otherwise every active
            // firing goes through.
            if (this.eventCondition.HasTarget()) {
                // check if we are using a runspace-less context
                TokenRunSpace2 evtFilteringRunspaceless = this.GetRunSpace() as TokenRunSpace2;

                // if condition value <= 0 don't call logic
                if (evtFilteringRunspaceless != null) {
                    // The event is suppressed only when the flag resolves true and the value is at
                    // or below zero, so 0 or -1 skips the firing and 0.5 lets it through.
                    if (this.eventCondition.ResolveFlag(evtFilteringRunspaceless, eventConditionOwner, this.GetIndex())
                        && (double)this.eventCondition.Resolve(evtFilteringRunspaceless, eventConditionOwner, this.GetIndex()) <= 0d)
                        return;
                }
                else {
                    // Arguments that are null fall back to the calling run space's associated and
                    // context run spaces. The pooled run space is released when the using block
                    // ends, which also happens on an early return.
                    using (PooledRunSpace eventTempEnv = this.GetElement().GetRunSpace().GetRunContext().GetTokenRunSpacePool().Acquire(
                        newAssociatedObjectRunspace ?? this.GetRunSpace().AssociatedObjectRunSpace,
                        newContextElementRunSpace ?? this.GetRunSpace().ContextElementRunSpace,
                        this.GetRunSpace().ParentObjectRunSpace,
                        this.GetRunSpace().GetTableRowReferences())) {

                        if (this.eventCondition.ResolveFlag(eventTempEnv, eventConditionOwner, this.GetIndex())
                            && (double)this.eventCondition.Resolve(eventTempEnv, eventConditionOwner, this.GetIndex()) <= 0d)
                            return;
                    }
                }
            }
            #endregion

            // count this firing and deactivate a one-shot event
            int currentLevel = this.GetFiredCount();
            // The count and the one-shot deactivation happen before the delegate runs, so a
            // re-entrant Fire from a handler sees the event as already inactive.
            this.SetFiredCount(currentLevel + 1);

            if (this.GetIsOneShot()) {
                this.SetIsActive(false);
            }

            // The delegate is copied to a local before the null check, so the check and the call
            // use the same value.
            EventHandler<ScheduledEventArgs> eventTmp = this.eventDelegate;
            if (eventTmp != null) {
                // The event args carry the arguments passed in, not the fallback run spaces used
                // for the condition.
                eventTmp(this.GetElement(), new ScheduledEventArgs(this.GetElement(), this, newAssociatedObjectRunspace,
                                               newContextElementRunSpace, rowReferences, newParentObjectRunSpace, newCascadeLevel));
            }
        }

        /// <summary>
        /// Access to the running count of the number of times the event has been fired.
        /// </summary>
        /// <returns>The number of times this event has been fired, including nested calls if any (i.e., recursive events).</returns>
        public int GetFiredCount() {
            return this.firedCount;
        }

        private void SetFiredCount(int value) {
            this.firedCount = value;
        }

        /// <summary>
        /// Returns true if this event is deactivated after it has fired once
        /// </summary>
        public bool GetIsOneShot() {
            return this.isOneShot;
        }

        private void SetIsOneShot(bool value) {
            this.isOneShot = value;
        }

        /// <summary>
        /// Enabled
        /// </summary>
        public bool GetIsActive() {
            return this.isActive;
        }

        private void SetIsActive(bool value) {
            this.isActive = value;
        }

        /// <summary>
        /// The next event in the pool.
        /// </summary>
        public ScheduledEvent GetNext() {
            return this.next;
        }

        public void SetNext(ScheduledEvent value) {
            this.next = value;
        }

        /// <summary>
        /// Deactivate the event.
        /// </summary>
        public void Deactivate() {
            this.SetIsActive(false);
        }

        /// <summary>
        /// Reset does not touch isActive or isOneShot. Initialize sets both again when the listener
        /// is reused.
        /// </summary>
        internal void Reset() {
            this.SetRunSpace(null);
            this.SetElement(null);
            this.eventCondition = ElementHandle<NumericExpression>.Empty;
            this.eventConditionOwner = null;
            this.SetTiming(ItemReference.Empty);
            // -1 matches the field's initial value.
            this.SetIndex(-1);
            this.eventDelegate = null;
            this.SetFiredCount(0);
            this.SetNext(null);
        }
    }

    /// <summary>
    /// List of recyclable <c>ScheduledEvent</c> objects.
    /// </summary>
    internal class ScheduledEventPool {
        /// <summary>
        /// List of recyclable <c>ScheduledEvent</c> objects.
        /// </summary>
        private ScheduledEvent freeList;

        /// <summary>
        /// Get the next available item in the pool.
        /// </summary>
        /// <returns>The <c>ScheduledEvent</c> that will be used.</returns>
        public ScheduledEvent Acquire(ExecutionContext eventRunSpace, EventSource methodRunSpace,
            ElementHandle<NumericExpression> eventConditionPropertyInstance, ObjectRunSpace eventConditionPropertyInstanceOwner,
            ItemReference cascadeLevel, int cascadeLimit,
            System.EventHandler<ScheduledEventArgs> methodDelegate,
            bool enabled) {
            ScheduledEvent item;

            if (freeList == null) {
                item = new ScheduledEvent();
            }
            else {
                item = freeList;
                // Pops the head of the singly linked free list and detaches it from the rest
                // before reinitialising.
                freeList = item.GetNext();
                item.SetNext(null);
            }

            item.Initialize(eventRunSpace, methodRunSpace, eventConditionPropertyInstance, eventConditionPropertyInstanceOwner, cascadeLevel, cascadeLimit, methodDelegate, enabled);
            return item;
        }

        public void Release(ScheduledEvent l) {
            // Clears references before pushing onto the free list, so pooled listeners do not keep
            // run spaces or delegates alive. Releasing the same listener twice would link it to
            // itself.
            l.Reset();
            l.SetNext(this.freeList);
            this.freeList = l;
        }
    }
}
