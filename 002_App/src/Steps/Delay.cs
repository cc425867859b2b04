/*
 * Holds a token for a computed time before it moves on. DelayStepDefinition declares the step's
 * properties and defaults and creates DelayStep instances. DelayStep.Execute works out both a
 * delay length and an absolute completion time, from either a duration or an end time, and scales
 * them by a multiplier. It then either sends the token straight on or rents a calendar event that
 * carries the token and resumes it through the primary exit. Three delegates cached at
 * construction are attached to every such event, so the scheduler can re-evaluate the multiplier
 * and trace suspensions and resumptions.
 */
using System;
using AllocationModel;
using Bindings;
using Constraints;
using DataTable2;
using Hosting;
using Localization;
using Properties;
using Properties2;
using Resources2;
using Storage;
using UnitProperties;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Definitions;
using LogExpressions;
using ModelElements;
using Tables;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Steps
{
    [StepCategory("Common Steps")]
    class DelayStepDefinition : Definitions.SingletonStepDefinition<DelayStepDefinition>
    {
        /// <summary>
        /// No extra exit tuple is passed to the base, unlike the steps here that add a Failed exit.
        /// </summary>
        public DelayStepDefinition(ServiceContainer context) : base("Delay", context, null)
        {
            this.SetDescription(ResourceStrings.StepDescriptionDelay());

            // DelayType defaults to ByDuration and is the switch property for the two time
            // expressions below.
            EnumProperty merged = new EnumProperty("DelayType", typeof(DelayType));
            merged.DisplayName = ResourceStrings.DelayDelayTypeDisplayName();
            merged.Description = ResourceStrings.DelayDelayTypeDescription();
            merged.CategoryName = ResourceStrings.CategoryName_BasicLogic;
            merged.DefaultString = DelayType.ByDuration.ToString();

            // DelayTime is in time units, defaults to 0.0 and is tied to DelayType with switch
            // value 0, while DelayEndTime uses switch value 1.
            ExpressionProperty typex = new ExpressionProperty("DelayTime");
            typex.DisplayName = ResourceStrings.DelayDelayTimeDisplayName();
            typex.Description = ResourceStrings.DelayDelayTimeDescription();
            typex.CategoryName = ResourceStrings.CategoryName_BasicLogic;
            typex.SetUnitType(NumericProperty.NumericPropertyUnitType.Time);
            typex.DefaultString = "0.0";
            ((PropertyDefinition)typex).SwitchProperty = merged;
            ((PropertyDefinition)typex).SetSwitchValue(0);

            // DelayEndTime is also in time units; its default is the expression text Run.TimeNow.
            ExpressionProperty typey = new ExpressionProperty("DelayEndTime");
            typey.DisplayName = ResourceStrings.DelayDelayEndTimeDisplayName();
            typey.Description = ResourceStrings.DelayDelayEndTimeDescription();
            typey.CategoryName = ResourceStrings.CategoryName_BasicLogic;
            typey.SetUnitType(NumericProperty.NumericPropertyUnitType.Time);
            typey.DefaultString = "Run.TimeNow";
            ((PropertyDefinition)typey).SwitchProperty = merged;
            ((PropertyDefinition)typey).SetSwitchValue(1);

            // The multiplier defaults to 1.0, the one value at which Execute leaves the delay and
            // completion time as first computed.
            ExpressionProperty typez = new ExpressionProperty("DelayMultiplier");
            typez.DisplayName = ResourceStrings.DelayDelayMultiplierDisplayName();
            typez.Description = ResourceStrings.DelayDelayMultiplierDescription();
            typez.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
            typez.DefaultString = "1.0";

            // Interruptible defaults to False; Execute resolves it per token and passes it to
            // SetPaused before the event is queued.
            BooleanPropertyDefinition typeA = new BooleanPropertyDefinition("Interruptible");
            typeA.DisplayName = ResourceStrings.DelayInterruptibleDisplayName();
            typeA.Description = ResourceStrings.DelayInterruptibleDescription();
            typeA.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
            typeA.DefaultString = "False";

            GetRootPropertyGroup().Add(merged);
            GetRootPropertyGroup().Add(typex);
            GetRootPropertyGroup().Add(typey);
            GetRootPropertyGroup().Add(typez);
            GetRootPropertyGroup().Add(typeA);
        }

        public override ObjectInstance CreateInstance(string name)
        {
            // Each call returns a new DelayStep sharing this definition's context.
            return new DelayStep(name, this.Context);
        }
    }

    class DelayStep : Definitions.SeededDefinitionBase<DelayStepDefinition>
    {
        public DelayStep(string name, ServiceContainer context)
            : base(name, context)
        {
            // Converting a method group to a delegate allocates a new delegate object. Building
            // these three once per step lets every scheduled event share the same instances
            // instead of allocating on each Execute.
            this.delayTimeFunction = GetDelayMultiplierForState;
            this.cleanDelayingAction = TraceSuspendingDelay;
            this.startDelayingAction = TraceResumingDelay;
        }

        private EnumGridProperty pDelayType;
        private NumericExpression pDelayTime;
        private NumericExpression pDelayEndTime;
        private NumericExpression pDelayMultiplier;
        private BoolExpression pInterruptible;
        /// <summary>
        /// Maps an event back to the current multiplier for its token; handed to each event inside
        /// its DelayFactor.
        /// </summary>
        private readonly Func<CalendarEvent, double> delayTimeFunction;
        /// <summary>
        /// cleanDelayingAction holds TraceSuspendingDelay and becomes each event's pause callback;
        /// startDelayingAction holds TraceResumingDelay and becomes its resume callback.
        /// </summary>
        private readonly TableRowHandler cleanDelayingAction;
        private readonly TableRowHandler startDelayingAction;

        protected override void BindToPropertyInstances()
        {
            this.SetDelayType(propertyGroup.Find((PropertyInstance y) => y.Name == "DelayType", FactoryFlag.Flag0) as EnumGridProperty);
            this.SetDelayTime(propertyGroup.Find((PropertyInstance y) => y.Name == "DelayTime", FactoryFlag.Flag0) as NumericExpression);
            this.SetDelayEndTime(propertyGroup.Find((PropertyInstance y) => y.Name == "DelayEndTime", FactoryFlag.Flag0) as NumericExpression);
            this.SetDelayMultiplier(propertyGroup.Find((PropertyInstance y) => y.Name == "DelayMultiplier", FactoryFlag.Flag0) as NumericExpression);
            this.SetInterruptible(propertyGroup.Find((PropertyInstance y) => y.Name == "Interruptible", FactoryFlag.Flag0) as BoolExpression);
            base.BindToPropertyInstances();
        }

        public EnumGridProperty GetDelayType()
        {
            return pDelayType;
        }

        private void SetDelayType(EnumGridProperty value)
        {
            pDelayType = value;
        }

        public NumericExpression GetDelayTime()
        {
            return pDelayTime;
        }

        private void SetDelayTime(NumericExpression value)
        {
            pDelayTime = value;
        }

        public NumericExpression GetDelayEndTime()
        {
            return pDelayEndTime;
        }

        private void SetDelayEndTime(NumericExpression value)
        {
            pDelayEndTime = value;
        }

        public NumericExpression GetDelayMultiplier()
        {
            return pDelayMultiplier;
        }

        private void SetDelayMultiplier(NumericExpression value)
        {
            pDelayMultiplier = value;
        }

        public BoolExpression GetInterruptible()
        {
            return pInterruptible;
        }

        private void SetInterruptible(BoolExpression value)
        {
            pInterruptible = value;
        }

        /// <summary>
        /// This is true for every DelayStep regardless of the Interruptible property, whose value
        /// Execute uses separately.
        /// </summary>
        public override bool IsInterruptible
        {
            get
            {
                return true;
            }
        }

        public override void Execute(Definitions.TokenRunSpace2 token)
        {
            double delay;
            double completionTime;
            // Every switch branch assigns both delay and completionTime, so the code after the
            // switch can read them.
            DelayType delayType = (DelayType)this.GetDelayType().GetEnumValue(token, token.ParentRunSpace);
            switch (delayType)
            {
                case DelayType.ByDuration:
                    delay = (double)this.GetDelayTime().Evaluate(token, token.ParentRunSpace);
                    // A negative duration is reported with its value scaled to display time units,
                    // the unit name and the property's hierarchical name; completion time is still
                    // worked out from it afterwards.
                    if (delay < 0)
                    {
                        ErrorReporter.ReportErrorInContext(token, string.Format(ResourceStrings.ErrorNegativeValueException(), ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(delay, UnitType.Time), ((ElementRunSpace)token).GetRunContext().GetDisplayUnitName(UnitType.Time) + " ", this.GetDelayTime().GetHierarchicalName()));
                    }

                    completionTime = token.GetModelContext().CurrentHours() + delay;
                    break;

                case DelayType.ByEndTime:
                    // For an end time, completion is the end time itself and delay is clamped at
                    // zero: at time 5, an end of 8 gives a delay of 3, while an end of 3 gives a
                    // delay of 0.
                    completionTime = (double)this.GetDelayEndTime().Evaluate(token, token.ParentRunSpace);
                    delay = System.Math.Max(completionTime - token.GetModelContext().CurrentHours(), 0);
                    break;

                default:
                    // An unknown delay type yields NaN for both values. NaN fails the delay > 0
                    // test below, so such a token leaves by the primary exit at once.
                    delay = double.NaN;
                    completionTime = double.NaN;
                    break;
            }

            double multiplier = this.EvaluateDelayMultiplier(token);
            // Only a multiplier other than 1 changes the values, and completion is then rebuilt
            // from the current time: a delay of 2 with multiplier 1.5 at time 10 becomes 3,
            // finishing at 13. In the end-time case this replaces the given end time with now plus
            // the scaled delay.
            if (multiplier != 1)
            {
                delay *= multiplier;
                completionTime = token.GetModelContext().CurrentHours() + delay;
            }

            // Only a strictly positive delay holds the token; zero, negative and NaN delays go to
            // the else branch.
            if (delay > 0)
            {
                // Create a state object that will be scheduled for later execution.
                CalendarEvent state = ((ElementRunSpace)token).GetRunContext().GetEventPool().Rent();

                // The event is ordered by completion time and carries the token as its payload. It
                // calls the primary exit's resume handler when it fires. Its delay scale keeps the
                // multiplier together with the delegate that re-evaluates it for this event.
                state.SetPriority(completionTime);
                state.SetPayload(token);
                state.SetCallback(PrimaryExit.CreateResumeHandler());
                state.SetDelayScale(new DelayFactor(multiplier, this.delayTimeFunction));
                state.SetPauseCallback(this.cleanDelayingAction);
                state.SetResumeCallback(this.startDelayingAction);

                // The token is given the resolved Interruptible value and the event before the
                // event is scheduled.
                token.SetPaused(this.GetInterruptible().ResolveBooleanValue(token, token.ParentRunSpace));
                token.AddEvent(state);
                // double.Epsilon is the smallest positive double, so with delay already above zero
                // the else branch runs only when delay equals exactly double.Epsilon. That event
                // goes through ScheduleNormalNow instead of being scheduled at its completion
                // time.
                if (delay > double.Epsilon)
                {
                    if (token.TraceFlag)
                    {
                        string message = ResourceStrings.TraceDelayStepDelaying();

                        // The format arguments are, in order: the scaled delay, the scaled
                        // completion time, the unit name and the event's delay factor.
                        message = string.Format(message, ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(delay, UnitType.Time), ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(state.Priority(), UnitType.Time), ((ElementRunSpace)token).GetRunContext().GetDisplayUnitName(UnitType.Time), state.DelayScale().Factor());
                        token.traceMethod(token, ScopeKind.Scope0, message);
                    }

                    token.GetModelContext().Schedule(state);
                }
                else
                {
                    if (token.TraceFlag)
                    {
                        string message = string.Format(ResourceStrings.TraceDelayStepDelayingEpsilon(), ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(token.GetModelContext().CurrentHours(), UnitType.Time), ((ElementRunSpace)token).GetRunContext().GetDisplayUnitName(UnitType.Time));
                        token.traceMethod(token, ScopeKind.Scope0, message);
                    }

                    token.GetModelContext().ScheduleNormalNow(state);
                }
            }
            else
            {
                // The token leaves within this same call, with no event rented or scheduled.
                if (token.TraceFlag)
                {
                    string message = string.Format(ResourceStrings.TraceDelayStepSkippingDelay(), ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(delay, UnitType.Time), ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(token.GetModelContext().CurrentHours(), UnitType.Time), ((ElementRunSpace)token).GetRunContext().GetDisplayUnitName(UnitType.Time));
                    token.traceMethod(token, ScopeKind.Scope0, message);
                }

                PrimaryExit.Execute(token, false);
            }
        }

        /// <summary>
        /// Serves static routing: when the step delays by duration and the stored DelayTime is
        /// exactly 0, tokens are reported as always leaving by the primary route.
        /// </summary>
        protected internal override Tables.ModelStep.StaticExitRouting GetStaticExitRoutingFor(ObjectRunSpace exitLink)
        {
            try
            {
                // If this step is delay by duration and there is no delay then we know that tokens will 
                // exit via exit link 1 always
                if ((DelayType)this.GetDelayType().GetEnumValue(null, exitLink) == DelayType.ByDuration && this.GetDelayTime().GetStoredDouble() == 0)
                {
                    return ModelStep.StaticExitRouting.Primary2;
                }
            }
            catch
            {
            }

            return base.GetStaticExitRoutingFor(exitLink);
        }

        /// <summary>
        /// Returns NaN when the event's payload is not a TokenRunSpace2. Otherwise it returns the
        /// multiplier evaluated for that token at the moment of the call.
        /// </summary>
        private double GetDelayMultiplierForState(CalendarEvent state)
        {
            TokenRunSpace2 token = state.Payload() as TokenRunSpace2;
            if (token != null)
            {
                return this.EvaluateDelayMultiplier(token);
            }
            return double.NaN;
        }

        private double EvaluateDelayMultiplier(Definitions.TokenRunSpace2 token)
        {
            // A negative multiplier is reported, with an empty unit string, and the value is still
            // returned unchanged to the caller.
            double multiplier = (double)this.GetDelayMultiplier().Evaluate(token, token.ParentRunSpace);
            if (multiplier < 0)
            {
                ErrorReporter.ReportErrorInContext(token, string.Format(ResourceStrings.ErrorNegativeValueException(), multiplier, string.Empty, this.GetDelayMultiplier().GetHierarchicalName()));
            }

            return multiplier;
        }

        /// <summary>
        /// This is the pause callback for delay events; it traces the completion time the suspended
        /// event was due at, scaled to display units.
        /// </summary>
        private void TraceSuspendingDelay(CalendarEvent state)
        {
            TokenRunSpace2 token = state.Payload() as TokenRunSpace2;
            if (token != null && token.TraceFlag)
            {
                string message = string.Format(ResourceStrings.TraceDelayStepSuspendingDelay(), ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(state.Priority(), UnitType.Time), ((ElementRunSpace)token).GetRunContext().GetDisplayUnitName(UnitType.Time));
                token.traceMethod(token, ScopeKind.Scope0, message);
            }
        }

        private void TraceResumingDelay(CalendarEvent state)
        {
            TokenRunSpace2 token = state.Payload() as TokenRunSpace2;
            if (token != null && token.TraceFlag)
            {
                string message = ResourceStrings.TraceDelayStepResumingDelay();
                // Remaining time is the event's completion time minus the current time: due at 13
                // and now 11 gives 2. It is shown with the completion time, the unit name and the
                // event's delay factor.
                message = string.Format(message, ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(state.Priority() - token.GetModelContext().CurrentHours(), UnitType.Time), ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(state.Priority(), UnitType.Time), ((ElementRunSpace)token).GetRunContext().GetDisplayUnitName(UnitType.Time), state.DelayScale().Factor());
                token.traceMethod(token, ScopeKind.Scope0, message);
            }
        }
    }
}
