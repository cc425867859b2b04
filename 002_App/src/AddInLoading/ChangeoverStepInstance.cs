/*
 * Runs the Changeover step for a token. Execute resolves the resource, the changeover logic and
 * the entity, then multiplies the changeover time by the multiplier to get a delay. A positive
 * delay schedules a calendar event; a zero or negative delay is saved at once and the token exits.
 * The event carries a ChangeoverSnapshot as payload, and the suspend, resume and complete handlers
 * read it, update the changeover's setup state and replace or consume it. The accumulated setup
 * time travels in these snapshots and is written to the SaveSetupTime state on completion, just
 * before the token leaves by the primary exit.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Localization;
using Properties;
using Resources2;
using Constraints;
using Hosting;
using ModelElements;
using Storage;
using Properties2;
using App.Inventory;
using Calendars;
using AllocationModel;
using Expressions2;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using TokenRunSpace2 = Definitions.TokenRunSpace2;
using ElementPropertyInstance = LogExpressions.ElementPropertyInstance;

namespace AddInLoading
{
    internal class ChangeoverStepInstance : Definitions.SeededDefinitionBase<ChangeoverStep>
    {
        /// <summary>
        /// The property fields are filled by BindToPropertyInstances. Each stays null if its name
        /// is not found or the property has another type.
        /// </summary>
        private CollectionArgument resourceProperty;
        private LogExpressions.ElementPropertyInstance changeoverLogicProperty;
        private EnumGridProperty entityTypeProperty;
        private CollectionArgument entityObjectProperty;
        private NumericExpression delayMultiplierProperty;
        private ConnectionArgument saveSetupTimeProperty;
        /// <summary>
        /// These delegates are created once in the constructor and shared by every delay event this
        /// instance schedules. Per-event data therefore lives in the event's payload, not in the
        /// instance.
        /// </summary>
        private readonly System.Func<CalendarEvent, double> delayMultiplierFunc;
        private readonly TableRowHandler delaySuspendedHandler;
        private readonly TableRowHandler delayResumedHandler;
        private readonly TableRowHandler delayCompletedHandler;

        public ChangeoverStepInstance(string name, ServiceContainer stepSchema) : base(name, stepSchema)
        {
            delayMultiplierFunc = this.GetDelayMultiplier;
            delaySuspendedHandler = new TableRowHandler(this.OnDelaySuspended);
            delayResumedHandler = new TableRowHandler(this.OnDelayResumed);
            delayCompletedHandler = new TableRowHandler(this.OnDelayCompleted);
        }

        protected override void BindToPropertyInstances()
        {
            // Each lookup matches a name string declared in ChangeoverStep. The as cast turns a
            // missing or differently typed property into null instead of throwing.
            this.SetResourceProperty((object)propertyGroup.Find(property => property.Name == "ResourceName", FactoryFlag.Flag0) as CollectionArgument);
            this.SetChangeoverLogicProperty((object)propertyGroup.Find(property => property.Name == "ChangeoverLogicName", FactoryFlag.Flag0) as ElementPropertyInstance);
            this.SetEntityTypeProperty((object)propertyGroup.Find(property => property.Name == "EntityType", FactoryFlag.Flag0) as EnumGridProperty);
            this.SetEntityObjectProperty((object)propertyGroup.Find(property => property.Name == "EntityObject", FactoryFlag.Flag0) as CollectionArgument);
            this.SetDelayMultiplierProperty((object)propertyGroup.Find(property => property.Name == "DelayMultiplier", FactoryFlag.Flag0) as NumericExpression);
            this.SetSaveSetupTimeProperty((object)propertyGroup.Find(property => property.Name == "SaveSetupTime", FactoryFlag.Flag0) as ConnectionArgument);
            base.BindToPropertyInstances();
        }

        public CollectionArgument GetResourceProperty() => this.resourceProperty;

        private void SetResourceProperty(CollectionArgument value) => this.resourceProperty = value;

        public LogExpressions.ElementPropertyInstance GetChangeoverLogicProperty() => this.changeoverLogicProperty;

        private void SetChangeoverLogicProperty(LogExpressions.ElementPropertyInstance value) => this.changeoverLogicProperty = value;

        public EnumGridProperty GetEntityTypeProperty() => this.entityTypeProperty;

        private void SetEntityTypeProperty(EnumGridProperty value) => this.entityTypeProperty = value;

        public CollectionArgument GetEntityObjectProperty() => this.entityObjectProperty;

        private void SetEntityObjectProperty(CollectionArgument value) => this.entityObjectProperty = value;

        public NumericExpression GetDelayMultiplierProperty() => this.delayMultiplierProperty;

        private void SetDelayMultiplierProperty(NumericExpression value) => this.delayMultiplierProperty = value;

        public ConnectionArgument GetSaveSetupTimeProperty() => this.saveSetupTimeProperty;

        private void SetSaveSetupTimeProperty(ConnectionArgument value) => this.saveSetupTimeProperty = value;

        public override void Execute(Definitions.TokenRunSpace2 token)
        {
            // All three references are resolved against the current token. The entity comes from
            // the EntityType and EntityObject properties together.
            ObjectRunSpace resource = ElementResolver.ResolveSpecificObject<ObjectRunSpace>((ExecutionContext)token, (PropertyInstance)this.GetResourceProperty(), false);
            ChangeoverRunSpace changeover = ElementResolver.ResolveSpecificElement<ChangeoverRunSpace>((ExecutionContext)token, (PropertyInstance)this.GetChangeoverLogicProperty(), false, false);
            ObjectRunSpace entity = ElementResolver.ResolveElementFromPropertyValue<ObjectRunSpace>((ExecutionContext)token, this.GetEntityTypeProperty(), (PropertyInstance)this.GetEntityObjectProperty(), false, false);
            // If any reference fails to resolve, the token leaves straight away: no delay is
            // scheduled, no setup starts and no setup time is saved.
            if (resource == null || changeover == null || entity == null)
            {
                PrimaryExit.Execute(token, false);
            }
            else
            {
                double changeoverTime = changeover.ComputeChangeoverTime(token, resource, entity);
                // The multiplier is evaluated for each token against its parent run space, so it
                // can differ between tokens.
                double delayMultiplier = (double)this.GetDelayMultiplierProperty().Evaluate(token, token.ParentRunSpace);
                // A negative multiplier is reported but not clamped, so the product below is
                // negative and takes the no-delay branch.
                if (delayMultiplier < 0.0)
                    ErrorReporter.ReportErrorInContext((ExecutionContext)token, string.Format(ResourceStrings.ErrorNegativeValueException(), (object)delayMultiplier.ToString(), (object)string.Empty, (object)this.GetDelayMultiplierProperty().GetHierarchicalName()));
                // For example, a changeover time of 0.25 and a multiplier of 4 give a delay of
                // 1.0, so the event's priority is the current model time plus 1.0.
                double delay = changeoverTime * delayMultiplier;
                if (delay > 0.0)
                {
                    // The event is rented from the run context's pool and registered on the token
                    // with AddEvent. OnDelayCompleted removes it again with RemoveEvent.
                    CalendarEvent delayEvent = ((ElementRunSpace)token).GetRunContext().GetEventPool().Rent();
                    delayEvent.SetPriority(token.GetModelContext().CurrentHours() + delay);
                    // The snapshot starts with 0.0 accumulated setup time. The handlers read the
                    // token, resource, changeover and entity back from it.
                    delayEvent.SetPayload((object)new ChangeoverSnapshot(token, resource, changeover, entity, 0.0));
                    delayEvent.SetCallback(this.delayCompletedHandler);
                    // The delay scale pairs the starting multiplier with GetDelayMultiplier, which
                    // re-evaluates the multiplier from the event's payload.
                    delayEvent.SetDelayScale(new DelayFactor(delayMultiplier, this.delayMultiplierFunc));
                    delayEvent.SetPauseCallback(this.delaySuspendedHandler);
                    delayEvent.SetResumeCallback(this.delayResumedHandler);
                    token.AddEvent(delayEvent);
                    // double.Epsilon is the smallest positive double, so once delay is above zero
                    // the else branch runs only when delay equals it exactly. That case is
                    // scheduled as a normal event at the current time instead of at its priority.
                    if (delay > double.Epsilon)
                    {
                        if (token.TraceFlag)
                        {
                            string format = ResourceStrings.TraceChangeoverStepDelaying();
                            string delayText = ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(delay, UnitType.Time).ToString();
                            string endTimeText = ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(delayEvent.Priority(), UnitType.Time).ToString();
                            string unitText = ((ElementRunSpace)token).GetRunContext().GetDisplayUnitName(UnitType.Time);
                            string factorText = delayEvent.DelayScale().Factor().ToString();
                            string str = string.Format(format, delayText, endTimeText, unitText, factorText);
                            token.traceMethod(token, ScopeKind.Scope0, str);
                        }
                        token.GetModelContext().Schedule(delayEvent);
                    }
                    else
                    {
                        if (token.TraceFlag)
                        {
                            string format = ResourceStrings.TraceChangeoverStepDelayingEpsilon();
                            string timeText = ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(token.GetModelContext().CurrentHours(), UnitType.Time).ToString();
                            string unitText = ((ElementRunSpace)token).GetRunContext().GetDisplayUnitName(UnitType.Time);
                            string str = string.Format(format, (object)timeText, (object)unitText);
                            token.traceMethod(token, ScopeKind.Scope0, str);
                        }
                        token.GetModelContext().ScheduleNormalNow(delayEvent);
                    }
                    // Setup starts only after the event has been scheduled. OnDelaySuspended and
                    // OnDelayCompleted finish it.
                    changeover.StartSetup(resource);
                }
                else
                {
                    // A zero or negative delay is saved as the setup time unchanged, and the token
                    // exits without starting setup.
                    SaveSetupTime(token, this.GetSaveSetupTimeProperty(), delay);
                    PrimaryExit.Execute(token, false);
                }
            }
        }

        /// <summary>
        /// Recomputes the multiplier for the token held in the event's snapshot and reports a
        /// negative value the same way Execute does. The payload must be a ChangeoverSnapshot, or
        /// the cast throws.
        /// </summary>
        private double GetDelayMultiplier(CalendarEvent calendarEvent)
        {
            ChangeoverSnapshot snapshot = (ChangeoverSnapshot)calendarEvent.Payload();
            TokenRunSpace2 token = snapshot.Operation();
            double delayMultiplier = (double)this.GetDelayMultiplierProperty().Evaluate(token, token.ParentRunSpace);
            if (delayMultiplier < 0.0)
                ErrorReporter.ReportErrorInContext((ExecutionContext)token, string.Format(ResourceStrings.ErrorNegativeValueException(), (object)delayMultiplier.ToString(), (object)string.Empty, (object)this.GetDelayMultiplierProperty().GetHierarchicalName()));
            return delayMultiplier;
        }

        /// <summary>
        /// On suspension, the time since the snapshot's StartTime is added to the accumulated time
        /// and setup is finished on the changeover. A new snapshot carrying the total then replaces
        /// the payload.
        /// </summary>
        private void OnDelaySuspended(CalendarEvent calendarEvent)
        {
            ChangeoverSnapshot snapshot = (ChangeoverSnapshot)calendarEvent.Payload();
            TokenRunSpace2 token = snapshot.Operation();
            ObjectRunSpace resource = snapshot.FromElement();
            ChangeoverRunSpace changeover = snapshot.ResourceState();
            ObjectRunSpace entity = snapshot.ToElement();
            // For example, 0.0 accumulated, a StartTime of 10.0 and suspension at 10.4 give an
            // elapsed time of 0.4.
            double elapsed = snapshot.ChangeoverTime() + (token.GetModelContext().CurrentHours() - snapshot.StartTime());
            changeover.FinishSetup(resource);
            calendarEvent.SetPayload((object)new ChangeoverSnapshot(token, resource, changeover, entity, elapsed));
            if (token.TraceFlag)
            {
                string format = ResourceStrings.TraceChangeoverStepSuspendingDelay();
                string timeText = ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(calendarEvent.Priority(), UnitType.Time).ToString();
                string unitText = ((ElementRunSpace)token).GetRunContext().GetDisplayUnitName(UnitType.Time);
                string str = string.Format(format, (object)timeText, (object)unitText);
                token.traceMethod(token, ScopeKind.Scope0, str);
            }
        }

        /// <summary>
        /// On resumption the accumulated time is kept as it is, setup restarts through
        /// StartSetupOnEntity, and the snapshot is rebuilt with the same total.
        /// </summary>
        private void OnDelayResumed(CalendarEvent calendarEvent)
        {
            ChangeoverSnapshot snapshot = (ChangeoverSnapshot)calendarEvent.Payload();
            TokenRunSpace2 token = snapshot.Operation();
            ObjectRunSpace resource = snapshot.FromElement();
            ChangeoverRunSpace changeover = snapshot.ResourceState();
            ObjectRunSpace entity = snapshot.ToElement();
            double elapsed = snapshot.ChangeoverTime();
            changeover.StartSetupOnEntity(resource);
            calendarEvent.SetPayload((object)new ChangeoverSnapshot(token, resource, changeover, entity, elapsed));
            if (token.TraceFlag)
            {
                // The remaining time is the event's priority minus the current time, and it is
                // used only in the trace message.
                double remaining = calendarEvent.Priority() - token.GetModelContext().CurrentHours();
                string format = ResourceStrings.TraceChangeoverStepResumingDelay();
                string remainingText = ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(remaining, UnitType.Time).ToString();
                string endTimeText = ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(calendarEvent.Priority(), UnitType.Time).ToString();
                string unitText = ((ElementRunSpace)token).GetRunContext().GetDisplayUnitName(UnitType.Time);
                string factorText = calendarEvent.DelayScale().Factor().ToString();
                string str = string.Format(format, remainingText, endTimeText, unitText, factorText);
                token.traceMethod(token, ScopeKind.Scope0, str);
            }
        }

        /// <summary>
        /// On completion the last running interval is added to the accumulated time and setup is
        /// finished. The event is then removed from the token, the total is saved and the token is
        /// sent on.
        /// </summary>
        private void OnDelayCompleted(CalendarEvent calendarEvent)
        {
            ChangeoverSnapshot snapshot = (ChangeoverSnapshot)calendarEvent.Payload();
            TokenRunSpace2 token = snapshot.Operation();
            ObjectRunSpace resource = snapshot.FromElement();
            ChangeoverRunSpace changeover = snapshot.ResourceState();
            // For example, 0.4 accumulated, a StartTime of 12.0 and completion at 12.6 give an
            // elapsed time of 1.0.
            double elapsed = snapshot.ChangeoverTime() + (token.GetModelContext().CurrentHours() - snapshot.StartTime());
            changeover.FinishSetupOnEntity(resource);
            token.RemoveEvent(calendarEvent);
            SaveSetupTime(token, this.GetSaveSetupTimeProperty(), elapsed);
            PrimaryExit.Execute(token);
        }

        /// <summary>
        /// Resolves the state named by the SaveSetupTime property as a DateTime-typed state and
        /// writes the setup time into it. When the binding status is not zero, nothing is written
        /// and no error is raised here.
        /// </summary>
        private static void SaveSetupTime(Definitions.TokenRunSpace2 token, ConnectionArgument saveSetupTimeProperty, double setupTime)
        {
            VariableBinding binding = ElementResolver.ResolveStateOfType((ExecutionContext)token, saveSetupTimeProperty, ElementResolver.StateValueDataType.DateTime);
            if ((int)binding.GetStatus() == 0)
            {
                if (token.TraceFlag)
                    token.traceMethod(token, ScopeKind.Scope0, string.Format(ResourceStrings.TraceChangeoverStepSavingIncurredSetupTime(), (object)binding.QualifiedName((ExecutionContext)token)));
                // The value is assigned through StateAssignmentHelper, with a handle to the
                // property and the setup time as the expression value.
                StateAssignmentHelper.AssignStateVariable(token, new ElementHandle<ConnectionArgument>(saveSetupTimeProperty), binding, (ExpressionValue)setupTime);
            }
        }
    }
}
