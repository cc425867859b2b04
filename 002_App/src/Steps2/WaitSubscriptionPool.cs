/*
 * Tracks the scheduled events that one waiting token is subscribed to and resumes the token once
 * the any-or-all rule is met. WaitSubscriptionPool recycles these objects through a free list
 * linked by poolNext. Acquire pops an instance or creates one and calls Begin. Dispose returns the
 * instance to the pool of the token's run context, whose Release deactivates the subscriptions,
 * detaches the handlers, hands a still-blocked token back to its owner, and pushes the instance
 * onto the list. Because Dispose reaches the pool through the token, it only works while Token is
 * set.
 */
using System;
using AllocationModel;
using Calendars;
using Hosting;
using Nodes;
using PeriodicStatistics;
using Properties;
using Resources2;
using Storage;
using LogExpressions;
using e = Dorvetec.DorvetecEnums;

namespace Steps2
{
 internal class WaitSubscription : IDisposable
 {
  private Definitions.TokenRunSpace2 token;
  private e.WaitTokenWaitAction waitAction;
  /// <summary>
  /// A read-only view over the live list, created once, so callers always see the current
  /// subscriptions.
  /// </summary>
  private readonly Scheduling.ReadOnlyListView<ScheduledEvent> subscriptionsView;
  private readonly System.Collections.Generic.List<ScheduledEvent> subscriptions = new System.Collections.Generic.List<ScheduledEvent>();
  private Textures.PopulationAgent agent;
  private readonly EventHandler<ScheduledEventArgs> eventFiredHandler;
  private readonly EventHandler agentHandler;
  private readonly EventHandler entityHandler;
  /// <summary>
  /// Links the instance into the pool's free list; it is null while the instance is in use.
  /// </summary>
  private WaitSubscription poolNext;

  public WaitSubscription()
  {
   // The delegates are created once so that the same instances can later be removed from the agent
   // and the entity.
   subscriptionsView = Scheduling.ReadOnlyListExtensions.AsReadOnly<ScheduledEvent>(subscriptions);
   eventFiredHandler = new EventHandler<ScheduledEventArgs>(this.OnEventFired);
   agentHandler = new EventHandler(this.OnAgentChanged);
   entityHandler = new EventHandler(this.OnEntityInitialized);
  }

  internal void Begin(Definitions.TokenRunSpace2 y, e.WaitTokenWaitAction z)
  {
   this.SetToken(y);
   this.SetWaitAction(z);
   // For a population agent that is reporting statistics, the token is released and the instance
   // listens for size changes; otherwise it listens for the agent's initialization.
   Textures.PopulationAgent aa = this.Token().ParentOverride as Textures.PopulationAgent;
   if (aa != null)
   {
	agent = aa;
	if (agent.IsReportingStatistics())
	{
	 this.Token().Release(null);
	 agent.AddSizeChangedHandler(agentHandler);
	}
	else
	{
	 agent.AddInitializedHandler(agentHandler);
	}
   }
   TravelingEntity ab = this.Token().ParentOverride as TravelingEntity;
   if (ab != null)
   {
	ab.AddInitializedHandler(entityHandler);
   }
  }

  public Definitions.TokenRunSpace2 Token()
  {
   return token;
  }

  private void SetToken(Definitions.TokenRunSpace2 y)
  {
   token = y;
  }

  public e.WaitTokenWaitAction WaitAction()
  {
   return waitAction;
  }

  private void SetWaitAction(e.WaitTokenWaitAction y)
  {
   waitAction = y;
  }

  public void Subscribe(ElementHandle<LogExpressions.EventDefinition> eventNamePropertyInstance, ElementHandle<NumericExpression> eventConditionPropertyInstance)
  {
   // A top-level subscription carries no item reference and uses row index -1.
   this.SubscribeEvent(eventNamePropertyInstance, eventConditionPropertyInstance, Descriptors.ItemReference.Empty, -1);
  }

  public void SubscribeEvent(ElementHandle<LogExpressions.EventDefinition> eventNamePropertyInstance, ElementHandle<NumericExpression> eventConditionPropertyInstance, Descriptors.ItemReference y, int z)
  {
   EventSource aa = ElementResolver.ResolveEventByProperty(this.Token(), eventNamePropertyInstance, z);
   if (aa != null)
   {
	// A skippable event adds no subscription, so it does not count toward the any-or-all rule.
	if (this.Token().CanSkipWait(aa))
	{
	 return;
	}
	// Each scheduled event calls back into OnEventFired through the shared handler.
	ScheduledEvent ab = aa.Subscribe(this.Token(), eventConditionPropertyInstance, y, z, eventFiredHandler, true);
	subscriptions.Add(ab);
	if (this.Token().TraceFlag)
	{
	 string ac = string.Format(global::Localization.ResourceStrings.TraceWaitStepWaitingForEvent(), aa.GetHierarchicalName());
	 this.Token().traceMethod(this.Token(), global::Localization.ScopeKind.Scope0, ac);
	}
   }
  }

  public Scheduling.ReadOnlyListView<ScheduledEvent> Subscriptions()
  {
   return subscriptionsView;
  }

  private void OnEventFired(object y, ScheduledEventArgs z)
  {
   // Each fired event leaves the list. With AllEvents and three subscriptions, the first two
   // firings only shrink the count to 1, and the third empties it and releases the token.
   subscriptions.Remove(z.GetSource());
   if (z.GetTableReferences() != null)
   {
	// Table references carried by the event are merged into the token's own references before the
	// token moves on.
	this.Token().tableRowReferences.FormatTable(z.GetTableReferences(), z.GetParentRunSpace(), (Descriptors.FenceToken) z.GetDepth(), (ExecutionContext)this.Token());
   }
   if (this.WaitAction() == e.WaitTokenWaitAction.AnyEvent || subscriptions.Count == 0)
   {
	if (this.Token().TraceFlag)
	{
	 this.Token().traceMethod(this.Token(), global::Localization.ScopeKind.Scope0, global::Localization.ResourceStrings.TraceWaitStepReleasingToken());
	}
	// The exit runs before Dispose, so any remaining subscriptions are deactivated only after the
	// token has left the step.
	this.Token().traceInfo.PrimaryExit.Execute(this.Token());
	Dispose();
   }
  }

  private void OnAgentChanged(object y, EventArgs z)
  {
   // If the token is still blocked when the agent or entity changes, the wait is abandoned and
   // Release hands the token back to its owner.
   if (this.Token().IsBlocked())
   {
	Dispose();
   }
  }

  private void OnEntityInitialized(object y, EventArgs z)
  {
   if (this.Token().IsBlocked())
   {
	Dispose();
   }
  }

  internal WaitSubscription PoolNext()
  {
   return poolNext;
  }

  internal void SetPoolNext(WaitSubscription y)
  {
   poolNext = y;
  }

  internal void Release()
  {
   // Every remaining subscription is deactivated so that it can no longer fire into this recycled
   // instance.
   foreach (ScheduledEvent aa in subscriptions)
   {
	aa.Deactivate();
   }
   subscriptions.Clear();
   if (agent != null)
   {
	if (this.Token().ParentOverride == null)
	{
	 agent.RemoveSizeChangedHandler(agentHandler);
	}
	else
	{
	 agent.RemoveInitializedHandler(agentHandler);
	}
   }
   var y = this.Token().ParentOverride as TravelingEntity;
   if (y != null)
   {
	y.RemoveInitializedHandler(entityHandler);
   }
   // A token that is still blocked is given back to its owner rather than left waiting.
   if (this.Token().IsBlocked())
   {
	this.Token().GetOwner().ReleaseToken(this.Token());
   }
   // Clearing the fields keeps a pooled instance from holding on to run-time objects; Token must
   // still be set up to this point.
   agent = null;
   this.SetToken(null);
   this.SetPoolNext(null);
  }

  public void Dispose()
  {
   ((ElementRunSpace) this.Token()).GetRunContext().GetWaitSubscriptionPool().Release(this);
  }
 }

 internal class WaitSubscriptionPool
 {
  private WaitSubscription free;

  public WaitSubscriptionPool()
  {}

  /// <summary>
  /// The free list works last in, first out, so the most recently released instance is reused
  /// first.
  /// </summary>
  public WaitSubscription Acquire(Definitions.TokenRunSpace2 y, e.WaitTokenWaitAction z)
  {
   WaitSubscription aa;
   if (free == null)
   {
	aa = new WaitSubscription();
   }
   else
   {
	aa = free;
	free = aa.PoolNext();
	aa.SetPoolNext(null);
   }
   aa.Begin(y, z);
   return aa;
  }

  public void Release(WaitSubscription y)
  {
   // Release runs before the push, so every instance on the free list is already cleared.
   y.Release();
   y.SetPoolNext(free);
   free = y;
  }
 }
}
