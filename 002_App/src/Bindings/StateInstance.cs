/*
 * Defines the abstract runtime state attached to an element run space, plus the subscriber
 * bookkeeping shared by every concrete state. Each instance keeps the sort order of its variable,
 * a changed flag and an array of subscriber slots. Each slot holds either a RuleVisitor observer
 * or an Action<OwnerIndex> callback, tagged with a NotificationScope. NotifyChange sets the flag
 * and invokes the slots whose scope matches. Most virtual members default to scalar behaviour
 * (zero rows and columns, Any scope, -1 crossing time), and the diagnostic helpers forward to the
 * owner, stamping the current model hours when no time is given.
 */
using System;

using Calendars;
using Definitions;
using Descriptors;
using Expressions2;
using Localization;
using LogExpressions;
using Properties;
using Properties2;
using Storage;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ExecutionContext = Calendars.ExecutionContext;

namespace Bindings {
    internal abstract class StateInstance : IRuntimeEventHandler {
        /// <summary>
        /// Initial is the mode StateVariable2.CreateStateRunSpace uses right after construction;
        /// ResetToInitial and ClearState both use Reset.
        /// </summary>
        internal enum InitializationMode {
            Initial,
            Reset,
        }
        public abstract ExpressionValue ExpressionValue { get; set; }
        public abstract void SetExpressionValueWithoutRunSpaceNotifications(ExpressionValue value);
        public abstract ExpressionValue InitialValue { get; }
        /// <summary>
        /// One subscriber slot: the constructors set either the observer or the action, leaving the
        /// other null, and the default value (Empty) has both null and marks a free slot.
        /// </summary>
        private readonly struct RunSpaceNotification : IEquatable<RunSpaceNotification> {
            public static readonly RunSpaceNotification Empty;
            private readonly RuleVisitor observer;
            private readonly Action<OwnerIndex> action;
            private readonly NotificationScope scope;
            [System.Runtime.CompilerServices.SpecialName]
            public RuleVisitor GetObserver() {
                return observer;
            }
            [System.Runtime.CompilerServices.SpecialName]
            public Action<OwnerIndex> GetAction() {
                return action;
            }
            [System.Runtime.CompilerServices.SpecialName]
            public NotificationScope GetScope() {
                return scope;
            }
            [System.Runtime.CompilerServices.SpecialName]
            public bool IsEmpty() {
                // Scope is ignored here, so any slot without an observer or action counts as free
                // whatever its scope.
                return GetObserver() == null && GetAction() == null;
            }
            public RunSpaceNotification(RuleVisitor observer, NotificationScope scope) {
                this.observer = observer;
                this.action = null;
                this.scope = scope;
            }
            public RunSpaceNotification(Action<OwnerIndex> action, NotificationScope scope) {
                this.observer = null;
                this.action = action;
                this.scope = scope;
            }

            /// <summary>
            /// Both calls are null-conditional, so an Empty hole left by a removal does nothing;
            /// the action gets this state together with the index passed to NotifyChange, which is
            /// -1 when none is given.
            /// </summary>
            public void Invoke(StateInstance state, int index) {
                GetObserver()?.Invoke(state);
                GetAction()?.Invoke(new OwnerIndex(state, index));
            }

            /// <summary>
            /// Delegates are compared with delegate equality (target and method), so a separately
            /// created Action for the same method on the same target matches; the scope must also
            /// be equal.
            /// </summary>
            public bool Equals(RunSpaceNotification other) {
                return GetObserver() == other.GetObserver() && GetAction() == other.GetAction() && GetScope().Equals(other.GetScope());
            }
        }
        /// <summary>
        /// Holds the variable's SortOrder taken at construction; GetStateVariable re-reads the
        /// owner's States list at this position on every call.
        /// </summary>
        private readonly int stateIndex;
        protected readonly ElementRunSpace Owner;
        /// <summary>
        /// Set by every change notification, even when nobody is subscribed; in this class only
        /// ClearState resets it.
        /// </summary>
        private bool changed;
        /// <summary>
        /// Null until the first subscription; after removals it can contain Empty holes, and it
        /// never shrinks.
        /// </summary>
        private RunSpaceNotification[] notifications;
        [System.Runtime.CompilerServices.SpecialName]
        public StateVariable2 GetStateVariable() {
            return Owner.ElementDefinition.States[stateIndex];
        }
        [System.Runtime.CompilerServices.SpecialName]
        public ElementRunSpace GetRunSpace() {
            return Owner;
        }
        public StateInstance(StateVariable2 variable, ElementRunSpace owner) {
            this.stateIndex = variable.Definition.SortOrder;
            this.Owner = owner;
        }
        public void ResetToInitial() {
            this.InitializeStateImpl(InitializationMode.Reset);
        }
        internal abstract void InitializeStateImpl(InitializationMode mode);
        internal abstract void ResetState();
        /// <summary>
        /// The display mode is not used here. The flag is cleared after the reset, so if the reset
        /// raises a change notification the state still ends up unchanged.
        /// </summary>
        public virtual void ClearState(DisplayMode mode) {
            this.InitializeStateImpl(InitializationMode.Reset);
            changed = false;
        }
        public virtual void InitializeStatistics() {
        }
        public virtual void GetReportedStatistics(IStatisticsArchive archive) {
        }
        protected abstract void CopyFromCore(StateInstance other);
        /// <summary>
        /// After the copy, Copied is sent with scope Any, so every subscriber runs.
        /// </summary>
        public void CopyFrom(StateInstance other) {
            this.CopyFromCore(other);
            this.NotifyChange(ChangeKind.Copied);
        }
        /// <summary>
        /// Reuses the first free slot before growing the array by one and does not check for
        /// duplicates; for example, adding D to [A, Empty, C] gives [A, D, C], while adding D to
        /// [A, C] gives [A, C, D].
        /// </summary>
        private void AddNotification(in RunSpaceNotification notification) {
            if (notifications == null) {
                notifications = new RunSpaceNotification[] { notification };
            }
            else {
                for (int i = 0; i < notifications.Length; i++) {
                    if (notifications[i].IsEmpty()) {
                        notifications[i] = notification;
                        return;
                    }
                }
                RunSpaceNotification[] grown = new RunSpaceNotification[notifications.Length + 1];
                Array.Copy(notifications, grown, notifications.Length);
                grown[grown.Length - 1] = notification;
                notifications = grown;
            }

        }
        /// <summary>
        /// A null scope means Any, which makes the subscription match only broadcasts sent with
        /// scope Any.
        /// </summary>
        public void AddSubscription(RuleVisitor observer, NotificationScope? scope = null) {
            AddNotification(new RunSpaceNotification(observer, scope ?? NotificationScope.Any));
        }
        public void AddSubscription(Action<OwnerIndex> action, NotificationScope? scope = null) {
            AddNotification(new RunSpaceNotification(action, scope ?? NotificationScope.Any));
        }
        protected virtual void OnSubscriptionRemoved() {
        }
        /// <summary>
        /// Clears only the first equal slot and calls the hook once; a subscription added twice
        /// needs two removals, and a subscription that is not found leaves everything unchanged
        /// without calling the hook.
        /// </summary>
        private void RemoveNotification(in RunSpaceNotification notification) {
            if (notifications != null) {
                for (int i = 0; i < notifications.Length; i++) {
                    if (notifications[i].Equals(notification)) {
                        notifications[i] = RunSpaceNotification.Empty;
                        OnSubscriptionRemoved();
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// The scope is part of equality, so the caller must pass the same scope used when
        /// subscribing; there is no overload for removing Action subscriptions.
        /// </summary>
        public void RemoveSubscription(RuleVisitor observer, NotificationScope? scope = null) {
            RemoveNotification(new RunSpaceNotification(observer, scope ?? NotificationScope.Any));
        }
        protected void NotifyChange(ChangeKind kind = ChangeKind.None, int index = -1) {
            NotifyRunSpaceSubscribersOfChangeCore(kind, index, NotificationScope.Any);
        }
        protected void NotifyChange(NotificationScope scope, ChangeKind kind = ChangeKind.None, int index = -1) {
            NotifyRunSpaceSubscribersOfChangeCore(kind, index, scope);
        }
        protected enum ChangeKind {
            None,
            Copied
        }
        /// <summary>
        /// The value -1 is Any. default(NotificationScope) has Value 0, which is a distinct
        /// ordinary scope and not Any.
        /// </summary>
        public struct NotificationScope : IEquatable<NotificationScope> {
            public readonly int Value;
            public NotificationScope(int value) {
                this.Value = value;
            }
            public bool Equals(NotificationScope other) {
                return Value == other.Value;
            }
            public static readonly NotificationScope Any = new NotificationScope(-1);
        }
        /// <summary>
        /// An Any notification reaches every slot; a specific scope reaches only slots with exactly
        /// that value, so a slot subscribed with Any is skipped when scope 3 is notified.
        /// </summary>
        protected virtual void NotifyRunSpaceSubscribersOfChangeCore(ChangeKind kind, int index, NotificationScope scope) {
            changed = true;
            if (notifications != null) {
                foreach (RunSpaceNotification notification in notifications) {
                    if (scope.Equals(NotificationScope.Any) || scope.Equals(notification.GetScope())) {
                        notification.Invoke(this, index);
                    }
                }
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsChanged() {
            return changed;
        }
        public virtual Dorvetec.ExpressionResultType ExpressionType {
            get {
                return Dorvetec.ExpressionResultType.Number;
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        public int GetParameterCount() {
            // A definition with no parameter array counts as zero parameters.
            NameValue[] parameters = GetStateVariable().Definition.Parameters;
            if (parameters != null) {
                return parameters.Length;
            }
            return 0;
        }
        public string Name {
            get {
                return GetStateVariable().Definition.Name;
            }
        }
        public virtual ExpressionValue GetParameter(int index) {
            return ExpressionValue.Any;
        }
        public virtual void SetParameter(int index, ExpressionValue value) {
        }
        public virtual void SetParameterWithoutRunSpaceNotifications(int index, ExpressionValue value) {
        }
        public virtual int Rows {
            get {
                return 0;
            }
        }
        public virtual int Columns {
            get {
                return 0;
            }
        }
        /// <summary>
        /// The base ignores every argument and returns Any.
        /// </summary>
        public virtual NotificationScope ComputeNormalizedArrayIndex(ExpressionBinding[] indices, ExecutionContext context, ObjectRunSpace runSpace, StateInstance state, IErrorReporter reporter) {
            return NotificationScope.Any;
        }
        public virtual ExpressionValue GetValueAt(NotificationScope arrayIndex, int index) {
            return ExpressionValue.Any;
        }
        public virtual void SetValueAt(NotificationScope arrayIndex, int index, ExpressionValue value) {
        }
        public virtual void SetValueWithoutRunSpaceNotificationsAt(NotificationScope arrayIndex, int index, ExpressionValue value) {
        }
        /// <summary>
        /// The base returns -1.0 without computing anything.
        /// </summary>
        public virtual double GetTimeUntilCross(int index, double threshold, Dorvetec.DorvetecEnums.CrossDirection direction) {
            return -1.0D;
        }
        /// <summary>
        /// Takes the value through the overridable GetStateSnapshotValue and stamps it with the
        /// current model hours; the index is not used here.
        /// </summary>
        internal virtual ValueState GetStateSnapshot(int index) {
            double value = GetStateSnapshotValue();
            return new ValueState(Owner.GetModelContext().CurrentHours(), value, value, 0.0D, 0.0D, false);
        }
        protected virtual double GetStateSnapshotValue() {
            return ExpressionValue.GetNumber();
        }
        public virtual string FormattedParameterValue(IStatisticsSettings settings, int index) {
            return null;
        }
        public virtual string FormattedValueAt(IStatisticsSettings settings, uint[] indices, int index) {
            return null;
        }
        public abstract string FormattedValue(IStatisticsSettings settings);
        public abstract object TableValue(IStatisticsSettings settings);
        public abstract void SetTableValue(object value, IStatisticsSettings settings);
        /// <summary>
        /// Exports with null settings.
        /// </summary>
        public virtual object ExportTableValue() {
            return TableValue(null);
        }
        public virtual bool IsContinuous(int index) {
            return false;
        }
        public virtual bool IsRateParameter(int index, int rateIndex) {
            return false;
        }
        public virtual double GetRateValue(int index) {
            return 0.0D;
        }
        #region StateInstance Methods
        [System.Runtime.CompilerServices.SpecialName]
        public string GetHierarchicalName() {
            // At the root, or with no owner, the bare name is used; otherwise an owner named Line1
            // and a state named Count give "Line1.Count".
            if (Owner == null || Owner.IsRoot()) {
                return Name;
            }
            return string.Concat(Owner.HierarchicalName, ".", Name);
        }
        public bool TraceFlag {
            get {
                return Owner.TraceFlag;
            }
        }
        public void traceMethod(TokenRunSpace2 token, ScopeKind scope, string message) {
            // Overloads without a time argument stamp the call with the owner's current model
            // hours before forwarding.
            traceMethod(Owner.GetModelContext().CurrentHours(), token, scope, message);
        }
        public void traceMethod(double time, TokenRunSpace2 token, ScopeKind scope, string message) {
            Owner.traceMethod(time, token, scope, message);
        }
        public void runtimeWarningHandler(ObjectRunSpace runSpace, RuntimeWarning warning, TokenRunSpace2 token, string message, string detail, string source) {
            runtimeWarningHandler(runSpace, warning, Owner.GetModelContext().CurrentHours(), token, message, detail, source);
        }
        public void runtimeWarningHandler(ObjectRunSpace runSpace, RuntimeWarning warning, double time, TokenRunSpace2 token, string message, string detail, string source) {
            Owner.runtimeWarningHandler(runSpace, warning, time, token, message, detail, source);
        }
        public void runtimeErrorHandler(ExecutionContext context, ObjectInstance instance, PropertyInstance property, string message, ElementRunSpace foreignElementRunSpace) {
            runtimeErrorHandler(Owner.GetModelContext().CurrentHours(), context, instance, property, message, foreignElementRunSpace);
        }
        public void runtimeErrorHandler(double time, ExecutionContext context, ObjectInstance instance, PropertyInstance property, string message, ElementRunSpace foreignElementRunSpace) {
            Owner.runtimeErrorHandler(time, context, instance, property, message, foreignElementRunSpace);
        }
        /// <summary>
        /// The base returns NaN.
        /// </summary>
        public virtual double TimeOfNextImplicitStateChange {
            get {
                return double.NaN;
            }
        }
        #endregion
    }
}
