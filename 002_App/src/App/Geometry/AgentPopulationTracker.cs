/*
 * Keeps a set of population agents under an owner run space in step with a network view, judging
 * for each agent whether its display is active and queuing it for placement. The constructor
 * subscribes to every agent found through the owner's static-parent children, then hooks the
 * owner's attach and detach events. Each tracked agent gets four change subscriptions, and all of
 * them lead into Refresh. Track and Refresh fill pendingAgents and agentsToForget, and PlaceAgents
 * drains them: it notifies a context stack for each pending agent, then forgets the inactive ones.
 * Dispose removes every subscription and owner handler.
 */
namespace App.Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DorvetecTypes;

    internal sealed class AgentPopulationTracker : System.IDisposable
    {
        private readonly Storage.ObjectRunSpace owner;

        private readonly Textures.NetworkModelView networkView;

        /// <summary>
        /// The visitors and the size handler are created once in the constructor, so Untrack
        /// removes the same instances that Track added.
        /// </summary>
        private readonly Properties.RuleVisitor statisticsStateVisitor;

        private readonly Properties.RuleVisitor movementStateVisitor;

        private readonly Properties.RuleVisitor qualifiedNameStateVisitor;

        private readonly System.EventHandler sizeChangedHandler;

        public AgentPopulationTracker(Storage.ObjectRunSpace owner, Textures.NetworkModelView networkView)
        {
            this.owner = owner;
            this.networkView = networkView;
            this.statisticsStateVisitor = new Properties.RuleVisitor(this.OnStatisticsStateChanged);
            this.movementStateVisitor = new Properties.RuleVisitor(this.OnMovementStateChanged);
            this.qualifiedNameStateVisitor = new Properties.RuleVisitor(this.OnQualifiedNameStateChanged);
            this.sizeChangedHandler = new System.EventHandler(this.OnSizeChanged);
            // GetPopulationAgents is enumerated only at construction; agents attached later arrive
            // through OnAgentAdded.
            System.Collections.Generic.IEnumerator<Textures.PopulationAgent> enumerator = this.GetPopulationAgents().GetEnumerator();
            try
            {
                for (; enumerator.MoveNext();)
                {
                    Textures.PopulationAgent agent = enumerator.Current;
                    this.Track(agent);
                }
            }
            finally
            {
                if (enumerator != default(System.Collections.Generic.IEnumerator<Textures.PopulationAgent>))
                {
                    enumerator.Dispose();
                }
            }

            // OnAgentAdded skips agents already tracked and non-members.
            this.owner.AddAgentAttachedHandler(new System.EventHandler<Storage.ObjectRunSpace.TokenEventArgs>(this.OnAgentAdded));
            this.owner.AddAgentDetachedHandler(new System.EventHandler<Storage.ObjectRunSpace.TokenEventArgs>(this.OnAgentRemoved));
        }

        /// <summary>
        /// Agents holding subscriptions from Track; Dispose walks this set to remove them.
        /// </summary>
        private System.Collections.Generic.HashSet<Textures.PopulationAgent> trackedAgents = new System.Collections.Generic.HashSet<Textures.PopulationAgent>();

        /// <summary>
        /// Agents the next PlaceAgents passes to the context stack; an entry stays here across
        /// calls until it is forgotten or untracked.
        /// </summary>
        private System.Collections.Generic.HashSet<Textures.PopulationAgent> pendingAgents = new System.Collections.Generic.HashSet<Textures.PopulationAgent>();

        /// <summary>
        /// Agents judged inactive since the last PlaceAgents; they are notified once more, then
        /// removed from pendingAgents and from the network view, and the set is cleared.
        /// </summary>
        private System.Collections.Generic.HashSet<Textures.PopulationAgent> agentsToForget = new System.Collections.Generic.HashSet<Textures.PopulationAgent>();

        /// <summary>
        /// The query is deferred, so each enumeration reads the owner's current children: it takes
        /// owner children that are static parents, expands each into the agents of its display
        /// path, and keeps those whose current parent is the owner. Returns an empty sequence when
        /// the owner has no child list.
        /// </summary>
        private System.Collections.Generic.IEnumerable<Textures.PopulationAgent> GetPopulationAgents()
        {
            if (this.owner.ChildObjects != null)
            {
                return from parent in this.owner.ChildObjects.OfType<Textures.PopulationAgent>()
                       where parent.IsAgentPopulationStaticParent
                       from child in parent.GetDisplayPath().Agents
                       where this.IsChildOfOwner(child)
                       select child;
            }
            else
            {
                return System.Linq.Enumerable.Empty<Textures.PopulationAgent>();
            }

        }

        private void OnAgentAdded(System.Object sender, Storage.ObjectRunSpace.TokenEventArgs e)
        {
            if (!this.trackedAgents.Contains(e.GetToken()) && e.GetToken().IsAgentPopulationMember)
            {
                this.Track(e.GetToken());
            }
        }

        /// <summary>
        /// Drops the subscriptions and all set entries before telling the network view that the
        /// agent's link changed.
        /// </summary>
        private void OnAgentRemoved(System.Object sender, Storage.ObjectRunSpace.TokenEventArgs e)
        {
            this.Untrack(e.GetToken(), true);
            this.networkView.MarkLinkChanged(e.GetToken());
        }

        /// <summary>
        /// An agent is active when any of these holds, checked in order: a traveling entity with
        /// nonzero speed, or one that is tracked and has a pending link with nonzero width and
        /// height; a display that is static or segmented-ready; a data source view that shows a
        /// label; and last, nonzero speed or rate, or no assigned size index. Only when every test
        /// fails is the agent inactive.
        /// </summary>
        private System.Boolean IsDisplayActive(Textures.PopulationAgent agent)
        {
            Nodes.TravelingEntity entity = (object)agent as Nodes.TravelingEntity;
            if (entity != null)
            {
                if (agent.ShouldReportStatistics().Speed() != 0d)
                {
                    return true;
                }
                else if (entity.IsTracked() && entity.GetPendingLink() != null && ((Storage.ObjectRunSpace)entity.GetPendingLink()).SizeWidth() != 0d && ((Storage.ObjectRunSpace)entity.GetPendingLink()).SizeHeight() != 0d)
                {
                    return true;
                }
            }

            Decorations.DisplayHost display = this.networkView.GetGraphicsFor(agent);
            if (display != null && display.IsStatic())
            {
                return true;
            }

            if (display != null && display.IsSegmentedReady())
            {
                return true;
            }

            Textures.DataSourceInfo dataSource = this.networkView.GetViewFor((object)agent.ElementDefinition as Storage.IExportContext2);
            if (dataSource != null && dataSource.ShowsLabel())
            {
                return true;
            }

            return agent.ShouldReportStatistics().Speed() != 0d || agent.ShouldReportStatistics().Rate() != 0d || !agent.IsSizeIndexAssigned();
        }

        /// <summary>
        /// Adds the agent as pending even when it is inactive; it is then also queued to be
        /// forgotten, so the next PlaceAgents notifies it once and drops it. The four subscriptions
        /// here must match the ones Untrack removes.
        /// </summary>
        private void Track(Textures.PopulationAgent agent)
        {
            this.trackedAgents.Add(agent);
            this.pendingAgents.Add(agent);
            if (!this.IsDisplayActive(agent))
            {
                this.agentsToForget.Add(agent);
            }

            agent.ShouldReportStatistics().AddSubscription(this.statisticsStateVisitor, default(System.Nullable<Bindings.StateInstance.NotificationScope>));
            ((Storage.ObjectRunSpace)agent).GetSizeState().AddSubscription(this.qualifiedNameStateVisitor, default(System.Nullable<Bindings.StateInstance.NotificationScope>));
            ((Storage.ObjectRunSpace)agent).AddSizeChangedHandler(this.sizeChangedHandler);
            Nodes.TravelingEntity entity = (object)agent as Nodes.TravelingEntity;
            if (entity != null)
            {
                entity.GetVolumeState().AddSubscription(this.movementStateVisitor, default(System.Nullable<Bindings.StateInstance.NotificationScope>));
            }
        }

        /// <summary>
        /// With removeFromSets false, only subscriptions are removed; Dispose relies on this to
        /// iterate trackedAgents without changing the set during enumeration.
        /// </summary>
        private void Untrack(Textures.PopulationAgent agent, System.Boolean removeFromSets)
        {
            agent.ShouldReportStatistics().RemoveSubscription(this.statisticsStateVisitor, default(System.Nullable<Bindings.StateInstance.NotificationScope>));
            ((Storage.ObjectRunSpace)agent).GetSizeState().RemoveSubscription(this.qualifiedNameStateVisitor, default(System.Nullable<Bindings.StateInstance.NotificationScope>));
            ((Storage.ObjectRunSpace)agent).RemoveSizeChangedHandler(this.sizeChangedHandler);
            Nodes.TravelingEntity entity = (object)agent as Nodes.TravelingEntity;
            if (entity != null)
            {
                entity.GetVolumeState().RemoveSubscription(this.movementStateVisitor, default(System.Nullable<Bindings.StateInstance.NotificationScope>));
            }

            if (removeFromSets)
            {
                this.trackedAgents.Remove(agent);
                this.pendingAgents.Remove(agent);
                this.agentsToForget.Remove(agent);
            }
        }

        /// <summary>
        /// The statistics, size-state, size-changed and movement callbacks each resolve the agent
        /// from their source and hand it to Refresh.
        /// </summary>
        private void OnStatisticsStateChanged(Bindings.StateInstance state)
        {
            Textures.PopulationAgent agent = (object)state.GetRunSpace() as Textures.PopulationAgent;
            this.Refresh(agent);
        }

        private void OnQualifiedNameStateChanged(Bindings.StateInstance state)
        {
            Textures.PopulationAgent agent = (object)state.GetRunSpace() as Textures.PopulationAgent;
            this.Refresh(agent);
        }

        private void OnSizeChanged(System.Object sender, System.EventArgs e)
        {
            Textures.PopulationAgent agent = sender as Textures.PopulationAgent;
            this.Refresh(agent);
        }

        private void OnMovementStateChanged(Bindings.StateInstance state)
        {
            Textures.PopulationAgent agent = (object)state.GetRunSpace() as Textures.PopulationAgent;
            this.Refresh(agent);
        }

        /// <summary>
        /// Always re-queues the agent for placement. An active agent is taken off the forget set
        /// and its link marked changed, while an inactive one is queued to be forgotten. Repeated
        /// calls do not duplicate entries because all three collections are sets.
        /// </summary>
        private void Refresh(Textures.PopulationAgent agent)
        {
            if (!this.IsDisplayActive(agent))
            {
                this.pendingAgents.Add(agent);
                this.agentsToForget.Add(agent);
            }
            else
            {
                this.pendingAgents.Add(agent);
                this.agentsToForget.Remove(agent);
                this.networkView.MarkLinkChanged(agent);
            }
        }

        /// <summary>
        /// Re-evaluates every agent currently under the owner, including untracked ones, but adds
        /// no subscriptions.
        /// </summary>
        internal void RefreshAll()
        {
            System.Collections.Generic.IEnumerator<Textures.PopulationAgent> enumerator = this.GetPopulationAgents().GetEnumerator();
            try
            {
                for (; enumerator.MoveNext();)
                {
                    Textures.PopulationAgent agent = enumerator.Current;
                    this.Refresh(agent);
                }
            }
            finally
            {
                if (enumerator != default(System.Collections.Generic.IEnumerator<Textures.PopulationAgent>))
                {
                    enumerator.Dispose();
                }
            }

        }

        /// <summary>
        /// Each pending agent is notified with its statistics boundary, the given offset and its
        /// element data rotated from X-forward to Z-forward. Active agents stay pending and are
        /// notified again on later calls.
        /// </summary>
        public void PlaceAgents(Behaviors.ContextStack contextStack, DorvetecTypes.Vector3 offset, Expressions.DisplayGroup parentGroup)
        {
            foreach (Textures.PopulationAgent agent in this.pendingAgents)
            {
                contextStack.Notify(agent, agent.ShouldReportStatistics().Boundary(), offset, agent.GetElementData() * DorvetecTypes.Quaternion.ROTATEFROMXFORWARDTOZFORWARD, default(Schedules.LocationData[]), parentGroup);
                if (this.pendingAgents.Count == 0)
                {
                    break;
                }
            }

            // Forgetting runs after notification, so an agent that became inactive gets one final
            // Notify before its link is forgotten.
            System.Collections.Generic.IEnumerator<Textures.PopulationAgent> forgetEnumerator = this.agentsToForget.GetEnumerator();
            try
            {
                for (; forgetEnumerator.MoveNext();)
                {
                    Textures.PopulationAgent agent = forgetEnumerator.Current;
                    this.pendingAgents.Remove(agent);
                    this.networkView.ForgetLink(agent);
                }
            }
            finally
            {
                if (forgetEnumerator != default(System.Collections.Generic.IEnumerator<Textures.PopulationAgent>))
                {
                    forgetEnumerator.Dispose();
                }
            }

            // Clearing here means each inactive agent is forgotten once, unless Refresh or Track
            // queues it again.
            this.agentsToForget.Clear();
        }

        /// <summary>
        /// Unsubscribes without editing trackedAgents inside the loop, then empties all three sets
        /// and detaches from the owner. A new delegate matches the registered one because delegate
        /// equality compares target and method.
        /// </summary>
        public void Dispose()
        {
            System.Collections.Generic.IEnumerator<Textures.PopulationAgent> enumerator = this.trackedAgents.GetEnumerator();
            try
            {
                for (; enumerator.MoveNext();)
                {
                    Textures.PopulationAgent agent = enumerator.Current;
                    this.Untrack(agent, false);
                }
            }
            finally
            {
                if (enumerator != default(System.Collections.Generic.IEnumerator<Textures.PopulationAgent>))
                {
                    enumerator.Dispose();
                }
            }

            this.trackedAgents.Clear();
            this.pendingAgents.Clear();
            this.agentsToForget.Clear();
            this.owner.RemoveAgentAttachedHandler(new System.EventHandler<Storage.ObjectRunSpace.TokenEventArgs>(this.OnAgentAdded));
            this.owner.RemoveAgentDetachedHandler(new System.EventHandler<Storage.ObjectRunSpace.TokenEventArgs>(this.OnAgentRemoved));
        }

        /// <summary>
        /// Requires CreationTime() to be true and the agent's current parent run space to be this
        /// owner, compared by reference.
        /// </summary>
        private System.Boolean IsChildOfOwner(Textures.PopulationAgent agent)
        {
            return agent.CreationTime() && (object)agent.CurrentParentObjectRunSpace == (object)this.owner;
        }
    }
}
