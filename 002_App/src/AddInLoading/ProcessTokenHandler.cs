using Dorvetec;
using Localization;
using Resources2;
using Constraints;
using Hosting;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using TokenRunSpace2 = Definitions.TokenRunSpace2;

namespace AddInLoading
{
    /// <summary>
    /// Step that starts a suspended process: a token whose owner is suspended waits on a scheduled
    /// event before the process starts, and any other token goes straight on.
    /// </summary>
    internal class ProcessTokenHandler : Definitions.SeededDefinitionBase<BeginStep>
    {
        private readonly TableRowHandler processResumedHandler;

        public ProcessTokenHandler(string name, ServiceContainer stepSchema) : base(name, stepSchema)
        {
            processResumedHandler = new TableRowHandler(OnProcessResumed);
        }

        public override void Execute(Definitions.TokenRunSpace2 token)
        {
            // Only a token with a suspended owner is held back, and it returns early here. For any other token
            // the process starts at once, in this same call.
            if (token.GetOwner().IsSuspended())
            {
                CalendarEvent startEvent;
                if (token.TraceFlag)
                {
                    string message = string.Format(ResourceStrings.TraceBeginStepWaitingToStartExecutionOfSuspendedProcess(), token.GetOwner().HierarchicalName);
                    token.traceMethod(token, ScopeKind.Scope0, message);
                }
                // Any pending transfer on the token is dealt with before the start event is
                // scheduled.
                token.GetPendingTransfer()?.TryResume();
                startEvent = ((ElementRunSpace)token).GetRunContext().GetEventPool().Rent();
                startEvent.SetCallback(processResumedHandler);
                // The token rides on the event as its payload, so OnProcessResumed can find it
                // again with no other state.
                startEvent.SetPayload(token);
                startEvent.SetPriority(0d);
                token.AddEvent(startEvent);
                return;
            }
            if (token.TraceFlag)
            {
                string message = string.Format(ResourceStrings.TraceBeginStepProcessExecutionStarted(), token.GetOwner().HierarchicalName);
                token.traceMethod(token, ScopeKind.Scope0, message);
            }
            PrimaryExit.Execute(token, false);
        }

        /// <summary>
        /// Runs when the start event fires. It detaches the event from the token before completing,
        /// and it passes true to StepCompletion where Execute passes false.
        /// </summary>
        private void OnProcessResumed(CalendarEvent calendarEvent)
        {
            // The cast with 'as' yields null for a payload of any other type, and the next line
            // would then throw, so only a token may be set as the payload.
            TokenRunSpace2 token = calendarEvent.Payload() as TokenRunSpace2;
            token.RemoveEvent(calendarEvent);
            if (token.TraceFlag)
            {
                string message = string.Format(ResourceStrings.TraceBeginStepProcessExecutionStarted(), token.GetOwner().HierarchicalName);
                token.traceMethod(token, ScopeKind.Scope0, message);
            }
            PrimaryExit.Execute(token, true);
        }

        public override string TraceName
        {
            get
            {
                return string.Format("[{0}]", definition.Name);
            }
        }

        public override bool IsWorthProfiling
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true for every instance, unlike the two false answers above.
        /// </summary>
        public override bool IsImplicitlyRooted
        {
            get
            {
                return true;
            }
        }
    }
}
