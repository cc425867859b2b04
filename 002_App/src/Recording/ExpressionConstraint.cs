/*
 * Constraint that passes while a condition expression resolves to a positive number for its run
 * space and row. Initialize runs the base setup, stores the expression and subscribes to an
 * optional monitoring event. Each event re-evaluates the constraint and reports a changed result
 * to the owning manager. The reserve, cancel and waiting hooks do nothing, so completing the
 * constraint only stops further evaluation. Clear unsubscribes and then runs the base cleanup.
 */
using Localization;
using AllocationModel;

using PeriodicStatistics;
using App.Inventory;
using Storage;
using Constraints;
using Dorvetec;
using Dorvetec.DorvetecEnums;

using System;

namespace Recording {
    internal sealed class ExpressionConstraint : ConstraintBase {
        /// <summary>
        /// Kept in a field so that the same handler instance is the one subscribed.
        /// </summary>
        private readonly EventHandler<ScheduledEventArgs> scheduledEventHandler;
        private EventSource monitoringEvent;
        private ScheduledEvent subscription;
        private ElementHandle<NumericExpression> conditionExpression;
        private string conditionName = string.Empty;
        public ExpressionConstraint(ConstraintManager owner) : base(owner, ConstraintType.Custom) {
            this.scheduledEventHandler = new EventHandler<ScheduledEventArgs>(this.OnScheduledEvent);
        }
        public string GetConditionName() {
            return this.conditionName;
        }
        private void SetConditionName(string value) {
            this.conditionName = value;
        }
        internal void Initialize(ConstraintLogicRunSpace constraintLogicRunSpace, ObjectRunSpace ownerObjectRunSpace, string name, ElementHandle<NumericExpression> conditionExpressionPropertyInstance, EventSource monitoringEventRunSpace, ElementHandle<NumericExpression> loggingConstraintTypePropertyInstance, ElementHandle<NumericExpression> loggingConstraintItemPropertyInstance, ElementHandle<NumericExpression> loggingConstraintDescriptionPropertyInstance, ElementHandle<EnumGridProperty> constraintScopePropertyInstance, ElementHandle<NumericExpression> requestedItemConditionPropertyInstance, int rowIndex) {
            this.Initialize(constraintLogicRunSpace, ownerObjectRunSpace, loggingConstraintTypePropertyInstance, loggingConstraintItemPropertyInstance, loggingConstraintDescriptionPropertyInstance, constraintScopePropertyInstance, requestedItemConditionPropertyInstance, rowIndex);
            this.SetConditionName(name);
            this.conditionExpression = conditionExpressionPropertyInstance;
            this.monitoringEvent = monitoringEventRunSpace;
            // Without a monitoring event no subscription is made, and the constraint changes state
            // only when EvaluateConstraint is called from outside.
            this.subscription = this.monitoringEvent?.Subscribe(constraintLogicRunSpace, this.scheduledEventHandler, false);
            // The name serves as both the constraint label and the item label. "Condition
            // Expression" is the type text logged when the type flag is off.
            base.SetConstraintLabel(name);
            this.SetDefaultLabel("Condition Expression");
            this.SetItemLabel(name);
            this.SetDescriptionLabel(string.Empty);
        }
        protected override bool CheckConstraintCore() {
            // Trace messages are formatted only when tracing is on.
            if(this.TokenRunSpace.TraceFlag) {
                string message = string.Format(ResourceStrings.TraceCheckExpressionConstraint(), this.OwnerObjectRunSpace.HierarchicalName, this.GetConditionName());
                this.TokenRunSpace.traceMethod(this.TokenRunSpace, ScopeKind.Scope0, message);
            }
            // Strictly positive passes: 0.5 passes, while 0 or any negative value fails.
            bool result = (double)this.conditionExpression.Resolve(this.GetTokenRunSpace(), this.GetTokenRunSpace().ParentRunSpace, this.RepeatGroupRowIndex) > 0d;
            if(this.TokenRunSpace.TraceFlag) {
                string resultMessage = string.Format(ResourceStrings.TraceExpressionConstraintResult(), this.OwnerObjectRunSpace.HierarchicalName, this.GetConditionName(), result ? "True" : "False");
                this.TokenRunSpace.traceMethod(this.TokenRunSpace, ScopeKind.Scope0, resultMessage);
                if(!result) {
                    resultMessage = string.Format(ResourceStrings.TraceExpressionConstraintFailed(), this.GetConditionName());
                    this.TokenRunSpace.traceMethod(this.TokenRunSpace, ScopeKind.Scope0, resultMessage);
                }
            }
            return result;
        }
        protected override void ReserveConstraintCore() {
        }
        protected override void CancelConstraintCore() {
        }
        protected override void NotifyWaitingForConstraintCore() {
        }
        internal override void Clear() {
            this.SetConditionName(string.Empty);
            this.conditionExpression = ElementHandle<NumericExpression>.Empty;
            if(this.subscription != null) {
                this.monitoringEvent?.Unsubscribe(this.subscription);
                this.monitoringEvent = null;
                this.subscription = null;
            }
            // Base cleanup runs last, after the monitoring event can no longer call back into this
            // instance.
            base.Clear();
        }
        private void OnScheduledEvent(object sender, ScheduledEventArgs e) {
            if(this.IsCompleted) {
                return;
            }
            bool previousResult = this.GetLastResult();
            // EvaluateConstraint updates the stored result and records. The manager is told only
            // when the result flipped, e.g. a fail-to-pass change is reported with true.
            if(this.EvaluateConstraint() != previousResult) {
                bool result = this.GetLastResult();
                base.GetOwner().RaiseStateChanged(this, result);
            }
        }
    }
}
