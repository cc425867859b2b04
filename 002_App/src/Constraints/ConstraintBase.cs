/*
 * Base for a single constraint a token must satisfy; derived classes supply the check, reserve,
 * cancel and waiting behaviour, and the base tracks lifecycle and logging. Initialize binds the
 * constraint to its run spaces, acquires a pooled run space from the owner context's pool, and
 * resolves scope and logging flags for one repeat-group row. Clear undoes that setup and returns
 * the pooled run space. EvaluateConstraint reacts to pass/fail transitions by opening or closing a
 * constraint record and adjusting the pending transfer's constraint count. Reserve or Cancel
 * completes the constraint; once completed, it passes every evaluation and blocks no candidate.
 */
using PropertyGrid;
using AllocationModel;
using Support;
using Scheduling;
using Recording;
using LogExpressions;
using Tables;
using App.Inventory;
using Definitions;
using Storage;
using Textures;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System;
using System.Collections.Generic;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Constraints {
    internal abstract class ConstraintBase {
        private readonly ConstraintManager owner;
        private readonly ConstraintType constraintType;
        private ConstraintLogicRunSpace logicRunSpace;
        private ConstraintScope constraintScope;
        private int repeatGroupRowIndex;
        private EventHandler completed;
        private DataTable2.PooledRunSpace pooledRunSpace;
        /// <summary>
        /// Starts true so that the first failing evaluation counts as a pass-to-fail transition and
        /// opens a record.
        /// </summary>
        private bool lastResult = true;
        private readonly bool alwaysIncludeLoggingConstraintItemDefault;
        /// <summary>
        /// Created once so that the same delegate instance can later be removed from a previous
        /// owner agent.
        /// </summary>
        private readonly EventHandler ownerInitializedHandler;
        private ObjectRunSpace ownerObjectRunSpace;
        private ElementHandle<NumericExpression> loggingConstraintType;
        private ElementHandle<NumericExpression> loggingConstraintItem;
        private ElementHandle<NumericExpression> loggingConstraintDescription;
        private ElementHandle<NumericExpression> requestedItemCondition;
        private bool logConstraintType;
        private string constraintLabel = string.Empty;
        private bool logConstraintItem;
        private string defaultLabel = string.Empty;
        private string itemLabel = string.Empty;
        private string descriptionLabel = string.Empty;
        private bool logConstraintDescription;
        private ConstraintRecord constraintRecord;
        private bool isCompleted;

        /// <summary>
        /// The core hooks run only while the constraint is not completed. Reserve and Cancel mark
        /// it completed after their hook returns.
        /// </summary>
        protected abstract bool CheckConstraintCore();
        protected abstract void ReserveConstraintCore();
        protected abstract void CancelConstraintCore();
        protected abstract void NotifyWaitingForConstraintCore();
        public ConstraintBase(ConstraintManager owner, ConstraintType constraintType) {
            this.owner = owner;
            this.constraintType = constraintType;
            this.ownerInitializedHandler = new EventHandler(this.OnOwnerInitialized);
        }
        public ConstraintManager GetOwner() {
            return this.owner;
        }
        public ConstraintType GetConstraintType() {
            return this.constraintType;
        }
        internal void Initialize(ConstraintLogicRunSpace constraintLogicRunSpace, ObjectRunSpace ownerObjectRunSpace, ElementHandle<NumericExpression> loggingConstraintTypePropertyInstance, ElementHandle<NumericExpression> loggingConstraintItemPropertyInstance, ElementHandle<NumericExpression> loggingConstraintDescriptionPropertyInstance, ElementHandle<EnumGridProperty> constraintScopePropertyInstance, ElementHandle<NumericExpression> requestedItemConditionPropertyInstance, int rowIndex) {
            this.LogicRunSpace = constraintLogicRunSpace;
            this.SetOwnerObjectRunSpace(ownerObjectRunSpace);
            this.loggingConstraintType = loggingConstraintTypePropertyInstance;
            this.loggingConstraintItem = loggingConstraintItemPropertyInstance;
            this.loggingConstraintDescription = loggingConstraintDescriptionPropertyInstance;
            // With a logic run space, the pooled run space is built on the owner object run space,
            // its current location parent and the logic's parent. Without one, it is built on the
            // token's parent override and data source parent. Both branches share the token's
            // table row references.
            if(this.LogicRunSpace != null) {
                this.SetPooledRunSpace(this.GetOwner().GetContext().GetTokenRunSpacePool().Acquire(this.OwnerObjectRunSpace, (ElementRunSpace)this.OwnerObjectRunSpace.CurrentLocationParent, this.LogicRunSpace.ParentRunSpace, this.TokenRunSpace.tableRowReferences));
            } else {
                this.SetPooledRunSpace(this.GetOwner().GetContext().GetTokenRunSpacePool().Acquire(this.TokenRunSpace.ParentOverride, (ElementRunSpace)this.TokenRunSpace.DataSourceParent, this.TokenRunSpace.ParentRunSpace, this.TokenRunSpace.tableRowReferences));
            }
            // An unbound scope property falls back to the enum's default value.
            this.SetConstraintScope(constraintScopePropertyInstance.HasTarget() ? (ConstraintScope)constraintScopePropertyInstance.ResolveEnum(this.GetTokenRunSpace(), this.GetTokenRunSpace().ParentRunSpace, rowIndex) : default(ConstraintScope));
            this.requestedItemCondition = requestedItemConditionPropertyInstance;
            this.SetRepeatGroupRowIndex(rowIndex);
            // A flag is false when its property has no target. The logged text then comes from the
            // fixed labels that the derived class sets.
            this.logConstraintType = loggingConstraintTypePropertyInstance.HasTarget() && loggingConstraintTypePropertyInstance.ResolveFlag(this.GetTokenRunSpace(), this.GetTokenRunSpace().ParentRunSpace, this.RepeatGroupRowIndex);
            this.logConstraintItem = loggingConstraintItemPropertyInstance.HasTarget() && loggingConstraintItemPropertyInstance.ResolveFlag(this.GetTokenRunSpace(), this.GetTokenRunSpace().ParentRunSpace, this.RepeatGroupRowIndex);
            this.logConstraintDescription = loggingConstraintDescriptionPropertyInstance.HasTarget() && loggingConstraintDescriptionPropertyInstance.ResolveFlag(this.GetTokenRunSpace(), this.GetTokenRunSpace().ParentRunSpace, this.RepeatGroupRowIndex);
            // Re-arms a reused constraint. Changing from true to false raises no Completed event.
            this.SetIsCompleted(false);
        }
        public ConstraintLogicRunSpace LogicRunSpace {
            get {
                return this.logicRunSpace;
            }
            private set {
                this.logicRunSpace = value;
            }
        }
        public TokenRunSpace2 TokenRunSpace {
            get {
                // Not stored; the token run space is read from the owner on every access.
                return this.GetOwner().GetObjectContext();
            }
        }
        public ObjectRunSpace OwnerObjectRunSpace {
            get {
                return this.ownerObjectRunSpace;
            }
        }
        private void SetOwnerObjectRunSpace(ObjectRunSpace value) {
            // Moves the initialized-event subscription from the old owner agent to the new one, so
            // that re-initializing the owner cancels this constraint. Passing null, as Clear does,
            // only unsubscribes.
            if(value != this.ownerObjectRunSpace) {
                PopulationAgent previousAgent = this.ownerObjectRunSpace as PopulationAgent;
                if(previousAgent != null) {
                    previousAgent.RemoveInitializedHandler(this.ownerInitializedHandler);
                }
                this.ownerObjectRunSpace = value;
                PopulationAgent newAgent = this.ownerObjectRunSpace as PopulationAgent;
                if(newAgent != null) {
                    newAgent.AddInitializedHandler(this.ownerInitializedHandler);
                }
            }
        }
        public ConstraintScope ConstraintScope {
            get {
                return this.constraintScope;
            }
        }
        private void SetConstraintScope(ConstraintScope value) {
            this.constraintScope = value;
        }
        public int RepeatGroupRowIndex {
            get {
                return this.repeatGroupRowIndex;
            }
        }
        private void SetRepeatGroupRowIndex(int value) {
            this.repeatGroupRowIndex = value;
        }
        public bool IsCompleted {
            get {
                return this.isCompleted;
            }
        }
        private void SetIsCompleted(bool value) {
            // Completed fires only on the change from false to true.
            if(value != this.isCompleted) { 
                this.isCompleted = value;
                if(this.isCompleted) { 
                    this.completed?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler Completed {
            add {
                // Lock-free add: retries CompareExchange until no other thread replaced the
                // delegate between the read and the write.
                EventHandler previous, current = this.completed;
                do {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.completed, combined, previous);
                } while(current != previous);
            }
            remove {
                EventHandler previous, current = this.completed;
                do { 
                    previous = current;
                    EventHandler remaining = (EventHandler)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.completed, remaining, previous);
                } while(current != previous);
            }
        }
        protected DataTable2.PooledRunSpace GetTokenRunSpace() {
            return this.pooledRunSpace;
        }
        private void SetPooledRunSpace(DataTable2.PooledRunSpace value) {
            this.pooledRunSpace = value;
        }
        internal bool EvaluateConstraint() {
            // A completed constraint reports success without rechecking and leaves records
            // untouched.
            if(this.IsCompleted) {
                return true;
            }
            ProfilerHost profiler = this.GetOwner().GetContext().ExpressionObserverAccessor();
            // With no profiler attached, both scopes are null and nothing is timed.
            using(ProfilerHost.ProfilerScope? logicScope = profiler?.BeginScope("Check Constraint Logic (" + this.LogicRunSpace?.HierarchicalName + ")", this.LogicRunSpace?.ElementDefinition)) {
                using(ProfilerHost.ProfilerScope? checkScope = this.GetOwner().GetContext().ExpressionObserverAccessor()?.BeginScope("Check " + StringExtensions.SplitCamelCase(this.GetConstraintType().ToString()) + " Constraint", this.LogicRunSpace?.ElementDefinition)) {
                    bool previousResult = this.GetLastResult();
                    this.SetLastResult(this.CheckConstraintCore());
                    // A pass-to-fail change increments the pending transfer's constraint count and
                    // opens a record, using the transfer's instance id or 0. A fail-to-pass change
                    // reverses both. An unchanged result does nothing, so each failing period
                    // produces one record.
                    if(previousResult && !this.GetLastResult()) {
                        this.TokenRunSpace.GetPendingTransfer()?.AddConstraint();
                        this.constraintRecord = this.GetOwner().GetContext().CreateConstraintRecord(this.OwnerObjectRunSpace, this.TokenRunSpace.GetPendingTransfer()?.InstanceId ?? 0, this.GetLoggedConstraintType(), this.GetConstraintLabel(), this.GetLoggedConstraintItem(), this.GetLoggedConstraintDescription());
                    } else if(!previousResult && this.GetLastResult()) {
                        this.TokenRunSpace.GetPendingTransfer()?.RemoveConstraint();
                        this.GetOwner().GetContext().EndConstraintRecord(this.constraintRecord);
                        this.constraintRecord = null;
                    }
                    return this.GetLastResult();
                }
            }
        }
        protected bool GetLastResult() {
            return this.lastResult;
        }
        protected void SetLastResult(bool value) {
            this.lastResult = value;
        }
        internal bool IsBlocked(ObjectRunSpace candidate, ColumnValue row) {
            if(this.IsCompleted) { 
                return false;
            }
            bool result = false;
            // If the requested-item condition is unbound or its flag is false, the candidate
            // counts as blocked.
            if(!this.requestedItemCondition.HasTarget() || !this.requestedItemCondition.ResolveFlag(this.GetTokenRunSpace(), this.GetTokenRunSpace().ParentRunSpace, this.RepeatGroupRowIndex)) {
                result = true;
            }
            if(!result) {
                // Otherwise the candidate is blocked when the condition, resolved against that
                // candidate and row, is positive.
                result = (double)this.requestedItemCondition.Resolve(this.GetTokenRunSpace(), this.GetTokenRunSpace().ParentRunSpace, (ElementRunSpace)candidate, row, this.RepeatGroupRowIndex) > 0d;
            }
            // A candidate still unblocked with a non-empty row is blocked if the condition's flag
            // evaluates to false for that row.
            if(!result && !row.Equals(ColumnValue.Empty) && !this.requestedItemCondition.EvaluateFlag(this.GetTokenRunSpace(), this.GetTokenRunSpace().ParentRunSpace, row, this.RepeatGroupRowIndex)) {
                result = true;
            }
            return result;
        }
        internal void Reserve() {
            // Reserve and Cancel each act once; after either, later calls return immediately.
            if(this.IsCompleted) {
                return;
            }
            this.ReserveConstraintCore();
            this.SetIsCompleted(true);
        }
        internal void Cancel() {
            if(this.IsCompleted) {
                return;
            }
            this.CancelConstraintCore();
            this.SetIsCompleted(true);
        }
        internal void NotifyWaiting() {
            if(this.IsCompleted) {
                return;
            }
            this.NotifyWaitingForConstraintCore();
        }
        protected string GetConstraintLabel() {
            return this.constraintLabel;
        }
        protected void SetConstraintLabel(string value) {
            this.constraintLabel = value;
        }
        protected string GetDefaultLabel() {
            return this.defaultLabel;
        }
        protected void SetDefaultLabel(string value) {
            this.defaultLabel = value;
        }
        protected string GetItemLabel() {
            return this.itemLabel;
        }
        protected void SetItemLabel(string value) {
            this.itemLabel = value;
        }
        protected string GetDescriptionLabel() {
            return this.descriptionLabel;
        }
        protected void SetDescriptionLabel(string value) {
            this.descriptionLabel = value;
        }
        protected virtual bool AlwaysIncludeLoggingConstraintItemDefault {
            get {
                return this.alwaysIncludeLoggingConstraintItemDefault;
            }
        }
        internal virtual void Clear() {
            // A constraint that is currently failing has its count and record closed and its
            // result reset to passing. This keeps a reused instance from inheriting an open
            // failure.
            if(!this.GetLastResult()) {
                this.TokenRunSpace.GetPendingTransfer()?.RemoveConstraint();
                this.GetOwner().GetContext().EndConstraintRecord(this.constraintRecord);
                this.constraintRecord = null;
                this.SetLastResult(true);
            }
            this.LogicRunSpace = null;
            this.SetOwnerObjectRunSpace(null);
            // Returns the run space acquired in Initialize to the same pool.
            this.GetOwner().GetContext().GetTokenRunSpacePool().Release(this.GetTokenRunSpace());
            this.SetPooledRunSpace(null);
            this.loggingConstraintType = ElementHandle<NumericExpression>.Empty;
            this.loggingConstraintItem = ElementHandle<NumericExpression>.Empty;
            this.loggingConstraintDescription = ElementHandle<NumericExpression>.Empty;
            this.requestedItemCondition = ElementHandle<NumericExpression>.Empty;
            this.SetConstraintLabel(string.Empty);
            this.SetDefaultLabel(string.Empty);
            this.SetItemLabel(string.Empty);
            this.SetDescriptionLabel(string.Empty);
        }
        private string GetLoggedConstraintType() {
            if(!this.logConstraintType) {
                return this.GetDefaultLabel();
            }
            // With the flag set, the logging expression is resolved for the row and converted to
            // text.
            return this.loggingConstraintType.Resolve(this.GetTokenRunSpace(), this.GetTokenRunSpace().ParentRunSpace, this.RepeatGroupRowIndex).ToString();
        }
        private string GetLoggedConstraintItem() {
            if(!this.logConstraintItem){ 
                return this.GetItemLabel();
            }
            // The resolved text can be followed by the fixed item label, e.g. "Bay 3" becomes "Bay
            // 3 (Pump)" when the default is always included.
            return this.loggingConstraintItem.Resolve(this.GetTokenRunSpace(), this.GetTokenRunSpace().ParentRunSpace, this.RepeatGroupRowIndex).ToString() + (this.AlwaysIncludeLoggingConstraintItemDefault ? " (" + this.GetItemLabel() + ")" : string.Empty);
        }
        private string GetLoggedConstraintDescription() {
            if(!this.logConstraintDescription) {
                return this.GetDescriptionLabel();
            }
            return this.loggingConstraintDescription.Resolve(this.GetTokenRunSpace(), this.GetTokenRunSpace().ParentRunSpace, this.RepeatGroupRowIndex).ToString();
        }
        private void OnOwnerInitialized(object sender, EventArgs e) {
            // Re-initializing the owner agent cancels this constraint.
            this.Cancel();
        }
    }
}
