/*
 * Lets callers watch a named event in two ways: plain delegate handlers kept in one multicast
 * field, and pooled ScheduledEvent subscriptions taken from the scheduled-event pool of the run
 * space's run context. Raising runs the delegate handlers first, then fires every subscription,
 * then hands each one that reports itself inactive back to the pool. Subscriptions also go back to
 * the pool when unsubscribed singly or by execution context, while Reset only empties the list and
 * drops the handlers. The subscription list is created on the first Subscribe, so every other
 * method treats a null list as empty.
 */
using System;
using System.Collections.Generic;
using GalteZa;
using System.Threading;

namespace PeriodicStatistics
{
	class EventSource : IEvent
	{
		/// <summary>
		/// Supplies the definition whose Name this source reports, under both Name and IEvent.Name.
		/// </summary>
		readonly EventDefinitionBinding definitionBinding;
		readonly LogExpressions.ElementRunSpace runSpace;
		/// <summary>
		/// Null until the first Subscribe; every reader checks for null before use.
		/// </summary>
		System.Collections.Generic.List<ScheduledEvent> scheduledEvents;
		/// <summary>
		/// Multicast handler list, changed only through AddHandler, RemoveHandler and Reset.
		/// </summary>
		System.EventHandler<ScheduledEventArgs> eventFired;

		public EventSource(EventDefinitionBinding definitionBinding, LogExpressions.ElementRunSpace runSpace)
		{
			this.definitionBinding = definitionBinding;
			this.runSpace = runSpace;
		}

		public LogExpressions.ElementRunSpace GetRunSpace()
		{
			return runSpace;
		}

		public virtual string Name => definitionBinding.Definition.Name;

		/// <summary>
		/// Prefixes the run space's hierarchical name unless there is no run space or it is the
		/// root; for example a run space named "Line1.Buffer" and event name "Full" gives
		/// "Line1.Buffer.Full".
		/// </summary>
		public virtual string GetHierarchicalName()
		{
			if ((GetRunSpace() == null) || GetRunSpace().IsRoot())
				return Name;

			return $"{GetRunSpace().HierarchicalName}.{Name}";
		}

		public ScheduledEvent Subscribe(Calendars.ExecutionContext info, EventHandler<ScheduledEventArgs> EventFired, bool RemovesAfterFiringEndOfRun = true)
		{
			// Simplest form: no condition expression, no condition entity, an empty clock-time
			// reference and -1 hours.
			return Subscribe(info, AllocationModel.ElementHandle<Storage.NumericExpression>.Empty, null, Descriptors.ItemReference.Empty, -1, EventFired, RemovesAfterFiringEndOfRun);
		}

		public ScheduledEvent Subscribe(Calendars.ExecutionContext info, AllocationModel.ElementHandle<Storage.NumericExpression> eventConditionPropertyInstance, Descriptors.ItemReference howClockTimesWillBeSpecified, int hours, EventHandler<ScheduledEventArgs> EventFired, bool RemovesAfterFiringEndOfRun = true)
		{
			// Uses the execution context's ParentObjectRunSpace as the condition entity.
			return Subscribe(info, eventConditionPropertyInstance, info.ParentObjectRunSpace, howClockTimesWillBeSpecified, hours, EventFired, RemovesAfterFiringEndOfRun);
		}

		public ScheduledEvent Subscribe(Calendars.ExecutionContext info, AllocationModel.ElementHandle<Storage.NumericExpression> eventConditionPropertyInstance, Storage.ObjectRunSpace ConditionPropertyEntity, Descriptors.ItemReference howClockTimesWillBeSpecified, int hours, EventHandler<ScheduledEventArgs> EventFired, bool RemovesAfterFiringEndOfRun = true)
		{
			// Needs a run space with a run context, because the pooled instance is obtained
			// through it; the instance is both kept in this list and returned to the caller, who
			// passes it back to Unsubscribe.
			if (scheduledEvents == null)
				scheduledEvents = new System.Collections.Generic.List<ScheduledEvent>();
			ScheduledEvent PyInstance = GetRunSpace().GetRunContext().GetScheduledEventPool().Acquire(info, this, eventConditionPropertyInstance, ConditionPropertyEntity, howClockTimesWillBeSpecified, hours, EventFired, RemovesAfterFiringEndOfRun);
			scheduledEvents.Add(PyInstance);
			return PyInstance;
		}

		public void Unsubscribe(ScheduledEvent item)
		{
			if (scheduledEvents == null)
				return;

			// Remove function will return true if it was contained in the collection or false if it was not
			scheduledEvents.Remove(item);
			// The item is handed back to the pool whether or not Remove found it in this list.
			GetRunSpace().GetRunContext().GetScheduledEventPool().Release(item);
		}

		public void UnsubscribeFor(Calendars.ExecutionContext info)
		{
			if (scheduledEvents == null)
				return;

			for (int i = 0; i < scheduledEvents.Count; i++)
			{
				var item = scheduledEvents[i];
				// Compares the subscription's run space with the given context using ==; only the
				// first match is removed and released, then the method returns.
				if (item.GetRunSpace() == info)
				{
					scheduledEvents.RemoveAt(i);
					GetRunSpace().GetRunContext().GetScheduledEventPool().Release(item);
					return;
				}
			}
		}

		public void UnsubscribeAllFor(Calendars.ExecutionContext info)
		{
			if (scheduledEvents == null)
				return;

			// The index advances only when nothing was removed, because RemoveAt shifts the next
			// item into slot i; with matches at 0 and 1, both are removed while i stays 0.
			for (var i=0 ; i < scheduledEvents.Count ;)
			{
				var item = scheduledEvents[i];
				if (item.GetRunSpace() == info)
				{
					scheduledEvents.RemoveAt(i);
					GetRunSpace().GetRunContext().GetScheduledEventPool().Release(item);
				}
				else
				{
					++i;
				}
			}
		}

		public void Raise()
		{
			// Each Raise overload funnels into RaiseCore, passing null for missing entities and -1
			// for an unknown occurrence time.
			RaiseCore(null, null, null, null, -1);
		}

		public void Raise(Storage.ObjectRunSpace ConditionPropertyEntity)
		{
			RaiseCore(ConditionPropertyEntity, null, null, null, -1);
		}

		public void Raise(Storage.ObjectRunSpace ConditionPropertyEntity, Tables.BoundTable Execution, Storage.ObjectRunSpace PrincipalEntity, int EventOccurrenceTime)
		{
			RaiseCore(ConditionPropertyEntity, null, Execution, PrincipalEntity, EventOccurrenceTime);
		}

		public void Raise(Storage.ObjectRunSpace ConditionPropertyEntity, Storage.ObjectRunSpace PrincipalEntity)
		{
			RaiseCore(ConditionPropertyEntity, PrincipalEntity, null, null, -1);
		}

		void RaiseCore(Storage.ObjectRunSpace ConditionPropertyEntity, Storage.ObjectRunSpace PrincipalEntity, Tables.BoundTable Execution, Storage.ObjectRunSpace ConditionPropertyEntuty, int eventOccurrenceTime)
		{
			// Delegate handlers run before any scheduled subscription fires.
			if (eventFired != null)
				eventFired(this, new ScheduledEventArgs(this, null, ConditionPropertyEntity, PrincipalEntity, Execution, ConditionPropertyEntuty, eventOccurrenceTime));

			if (scheduledEvents != null)
			{
				for (var i = 0; i < scheduledEvents.Count; i++)
				{
					scheduledEvents[i].Fire(ConditionPropertyEntity, PrincipalEntity, Execution, ConditionPropertyEntuty, eventOccurrenceTime);
				}
				// Inactive subscriptions are removed in a second pass after all have fired, so the
				// firing loop is not disturbed by removals made here; each removed one goes back
				// to the pool.
				for (var i = 0; i < scheduledEvents.Count;)
				{
					var pyInstance = scheduledEvents[i];
					if (!pyInstance.GetIsActive())
					{
						scheduledEvents.RemoveAt(i);
						GetRunSpace().GetRunContext().GetScheduledEventPool().Release(pyInstance);
					}
					else
					{
						++i;
					}
				}
			}
		}

		public void AddHandler(System.EventHandler<ScheduledEventArgs> value)
		{
			System.EventHandler<ScheduledEventArgs> compareVariable;
			System.EventHandler<ScheduledEventArgs> startVariable;
			compareVariable = eventFired;
			// Lock-free update: combine with the value last seen, and store only if the field
			// still holds it; if another thread changed it meanwhile, CompareExchange returns the
			// newer value and the loop retries from there.
			do
			{
				startVariable = compareVariable;
				System.EventHandler<ScheduledEventArgs> newVariable = (System.EventHandler<ScheduledEventArgs>) System.Delegate.Combine(startVariable, value);
				compareVariable = Interlocked.CompareExchange(ref eventFired, newVariable, startVariable);
			} while (compareVariable != startVariable);
		}

		public void RemoveHandler(System.EventHandler<ScheduledEventArgs> value)
		{
			System.EventHandler<ScheduledEventArgs> compareVariable;
			System.EventHandler<ScheduledEventArgs> startVariable;
			compareVariable = this.eventFired;
			// Same compare-and-swap retry as AddHandler, using Delegate.Remove; removing a handler
			// that is not present leaves the list unchanged.
			do
			{
				startVariable = compareVariable;
				System.EventHandler<ScheduledEventArgs> newVariable = (System.EventHandler<ScheduledEventArgs>)Delegate.Remove(startVariable, value);
				compareVariable = Interlocked.CompareExchange(ref this.eventFired, newVariable, startVariable);
			} while (compareVariable != startVariable);
		}

		public void Reset(Localization.DisplayMode clearInformation)
		{
			// Empties the subscription list and drops all delegate handlers; the clearInformation
			// argument does not change what is cleared.
			if (scheduledEvents != null)
				scheduledEvents.Clear();
			this.eventFired = null;
		}

		// Explicit implementation of IEvent.Name
		string IEvent.Name => definitionBinding.Definition.Name;

		// Explicit implementation of IEvent.Fire
		void IEvent.Fire()
		{
			// The access check runs only when a run space exists; with none, the event is raised
			// directly.
			GetRunSpace()?.GetModelContext().EnsureAccess<DorvetecCrossThreadException>();
			Raise();
		}
	}
}
