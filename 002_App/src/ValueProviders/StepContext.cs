/*
 * Per-execution context linking a token to the step it runs. It records whether the token has left
 * the step and whether a calendar event scheduled during the step is still pending, and it mirrors
 * those events onto the intelligent object. ProceedOut lets a step that returned Wait finish later
 * through ExecutableStep.HandleExit in FromToken mode, then runs an optional callback. An optional
 * hook can take over what happens when a calendar event fires.
 */
using System;
using Bindings;
using Calendars;
using Constraints;
using Expressions2;
using LogExpressions;
using Resources2;
using Storage;

namespace ValueProviders {
    class StepContext : ExecutionContextBase, GalteZa.IStepExecutionContext {
        /// <summary>
        /// When set, this hook replaces the base behaviour when a calendar event fires, and the
        /// disposable it returns goes back to the caller.
        /// </summary>
        Func<IDisposable>? executingHook;

        public Func<IDisposable>? ExecutingHook() => executingHook;

        public void SetExecutingHook(Func<IDisposable>? hook) => executingHook = hook;

        bool exited;
        internal bool HasExited() => exited;
        internal void SetExited(bool value) => exited = value;

        bool calendarEventPending;
        internal bool IsCalendarEventPending() => calendarEventPending;
        /// <summary>
        /// Used through CreateExecutionContextWithCandidate. Each new instance starts with the
        /// exited and pending flags false.
        /// </summary>
        public StepContext(ExecutionContextBase context, ObjectRunSpace candidate) : base(context, candidate) {
        }

        /// <summary>
        /// The token is cast to the execution context and the runtime event handler, and the step
        /// becomes the object instance that ProceedOut later casts back to ExecutableStep.
        /// </summary>
        public StepContext(Definitions.TokenRunSpace2 token, ExecutableStep step) : base((ExecutionContext)token, token.ParentRunSpace, (ObjectInstance)step, (IRuntimeEventHandler)token) {
        }

        protected override ExecutionContextBase CreateExecutionContextWithCandidate(ExecutionContextBase context, ObjectRunSpace candidate) => new StepContext(context, candidate);

        protected override void CalendarEventScheduled(CalendarEvent calendarEvent) {
            base.CalendarEventScheduled(calendarEvent);
            // While this flag is set, HandleExit throws if the step exits without first waiting
            // for the event.
            calendarEventPending = true;
            base.GetIntelligentObject().AddEvent(calendarEvent);
        }

        protected override IDisposable? CalendarEventExecuting(CalendarEvent calendarEvent) {
            base.GetIntelligentObject().RemoveEvent(calendarEvent);
            // Clearing the flag when the event fires lets a later HandleExit proceed.
            calendarEventPending = false;
            if (ExecutingHook() is not null) {
                return ExecutingHook()!();
            }

            return base.CalendarEventExecuting(calendarEvent);
        }

        /// <summary>
        /// The callback runs only after the exit has been taken and the token restarted. An
        /// exception from HandleExit skips it.
        /// </summary>
        public void ProceedOut(GalteZa.ExitType exitType) {
            ((ExecutableStep)(object)base.GetObjectInstance()!).HandleExit(exitType, base.GetIntelligentObject(), this, ExecutableStep.ExitMode.FromToken);
            ProceedCallback()?.Invoke();
        }

        Action? proceedCallback;

        public Action? ProceedCallback() => proceedCallback;

        public void SetProceedCallback(Action? callback) => proceedCallback = callback;

        /// <summary>
        /// Null when the model entity has no associated object run space.
        /// </summary>
        public GalteZa.IElementData? AssociatedObject => ((ElementRunSpace?)(base.GetModelEntity().AssociatedObjectRunSpace))?.GetElementData();

        /// <summary>
        /// Stored in the intelligent object's row references, not in this context.
        /// </summary>
        public double ReturnValue {
            get => base.GetIntelligentObject().RowReferences().GetValue();
            set => base.GetIntelligentObject().RowReferences().SetValue(value);
        }
    }
}
