/*
 * Holds a reservation on a release node for a limited time and cancels it when a rented calendar
 * event fires, or when a PopulationAgent hold node raises its initialized event. Initialize
 * schedules the event at the release node's current hours plus the hold duration, schedules it to
 * run now when the duration is not above double.Epsilon, and schedules no event at all for a
 * positively infinite duration. Reset unschedules the event and returns it to the run's event
 * pool, removes the agent handler and clears the references, so the pool can reuse the object.
 */
using System;
using App.Experiments;
using Constraints;
using PropertyGrid;
using Storage;
using Textures;
namespace Routing
{
    class TimedHold
    {
        private readonly ModelRun modelRun;
        private ObjectRunSpace holdNode;
        private ObjectRunSpace releaseNode;
        private ListReference2 timeUnit;
        private double startTime;
        private double holdDuration;
        private CalendarEvent calendarEvent;
        private readonly TableRowHandler expiredCallback;
        /// <summary>
        /// Both delegates are created once in the constructor, so the same instances can be
        /// attached and later detached on each rental.
        /// </summary>
        private readonly EventHandler initializedHandler;
        private TimedHold nextInPool;
        public TimedHold(ModelRun y)
        {
            modelRun = y;
            expiredCallback = OnHoldExpired;
            initializedHandler = OnHoldNodeInitialized;
        }
        internal void Initialize(ObjectRunSpace y, ObjectRunSpace z, ListReference2 aa, double ab, double ac)
        {
            SetHoldNode(y);

            if (GetHoldNode() is PopulationAgent agent)
            {
                agent.AddInitializedHandler(initializedHandler);
            }
            SetReleaseNode(z);
            SetTimeUnit(aa);
            SetStartTime(ab);
            SetHoldDuration(ac);
            if (!double.IsPositiveInfinity(GetHoldDuration()))
            {
                calendarEvent = modelRun.GetEventPool().Rent();
                calendarEvent.SetCallback(expiredCallback);
                // Zero and values at or below double.Epsilon take the immediate path. Otherwise
                // the duration is added directly to the current hours, so it must already be in
                // hours; for example, at 10 hours a 2-hour hold fires at 12.
                if (GetHoldDuration() > double.Epsilon)
                {
                    calendarEvent.SetPriority(GetReleaseNode().GetModelContext().CurrentHours() + GetHoldDuration());
                    modelRun.Clock().Schedule(calendarEvent);
                }
                else
                {
                    modelRun.Clock().ScheduleNormalNow(calendarEvent);
                }
            }
        }
        public ObjectRunSpace GetHoldNode() => holdNode;
        private void SetHoldNode(ObjectRunSpace y) => holdNode = y;
        public ObjectRunSpace GetReleaseNode() => releaseNode;
        private void SetReleaseNode(ObjectRunSpace y) => releaseNode = y;
        public ListReference2 GetTimeUnit() => timeUnit;
        private void SetTimeUnit(ListReference2 y) => timeUnit = y;
        public double GetStartTime() => startTime;
        public void SetStartTime(double y) => startTime = y;
        public double GetHoldDuration() => holdDuration;
        private void SetHoldDuration(double y) => holdDuration = y;
        private void OnHoldExpired(CalendarEvent y)
        {
            // The field is cleared before cancelling, so a later Reset does not unschedule or
            // return an event that has already fired.
            calendarEvent = null;
            GetReleaseNode().ResourceState().CancelReservation(this, true, true, false);
        }
        private void OnHoldNodeInitialized(object y, EventArgs z)
        {
            // Cancels the same reservation as expiry, keyed by this hold, with the same flags.
            GetReleaseNode().ResourceState().CancelReservation(this, true, true, false);
        }
        public TimedHold GetNextInPool() => nextInPool;
        public void SetNextInPool(TimedHold y) => nextInPool = y;
        internal void Reset()
        {
            if (calendarEvent != null)
            {
                modelRun.Clock().Unschedule(calendarEvent);
                modelRun.GetEventPool().Return(calendarEvent);
                calendarEvent = null;
            }

            if (GetHoldNode() is PopulationAgent agent)
            {
                agent.RemoveInitializedHandler(initializedHandler);
            }
            SetHoldNode(null);
            SetReleaseNode(null);
            SetTimeUnit(ListReference2.Empty);
            SetNextInPool(null);
        }
    }
}
