using Bindings;
using Constraints;
using Definitions;
using LogExpressions;
using Tables;

namespace ModelElements
{
    /// <summary>
    /// One exit of a step at run time: it links the step to the entry point of the step a token
    /// goes to next, and sends tokens there.
    /// </summary>
    internal class Connector : Properties2.PropertyInstance
    {
        private readonly ModelStep owner;

        public Connector(ExcludedProperty definition, TableRow info)
            : base(definition, info)
        {
            // The cast throws if the row's value is not a ModelStep.
            this.owner = (ModelStep)info.Parent;
        }

        /// <summary>
        /// The step this exit leaves from.
        /// </summary>
        public ModelStep Owner => this.owner;

        /// <summary>
        /// The entry point the exit leads to; null when it is not connected. Setting it does not
        /// update the entry's list of incoming exits (Connect does).
        /// </summary>
        public EntryPointPropertyInstance Target { get; set; }

        public bool IsConnected() => this.Target != null;

        /// <summary>
        /// True when the exit leads to a step other than the process end, so a token sent out of
        /// it has something to do.
        /// </summary>
        public bool HasDestination() => this.Target != null && this.Target.entryPoint != null && !(this.Target.entryPoint is Steps.EndInstance);

        /// <summary>
        /// Links the exit to the entry point, leaving its former target; null disconnects it.
        /// </summary>
        public void Connect(EntryPointPropertyInstance entry)
        {
            if (ReferenceEquals(this.Target, entry))
            {
                return;
            }
            this.Target?.entries.Remove(this);
            this.Target = entry;
            entry?.entries.Add(this);
        }

        /// <summary>
        /// Links the exit to the step's entry point; null disconnects it.
        /// </summary>
        public void Connect(ModelStep step)
        {
            this.Connect(step?.Routing);
        }

        public void Disconnect()
        {
            this.Connect((EntryPointPropertyInstance)null);
        }

        /// <summary>
        /// Sends a token that is not running at the moment out of this exit and runs it on from
        /// there: a token just created (Create, UnBatch, Remove) or one resumed by an event.
        /// </summary>
        public void Execute(TokenRunSpace2 token)
        {
            this.Execute(token, true);
        }

        /// <summary>
        /// Sends the token out of this exit: its next step becomes the target's step, or it ends
        /// (as at the End step) when the exit is not connected. resume is true for a token that
        /// is not running at the moment (it waited or was just created); its sequence is then
        /// started again from the target step. A running token is carried on by the sequence's
        /// loop.
        /// </summary>
        public void Execute(TokenRunSpace2 token, bool resume)
        {
            // A token that still waits for tokens it started is marked finished and stays; the
            // last of them to complete sends it out of this exit (TokenRunSpace2.OnWaiterCompleted).
            if (token.Waiters.Count > 0)
            {
                token.SetFinished(true);
                return;
            }
            ModelStep next = this.Target?.entryPoint;
            if (next == null)
            {
                // An exit that is not connected leads to the process's End step (exits to End are
                // not saved): the token ends there, as at the End step, and its waiters learn it
                // completed.
                token.StepIndex = -1;
                token.GetOwner().ReleaseToken(token);
                return;
            }
            token.traceInfo = next;
            token.StepIndex = next.Revision;
            if (resume)
            {
                token.GetOwner().RunStep(token, false);
            }
        }

        /// <summary>
        /// The token waits in its step until the event source fires once (an entity's
        /// Transferring, Transferred or Engaged event), then leaves through this exit and its
        /// sequence runs on from there. With no event source it leaves at once.
        /// </summary>
        public void Complete(TokenRunSpace2 token, PeriodicStatistics.EventSource completion)
        {
            if (completion == null)
            {
                this.Execute(token, false);
                return;
            }
            // A fired subscription is released by the event source itself after its firing pass.
            completion.Subscribe(token, (sender, args) =>
            {
                if (token.IsBlocked())
                {
                    token.GetOwner().ReleaseToken(token);
                    return;
                }
                this.Execute(token, true);
            });
        }

        /// <summary>
        /// A calendar event handler that sends the event's token out of this exit when it fires,
        /// for steps that hold a token for a while (delays).
        /// </summary>
        public TableRowHandler CreateResumeHandler()
        {
            return this.OnTokenEvent;
        }

        private void OnTokenEvent(CalendarEvent calendarEvent)
        {
            TokenRunSpace2 token = calendarEvent.Payload() as TokenRunSpace2;
            if (token == null)
            {
                return;
            }
            token.RemoveEvent(calendarEvent);
            // A token that became blocked while it waited is released without going on.
            if (token.IsBlocked())
            {
                token.GetOwner().ReleaseToken(token);
                return;
            }
            this.Execute(token, true);
        }
    }
}
