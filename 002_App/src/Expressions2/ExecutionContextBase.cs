/*
 * Gives expression code a runtime context that binds a model entity, an object instance, a parent
 * component and an error handler, and exposes calendar, random-number, global-data and
 * run-information services as adapters. The calendar, random and execution-info adapters are
 * created lazily on first access and then cached; the global-data adapter is rebuilt on each
 * access. Most services reach the run through the parent component, so they need a non-null parent
 * that is a LogExpressions.ElementRunSpace. Derived classes supply
 * CreateExecutionContextWithCandidate for WithCandidate, and may override the two calendar hooks
 * to observe scheduling and wrap event execution.
 */
namespace Expressions2
{
    using GalteZa;
    using System;

    internal abstract class ExecutionContextBase : IExecutionContext
    {
        private Bindings.ObjectInstance objectInstance;
        private Calendars.ExecutionContext modelEntity;
        private Definitions.TokenRunSpace2 intelligentObject;
        private Storage.ObjectRunSpace parentComponent;
        private LogExpressions.ElementRunSpace foreignComponent;
        private IRuntimeEventHandler errorHandler;
        /// <summary>
        /// Starts at -1 and changes only through EnterScope, which sets it and restores the
        /// previous depth when disposed.
        /// </summary>
        private int scopeDepth = -1;
        private ExecutionInfo executionInfo;
        private CalendarAdapter calendar;
        private RandomAdapter random;
        protected abstract ExecutionContextBase CreateExecutionContextWithCandidate(ExecutionContextBase abstractExecutionContext, Storage.ObjectRunSpace candidate);

        protected ExecutionContextBase(Calendars.ExecutionContext pathExecutingFacAssy, Storage.ObjectRunSpace candidate, Bindings.ObjectInstance context, IRuntimeEventHandler errorHandler)
        {
            this.modelEntity = pathExecutingFacAssy;
            // The cast through object with as leaves intelligentObject null when the entity is not
            // a Definitions.TokenRunSpace2, so the second ReportError overload and
            // TraceInformation then pass a null entity.
            this.intelligentObject = (object) pathExecutingFacAssy as Definitions.TokenRunSpace2;
            this.objectInstance = context;
            this.parentComponent = candidate;
            this.errorHandler = errorHandler;
        }

        /// <summary>
        /// Copies the entity, intelligent object, instance, parent, error handler and calendar
        /// adapter, and stores newCandidate as the foreign component. Scope depth restarts at -1,
        /// and the random and execution-info adapters are built afresh on demand. The shared
        /// calendar adapter keeps the source context as its owner, so its scheduling hooks run on
        /// that context.
        /// </summary>
        protected ExecutionContextBase(ExecutionContextBase copy, Storage.ObjectRunSpace newCandidate)
        {
            this.modelEntity = copy.modelEntity;
            this.intelligentObject = copy.intelligentObject;
            this.objectInstance = copy.objectInstance;
            this.parentComponent = copy.parentComponent;
            this.errorHandler = copy.errorHandler;
            this.calendar = copy.calendar;
            this.foreignComponent = newCandidate;
        }

        /// <summary>
        /// Appends one labelled part for each bound item; an instance "A" and parent "P" give
        /// "Object: A Parent: P " with a trailing space. With nothing bound, it falls back to the
        /// default type-name text.
        /// </summary>
        public override string ToString()
        {
            string returnValue = string.Empty;
            if (this.objectInstance != null)
                returnValue += string.Format("Object: {0} ", (object) this.objectInstance.InstanceName);
            if (this.parentComponent != null)
                returnValue += string.Format("Parent: {0} ", (object) this.parentComponent.Name);
            if (this.foreignComponent != null)
                returnValue += string.Format("Foreign: {0} ", (object) this.foreignComponent.Name);
            if (returnValue.Length > 0)
                return returnValue;
            else
                return base.ToString();
        }

        public Bindings.ObjectInstance GetObjectInstance()
        {
            return this.objectInstance;
        }

        public Calendars.ExecutionContext GetModelEntity()
        {
            return this.modelEntity;
        }

        public Definitions.TokenRunSpace2 GetIntelligentObject()
        {
            return this.intelligentObject;
        }

        public Storage.ObjectRunSpace GetParentComponent()
        {
            return this.parentComponent;
        }

        public LogExpressions.ElementRunSpace GetForeignComponent()
        {
            return this.foreignComponent;
        }

        protected void SetForeignComponent(LogExpressions.ElementRunSpace y)
        {
            this.foreignComponent = y;
        }

        private IRuntimeEventHandler GetErrorHandler()
        {
            return this.errorHandler;
        }

        public int GetScopeDepth()
        {
            return this.scopeDepth;
        }

        /// <summary>
        /// Sets the depth to y until the returned object is disposed, then restores the depth seen
        /// at entry. Nested scopes must be disposed innermost first: from -1, EnterScope(2) then
        /// EnterScope(5) gives 5, disposing the inner scope gives 2, and disposing the outer gives
        /// -1.
        /// </summary>
        public System.IDisposable EnterScope(int y)
        {
            return new ExecutionDepthScope(this, y);
        }

        public IExecutionInformation ExecutionInformation
        {
            get
            {
                // Created once per context, so the error-reported flag persists across all later
                // reads.
                if (this.executionInfo == null)
                    this.executionInfo = new ExecutionInfo(this);
                return this.executionInfo;
            }
        }

        public bool HasReportedError()
        {
            // False until the execution info has been created and one of its ReportError overloads
            // has run.
            return this.executionInfo != null && this.executionInfo.IsErrorReported();
        }

        protected virtual void CalendarEventScheduled(Constraints.CalendarEvent e)
        {
        }

        /// <summary>
        /// A null result is allowed, because the using statement in CalendarAdapter.ExecuteEvent
        /// skips disposal of null.
        /// </summary>
        protected virtual System.IDisposable CalendarEventExecuting(Constraints.CalendarEvent e)
        {
            return null;
        }

        protected Constraints.Calendar GetEventList()
        {
            // Requires a parent component; without one, this dereferences null.
            return this.GetParentComponent().GetModelContext();
        }

        public GalteZa.ICalendar Calendar
        {
            get
            {
                // Bound to the event list seen on first access; later reads reuse the same
                // adapter.
                if (this.calendar == null)
                    this.calendar = new ExecutionContextBase.CalendarAdapter(this, this.GetEventList());
                return (GalteZa.ICalendar) this.calendar;
            }
        }

        public GalteZa.IRandom Random
        {
            get
            {
                if (this.random == null)
                    this.random = new RandomAdapter(((LogExpressions.ElementRunSpace) this.GetParentComponent()).GetRunContext().EventRegistry());
                return (GalteZa.IRandom) this.random;
            }
        }

        public GalteZa.IExecutionGlobalData ModelGlobalData
        {
            get
            {
                // Each read returns a new adapter, but every adapter writes to the same run's
                // globalVariables dictionary, so the data is shared.
                return (GalteZa.IExecutionGlobalData) new GlobalDataAdapter(((LogExpressions.ElementRunSpace) this.GetParentComponent()).GetRunContext());
            }
        }

        public GalteZa.IExecutionContext WithCandidate(GalteZa.IIntelligentObjectRuntimeData candidate)
        {
            // A candidate that is not Properties2.ElementRuntimeData becomes a null candidate
            // rather than an error.
            Properties2.ElementRuntimeData runtimeData = (object) candidate as Properties2.ElementRuntimeData;
            return this.CreateExecutionContextWithCandidate((ExecutionContextBase) this, runtimeData != null ? (Storage.ObjectRunSpace) runtimeData.GetRunSpace() : (Storage.ObjectRunSpace) null);
        }

        /// <summary>
        /// Does nothing without a parent. Otherwise it throws DorvetecCrossThreadException when called
        /// off the model's thread.
        /// </summary>
        internal void CheckThreadAffinity()
        {
            if (this.parentComponent != null)
                this.parentComponent.GetModelContext().EnsureAccess<GalteZa.DorvetecCrossThreadException>();
        }

        /// <summary>
        /// Saves the owner's depth when constructed and writes it back on Dispose; disposing twice
        /// restores the same saved value.
        /// </summary>
        private class ExecutionDepthScope : System.IDisposable
        {
            private readonly ExecutionContextBase owner;
            private readonly int previousDepth;

            public ExecutionDepthScope(ExecutionContextBase context, int y)
            {
                this.owner = context;
                this.previousDepth = this.owner.scopeDepth;
                this.owner.scopeDepth = y;
            }

            public void Dispose()
            {
                this.owner.scopeDepth = this.previousDepth;
            }
        }

        private class ExecutionInfo : GalteZa.IExecutionInformation
        {
            private readonly ExecutionContextBase owner;
            private bool errorReported;

            public ExecutionInfo(ExecutionContextBase context)
            {
                this.owner = context;
            }

            public bool IsErrorReported()
            {
                return this.errorReported;
            }

            public void SetErrorReported(bool y)
            {
                this.errorReported = y;
            }

            public void ReportError(string description)
            {
                this.SetErrorReported(true);
                // Sets the flag before calling the handler, so HasReportedError is true even if
                // the handler throws. The event time is the parent model context's current hours.
                this.owner.GetErrorHandler().runtimeErrorHandler(this.owner.GetParentComponent().GetModelContext().CurrentHours(), this.owner.GetModelEntity(), this.owner.GetObjectInstance(), (Properties2.PropertyInstance) null, description, (LogExpressions.ElementRunSpace) null);
            }

            public void ReportError(GalteZa.IPropertyReader errantProperty, string description)
            {
                this.SetErrorReported(true);
                // Passes the intelligent object rather than the model entity, and passes the
                // property only when it is a Properties2.PropertyInstance; otherwise null goes to
                // the handler.
                this.owner.GetErrorHandler().runtimeErrorHandler(this.owner.GetParentComponent().GetModelContext().CurrentHours(), (Calendars.ExecutionContext) this.owner.GetIntelligentObject(), this.owner.GetObjectInstance(), (object) errantProperty as Properties2.PropertyInstance, description, (LogExpressions.ElementRunSpace) null);
            }

            public void TraceInformation(string message)
            {
                // When tracing is off, it returns before reading the time, so the parent component
                // is not touched.
                if (!this.owner.GetErrorHandler().TraceFlag)
                    return;
                this.owner.GetErrorHandler().traceMethod(this.owner.GetParentComponent().GetModelContext().CurrentHours(), (Definitions.TokenRunSpace2) this.owner.GetIntelligentObject(), Localization.ScopeKind.Scope0, message);
            }

            public string ProjectName
            {
                get
                {
                    return ((LogExpressions.ElementRunSpace) this.owner.GetParentComponent()).GetRunContext().ProjectName();
                }
            }

            public string ProjectFolder
            {
                get
                {
                    return ((LogExpressions.ElementRunSpace) this.owner.GetParentComponent()).GetRunContext().ProjectFolder();
                }
            }

            public string ModelName
            {
                get
                {
                    return ((LogExpressions.ElementRunSpace) this.owner.GetParentComponent()).GetRunContext().ModelName();
                }
            }

            public string ExperimentName
            {
                get
                {
                    return ((LogExpressions.ElementRunSpace) this.owner.GetParentComponent()).GetRunContext().ExperimentName();
                }
            }

            public string ScenarioName
            {
                get
                {
                    return ((LogExpressions.ElementRunSpace) this.owner.GetParentComponent()).GetRunContext().ScenarioName();
                }
            }

            public int ReplicationNumber
            {
                get
                {
                    return ((LogExpressions.ElementRunSpace) this.owner.GetParentComponent()).GetRunContext().ReplicationNumber();
                }
            }

            public Guid ResultSetId
            {
                get
                {
                    return ((LogExpressions.ElementRunSpace) this.owner.GetParentComponent()).GetRunContext().ResultSetId();
                }
            }

            public DateTime ResultSetTimeStampUtc
            {
                get
                {
                    return ((LogExpressions.ElementRunSpace) this.owner.GetParentComponent()).GetRunContext().ResultSetTimeStampUtc();
                }
            }

            public void NotifyTextFileWritten(string logicalFileLocation, string physicalFileLocation)
            {
                // Identical paths record nothing; otherwise the logical path maps to the physical
                // one, and a later write for the same logical path replaces the earlier entry. A
                // null logical path throws.
                if (logicalFileLocation.Equals(physicalFileLocation))
                    return;
                ((LogExpressions.ElementRunSpace) this.owner.GetParentComponent()).GetRunContext().StringProperties()[logicalFileLocation] = physicalFileLocation;
            }

            public string GetDisplayUnitLabel(DorvetecUnitType internalTypeUnit)
            {
                // Maps the internal enum to the run's unit type and asks the run for its display
                // label.
                return ((LogExpressions.ElementRunSpace) this.owner.GetParentComponent()).GetRunContext().GetDisplayUnitName(Support.UnitTypeMapper.ToUnitType(internalTypeUnit));
            }

            public double ConvertToDisplayUnits(double internalValue, DorvetecUnitType internalTypeUnit)
            {
                // Maps the unit the same way as GetDisplayUnitLabel, then scales the value into
                // the run's display units.
                return ((LogExpressions.ElementRunSpace) this.owner.GetParentComponent()).GetRunContext().ScaleToDisplayUnits(internalValue, Support.UnitTypeMapper.ToUnitType(internalTypeUnit));
            }
        }

        private class CalendarScheduleResult : GalteZa.ICalendarScheduleResult
        {
            private readonly bool wasScheduled;

            public CalendarScheduleResult(bool y)
            {
                this.wasScheduled = y;
            }

            public bool WasScheduled
            {
                get
                {
                    return this.wasScheduled;
                }
            }
        }

        /// <summary>
        /// Wraps the simulator calendar so that scheduled callbacks run through ExecuteEvent, and
        /// reports each scheduled event to the owning context.
        /// </summary>
        private class CalendarAdapter : GalteZa.ICalendar
        {
            private readonly ExecutionContextBase owner;
            private readonly Constraints.Calendar simulator;

            public CalendarAdapter(ExecutionContextBase context, Constraints.Calendar simulator)
            {
                this.owner = context;
                this.simulator = simulator;
            }

            private void ExecuteEvent(Constraints.CalendarEvent e)
            {
                // The hook's disposable encloses the callback, so it is disposed even if the
                // callback throws. A payload that is not a CalendarEventInvoker runs nothing.
                using (this.owner?.CalendarEventExecuting(e))
                {
                    (e.Payload() as CalendarAdapter.CalendarEventInvoker)?.Invoke();
                }
            }

            public double TimeNow
            {
                get
                {
                    // Throws DorvetecCrossThreadException when read from a thread without access
                    // to the simulator.
                    this.simulator.EnsureAccess<GalteZa.DorvetecCrossThreadException>();
                    return this.simulator.CurrentHours();
                }
            }

            public void ScheduleEvent(double time, object state, CalendarEventHandler callback)
            {
                this.simulator.EnsureAccess<GalteZa.DorvetecCrossThreadException>();
                // Times before now are rejected. With now at 5.0, a time of 4.0 throws, 5.0 joins
                // the ready queue, and 7.5 goes to the future schedule.
                if (time < this.TimeNow)
                    throw new ArgumentException("Time must be greater than or equal to the Calendar's TimeNow");
                // The event comes from the simulator's pool; the time is stored as its priority,
                // and callback and state travel in the invoker payload.
                Constraints.CalendarEvent calendarEvent = this.simulator.Pool().Rent();
                calendarEvent.SetCallback(new Constraints.TableRowHandler(this.ExecuteEvent));
                calendarEvent.SetPayload((object) new CalendarAdapter.CalendarEventInvoker(callback, state));
                calendarEvent.SetPriority(time);
                if (time == this.TimeNow)
                    this.simulator.EnqueueReady(calendarEvent);
                else
                    this.simulator.Schedule(calendarEvent);
                // The owner hook runs only after the event is queued, so an override sees an event
                // that is already scheduled.
                if (this.owner == null)
                    return;
                this.owner.CalendarEventScheduled(calendarEvent);
            }

            public ICalendarScheduleResult ScheduleCurrentEvent(object state, CalendarEventHandler callback)
            {
                ScheduleState scheduleState = new ScheduleState();
                scheduleState.owner = this;
                scheduleState.state = state;
                scheduleState.handler = callback;
                // On the model thread, the event is scheduled at once for the current time and
                // reported as scheduled. From any other thread, the work is handed to TryDefer,
                // and the result only tells whether the simulator accepted the deferral.
                if (this.simulator.CanAccessFromCurrentThread())
                {
                    this.ScheduleEvent(this.simulator.CurrentHours(), scheduleState.state, scheduleState.handler);
                    return new ExecutionContextBase.CalendarScheduleResult(true);
                }
                else
                {
                    return new ExecutionContextBase.CalendarScheduleResult(this.simulator.TryDefer(new Action(scheduleState.ScheduleDeferredEvent)));
                }
            }

            private class CalendarEventInvoker
            {
                private readonly CalendarEventHandler callback;
                private readonly object state;

                public CalendarEventInvoker(CalendarEventHandler y, object z)
                {
                    this.callback = y;
                    this.state = z;
                }

                public void Invoke()
                {
                    // A null callback is skipped, so scheduling with no handler is harmless.
                    if (this.callback == null)
                        return;
                    this.callback(this.state);
                }
            }

            /// <summary>
            /// Captures the adapter, state and handler for a deferred call. The event time is read
            /// when the deferred action runs, not when it was requested.
            /// </summary>
            private sealed class ScheduleState
            {
                public CalendarAdapter owner;
                public object state;
                public CalendarEventHandler handler;

                internal void ScheduleDeferredEvent()
                {
                    owner.ScheduleEvent(owner.simulator.CurrentHours(),
                                        state,
                                        handler);
                }
            }
        }

        private class RandomAdapter : GalteZa.IRandom
        {
            private readonly Routing.RecordTable table;

            public RandomAdapter(Routing.RecordTable y)
            {
                this.table = y;
            }

            /// <summary>
            /// Looks up the stream by id on every call; each call draws the next sample from that
            /// stream.
            /// </summary>
            public double GetRandomSample(int streamId)
            {
                return this.table.GetStream(streamId).NextSample();
            }
        }

        private class GlobalDataAdapter : GalteZa.IExecutionGlobalData
        {
            private readonly App.Experiments.ModelRun modelRun;

            public GlobalDataAdapter(App.Experiments.ModelRun y)
            {
                this.modelRun = y;
            }

            public object GetData(string key)
            {
                object obj = (object) null;
                // A missing key returns null, the same as a key stored with a null value.
                if (this.modelRun.globalVariables.TryGetValue(key, out obj))
                    return obj;
                else
                    return (object) null;
            }

            public void SetData(string key, object value)
            {
                // Adds the key or overwrites its existing value.
                this.modelRun.globalVariables[key] = value;
            }
        }
    }
}
