/*
 * Keeps the live agents created for one owning agent, a free list of destroyed agents for reuse,
 * and running totals that feed a PopulationStatistics instance. The constructor evaluates the
 * initial count and builds that many agents. Inside one pooled run space it also reads the
 * maximum, facility-view, routing and turnaround settings. Agents enter through CreateObject,
 * which reuses a pooled agent when one exists. They leave through DestroyObject, which moves the
 * last agent into the freed slot and returns the agent to the free list. Both paths report to the
 * statistics object, and the statistic accessors forward to it.
 */
using System;
using System.Collections.Generic;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;

namespace Constraints
{
    class EntityPool
    {
        /// <summary>
        /// The constructor takes both definitions from the owner with as-casts, so either stays
        /// null when the owner's definition is of another type.
        /// </summary>
        global::Textures.ElementBase elementDefinition = null;
        global::Storage.ObjectDefinition objectDefinition = null;
        global::Textures.PopulationAgent owner = null;
        /// <summary>
        /// Read-only wrapper over objects, created once in the constructor, for callers that must
        /// not add or remove agents.
        /// </summary>
        public readonly global::Scheduling.ReadOnlyListView<global::Textures.PopulationAgent> Agents = null;

        /// <summary>
        /// The constructor evaluates this once and Clear sets it to zero; the first statistics
        /// Reset uses it as the starting entry count.
        /// </summary>
        private double initialCount = 0;
        /// <summary>
        /// Population limit read by the constructor and compared with the agent count by
        /// CheckMaximumNumberInSystem.
        /// </summary>
        private double maximumCount = 0;

        /// <summary>
        /// Set once the over-limit warning has been issued, so repeated adds above the limit do not
        /// warn again.
        /// </summary>
        private bool maximumExceeded = false;
        private bool facilityViewEnabled = false;
        private bool requiresRouting = false;
        /// <summary>
        /// Set by the first CreateObject call with the RegulatorElement reason; nothing in this
        /// class clears it again, Clear included.
        /// </summary>
        private bool isRegulated = false;

        /// <summary>
        /// Head of the free list of destroyed agents, chained through each agent's ParentAgent;
        /// null means AcquireObject must build a new agent.
        /// </summary>
        global::Textures.PopulationAgent pooledHead = null;

        /// <summary>
        /// Running sums changed only by AddValue, AddValueAndSample, ReleaseValue and ReleaseTime,
        /// and zeroed by Clear.
        /// </summary>
        private double totalValue = 0;
        private double valueReleased = 0;
        private double timeReleased = 0;

        /// <summary>
        /// Created in the constructor with this pool, and reads the counts and sums above back
        /// through the pool's accessors.
        /// </summary>
        PopulationStatistics statistics = null;
        public EntityPool(global::Textures.PopulationAgent agentOwner)
        {
            // objects and turnaroundMethod are declared after the constructor but must be set
            // here, before Agents wraps the list and before a volume element may override the
            // turnaround method.
            objects = new System.Collections.Generic.List<global::Textures.PopulationAgent>(4);
            // Fallback turnaround method; a volume element's own setting replaces it below only
            // when that setting is not the enum's default value.
            turnaroundMethod = (global::Dorvetec.DorvetecEnums.NetworkTurnaroundMethod)1;
            owner = agentOwner;
            elementDefinition = (object)owner.ElementDefinition as global::Textures.ElementBase;
            objectDefinition = (object)owner.ParentRunSpace.ElementDefinition.Definition as global::Storage.ObjectDefinition;
            statistics = new global::Constraints.PopulationStatistics(this);
            Agents = global::Scheduling.ReadOnlyListExtensions.AsReadOnly<global::Textures.PopulationAgent>(objects);

            // The pooled run space built for this owner is the evaluation context for every
            // setting read below and is disposed when the block ends.
            using (global::DataTable2.PooledRunSpace context = ((global::LogExpressions.ElementRunSpace)agentOwner).GetRunContext().GetTokenRunSpacePool().Acquire((global::Storage.ObjectRunSpace)agentOwner, (global::LogExpressions.ElementRunSpace)agentOwner.ParentRunSpace, agentOwner.ParentRunSpace, objectDefinition.GetScheduleHelper().BuildRunSpace(agentOwner.Name, ((global::LogExpressions.ElementRunSpace)agentOwner).GetRunContext(), agentOwner.ParentRunSpace)))
            {
                initialCount = (double)elementDefinition.GetElementState().Evaluate((global::Calendars.ExecutionContext)context, context.ParentRunSpace, (global::LogExpressions.ElementRunSpace)owner, (global::LogExpressions.ElementRunSpace)null);
                // The int index is compared with a double count, so a fractional count rounds up:
                // with initialCount 2.5 the indices 0, 1 and 2 pass and three agents are made;
                // zero or a negative count makes none.
                for (int index = 0; index < initialCount; index++)
                {
                    global::Textures.PopulationAgent agent = elementDefinition.CreateDynamicRunSpace(owner.ParentRunSpace, ((global::LogExpressions.ElementRunSpace)owner).GetRunContext(), this);
                    // Each agent's ordinal is its index in objects, the slot DestroyObject later
                    // refills.
                    agent.Ordinal(objects.Count);
                    objects.Add(agent);
                    // Initial agents are announced with the RunInitialization reason and, unlike
                    // those from CreateObject, are not recorded as entries or run through the
                    // on-created process.
                    agent.NotifyCreated(global::Dorvetec.ObjectCreationReason.RunInitialization, owner.ParentRunSpace, null);
                    if (((global::LogExpressions.ElementRunSpace)owner).GetRunContext() != null)
                        ((global::LogExpressions.ElementRunSpace)owner).GetRunContext().CheckMemoryPressure();
                }
                // The maximum is read only after the initial agents exist, so the check that
                // follows can warn at once when the initial count already exceeds it.
                maximumCount = (double)elementDefinition.GetEntityLink().Evaluate((global::Calendars.ExecutionContext)context, context.ParentRunSpace, (global::LogExpressions.ElementRunSpace)owner, (global::LogExpressions.ElementRunSpace)null);
                this.CheckMaximumNumberInSystem();
                // Facility view is on only when the element's boolean setting is true and the
                // object definition does not itself support facility view.
                facilityViewEnabled = elementDefinition.GetValueSource().ResolveBooleanValue(context, context.ParentRunSpace) && !((object)elementDefinition.Definition as global::Storage.ObjectDefinition).SupportsFacilityView;
                // Routing and turnaround settings are read only for volume elements; for any other
                // element requiresRouting stays false and the fallback turnaround method is kept.
                global::Nodes.VolumeElement volume = (object)elementDefinition as global::Nodes.VolumeElement;
                if (volume != null)
                {
                    requiresRouting = volume.GetIndicator().ResolveBooleanValue(context, context.ParentRunSpace);
                    global::Dorvetec.DorvetecEnums.NetworkTurnaroundMethod method = (global::Dorvetec.DorvetecEnums.NetworkTurnaroundMethod)(object)volume.GetEntityLink().GetEnumValue((global::Calendars.ExecutionContext)context, context.ParentRunSpace);
                    if (method != default(global::Dorvetec.DorvetecEnums.NetworkTurnaroundMethod))
                        turnaroundMethod = method;
                }
                owner.UpdateLogResourceUsage();
            }
        }
        private readonly global::System.Collections.Generic.List<global::Textures.PopulationAgent> objects;
        private global::Dorvetec.DorvetecEnums.NetworkTurnaroundMethod turnaroundMethod;
        [global::System.Runtime.CompilerServices.SpecialName]
        public global::Textures.PopulationAgent Owner()
        {
            return this.owner;
        }

        /// <summary>
        /// Empties the pool and zeroes its totals. Mode1 destroys each agent through DestroyObject;
        /// any other mode passes the mode to each agent's own Clear and then drops the agents from
        /// the list.
        /// </summary>
        public void Clear(global::Localization.DisplayMode mode)
        {
            if (mode == global::Localization.DisplayMode.Mode1)
            {
                // Iterates over a copy because DestroyObject removes entries from objects, which
                // would break enumeration of the list itself.
                using (global::ComponentExtensions.CollectionHelper.SequenceWrapper<global::Textures.PopulationAgent>.SequenceCursor cursor = global::ComponentExtensions.CollectionHelper.Wrap<global::Textures.PopulationAgent>(new global::System.Collections.Generic.List<global::Textures.PopulationAgent>((global::System.Collections.Generic.IEnumerable<global::Textures.PopulationAgent>)this.objects)).GetEnumerator())
                {
                    while (cursor.MoveNext())
                    {
                        global::Textures.PopulationAgent agent = cursor.Current;
                        // Passing true records time in system and cost for each agent destroyed
                        // here.
                        this.DestroyObject(agent, (global::Definitions.TokenRunSpace2)null, true);
                    }
                }
            }
            else
            {
                foreach (global::Textures.PopulationAgent agent in this.objects)
                    agent.Clear(mode);
            }
            // Zeroing initialCount makes a later first Reset start the entry count at zero; the
            // free list, isRegulated and the settings read in the constructor are left as they
            // are.
            initialCount = 0.0;
            this.objects.Clear();
            totalValue = 0.0;
            valueReleased = 0.0;
            timeReleased = 0.0;
            maximumExceeded = false;
            // Marks the statistics as never reset, so the next Reset acts as the first one.
            statistics.ClearResetTime();
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double ObjectCount()
        {
            return (double)this.objects.Count;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double InitialCount()
        {
            return this.initialCount;
        }

        /// <summary>
        /// Runs only from the constructor and CreateObject, so the flag clears only when an add
        /// ends at or under the limit, or through Clear. With maximumCount 3, the add that makes
        /// four agents warns and the add making five does not. After destroys, a warning comes
        /// again only once some add has first ended at three or fewer.
        /// </summary>
        private void CheckMaximumNumberInSystem()
        {
            if ((double)this.objects.Count > this.maximumCount)
            {
                if (!this.maximumExceeded)
                {
                    owner.runtimeWarningHandler((global::Storage.ObjectRunSpace)this.Owner(), new global::Localization.RuntimeWarning("Agent_MaximumNumberInSystemExceeded"), (global::Definitions.TokenRunSpace2)null, string.Format(global::Localization.ResourceStrings.WarningAgentMaximumNumberInSystemLimitExceededHeading(), (object)this.owner.HierarchicalName), string.Format(global::Localization.ResourceStrings.WarningAgentMaximumNumberInSystemLimitExceededContent(), (object)this.maximumCount, (object)this.owner.HierarchicalName), (string)null);
                    this.maximumExceeded = true;
                }
            }
            else
                this.maximumExceeded = false;
        }

        /// <summary>
        /// Adds one agent at the end of objects; the limit check and RecordEntry both read a count
        /// that already includes the new agent, so the Add must come first.
        /// </summary>
        public global::Textures.PopulationAgent CreateObject(global::Definitions.TokenRunSpace2 token, global::Storage.ObjectRunSpace location, global::Schedules.LocationData locationData, global::Descriptors.RunSpaceTableCache tableCache, global::Dorvetec.ObjectCreationReason reason)
        {
            global::Textures.PopulationAgent agent = this.AcquireObject(this);
            agent.Ordinal(this.objects.Count);
            this.objects.Add(agent);
            this.CheckMaximumNumberInSystem();
            agent.NotifyCreated(reason, location, tableCache);
            // RecordEntry treats ObjectCount minus one as the level before this entry, which holds
            // only because the agent was added above.
            statistics.RecordEntry(agent);
            if (((global::LogExpressions.ElementRunSpace)owner).GetRunContext() != null)
                ((global::LogExpressions.ElementRunSpace)owner).GetRunContext().CheckMemoryPressure();
            // The agent is initialized and placed in free space at the given location before any
            // trace or on-created process runs.
            agent.Initialize(true, true);
            agent.SetNewLocation(location, global::Dorvetec.EntityLocationType.FreeSpace, locationData);
            // Agents made for a regulator element skip tracing and the on-created process and only
            // mark the pool as regulated.
            if (reason != global::Dorvetec.ObjectCreationReason.RegulatorElement)
            {
                if (owner.TraceFlag)
                {
                    // With no token the trace is written whenever the owner traces; with a token,
                    // that token's own trace flag must also be set.
                    if (token != null ? token.TraceFlag : true)
                    {
                        string message = string.Format(global::Localization.ResourceStrings.TraceAgentCreatedObject(), (Object)agent.HierarchicalName);
                        this.owner.traceMethod(token, global::Localization.ScopeKind.Scope0, message);
                    }
                }
                agent.RunOnCreatedProcess();
            }
            else
                this.isRegulated = true;
            return agent;
        }

        /// <summary>
        /// Removes an agent in constant time by moving the last agent into its slot, so the order
        /// of objects is not kept. The value GetNameWithDisplay returns is used as the agent's
        /// index. With five agents, destroying the one at index 1 moves the agent at index 4 into
        /// slot 1 and renumbers it to 1. The last slot is then removed and the destroyed agent's
        /// ordinal set to -1.
        /// </summary>
        public void DestroyObject(global::Textures.PopulationAgent agent, global::Definitions.TokenRunSpace2 token, bool recordStatistics = true)
        {
            agent.NotifyDestroying(token);
            // RecordExit runs while the agent is still in objects, because it treats ObjectCount
            // as the level before the exit and ObjectCount minus one as the level after.
            this.statistics.RecordExit(agent, recordStatistics);
            agent.Destroy();
            if (this.owner.TraceFlag)
            {
                string message = string.Format(global::Localization.ResourceStrings.TraceAgentObjectDestroyed(), (Object)agent.HierarchicalName);
                this.owner.traceMethod((global::Definitions.TokenRunSpace2)null, global::Localization.ScopeKind.Scope0, message);
            }
            // When the agent already holds the last slot, no move is needed and only the removal
            // below happens.
            if (agent.GetNameWithDisplay() < this.objects.Count - 1)
            {
                this.objects[agent.GetNameWithDisplay()] = this.objects[this.objects.Count - 1];
                this.objects[agent.GetNameWithDisplay()].Ordinal(agent.GetNameWithDisplay());
            }
            // The guard keeps RemoveAt from being called on an empty list.
            if (this.objects.Count > 0)
                this.objects.RemoveAt(this.objects.Count - 1);
            agent.Ordinal(-1);
            if (((global::LogExpressions.ElementRunSpace)this.owner).GetRunContext() != null)
                ((global::LogExpressions.ElementRunSpace)this.owner).GetRunContext().ExitNesting();
            agent.NotifyDestroyed();
            this.objectDefinition.RaiseNotified(agent);
            // The agent goes to the head of the free list, so the most recently destroyed agent is
            // the first one CreateObject reuses.
            this.ReturnToPool(agent);
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public bool FacilityViewEnabled()
        {
            return this.facilityViewEnabled;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public bool RequiresRouting()
        {
            return this.requiresRouting;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public global::Dorvetec.DorvetecEnums.NetworkTurnaroundMethod TurnaroundMethod()
        {
            return this.turnaroundMethod;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public bool IsRegulated()
        {
            return this.isRegulated;
        }

        /// <summary>
        /// Takes the head of the free list when there is one, otherwise builds a new agent for the
        /// given pool. A reused agent is unlinked, cleared with Mode3 and given the next value of
        /// the run context's id sequence through SetOrdinal; CreateObject then sets its ordinal to
        /// the list index.
        /// </summary>
        private global::Textures.PopulationAgent AcquireObject(EntityPool pool)
        {
            global::Textures.PopulationAgent agent;
            if (this.pooledHead == null)
            {
                agent = this.elementDefinition.CreateDynamicRunSpace(this.owner.ParentRunSpace, ((global::LogExpressions.ElementRunSpace)this.owner).GetRunContext(), pool);
            }
            else
            {
                agent = this.pooledHead;
                this.pooledHead = agent.ParentAgent;
                agent.ParentAgent = null;
                agent.Clear(global::Localization.DisplayMode.Mode3);
                ((global::Storage.ObjectRunSpace)agent).SetOrdinal(((global::LogExpressions.ElementRunSpace)this.owner).GetRunContext().FirstIdSequence().Next());
            }
            return agent;
        }

        /// <summary>
        /// Links the agent in front of the current head through ParentAgent, making the free list
        /// last in, first out.
        /// </summary>
        private void ReturnToPool(global::Textures.PopulationAgent agent)
        {
            agent.ParentAgent = this.pooledHead;
            this.pooledHead = agent;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double TotalValue()
        {
            return this.totalValue;
        }

        /// <summary>
        /// Example: a total value of 10 with 4 released gives a net value of 6.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public double NetValue()
        {
            return this.totalValue - this.valueReleased;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double ValueReleased()
        {
            return this.valueReleased;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double TimeReleased()
        {
            return this.timeReleased;
        }

        /// <summary>
        /// Adds to the total and resets the statistics' minimum, maximum and last value to the new
        /// total without advancing the value integral, whereas AddValueAndSample records the change
        /// as a time-weighted sample.
        /// </summary>
        internal void AddValue(double amount)
        {
            this.totalValue += amount;
            statistics.SnapshotValue();
        }

        internal void AddValueAndSample(double amount)
        {
            this.totalValue += amount;
            statistics.RecordValueChange();
        }

        /// <summary>
        /// Adds to valueReleased and records the new level in the span statistics, including any
        /// positive increase.
        /// </summary>
        internal void ReleaseValue(double amount)
        {
            this.valueReleased += amount;
            statistics.RecordSpanChange();
        }

        /// <summary>
        /// Adds to timeReleased and records the new level in the output statistics.
        /// </summary>
        internal void ReleaseTime(double amount)
        {
            this.timeReleased += amount;
            statistics.RecordOutputChange();
        }

        /// <summary>
        /// Starts a new statistics period at the current time from the pool's present count and
        /// totals.
        /// </summary>
        public void ResetStatistics()
        {
            this.statistics.Reset();
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double TotalEntered()
        {
            return statistics.EntryCount();
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double TotalExited()
        {
            return statistics.ExitCount();
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double MinContent()
        {
            return statistics.MinContent();
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double MaxContent()
        {
            return statistics.MaxContent();
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double AverageContent()
        {
            return statistics.AverageContent();
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double TimedCount()
        {
            return statistics.TimedCount();
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double MinTimeInSystem()
        {
            return statistics.MinTimeInSystem();
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double MaxTimeInSystem()
        {
            return statistics.MaxTimeInSystem();
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double AverageTimeInSystem()
        {
            return statistics.AverageTimeInSystem();
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double CostCount()
        {
            return statistics.CostCount();
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double MinCost()
        {
            return statistics.MinCost();
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double MaxCost()
        {
            return statistics.MaxCost();
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double AverageCost()
        {
            return statistics.AverageCost();
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double MinValue()
        {
            return statistics.MinValue();
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double MaxValue()
        {
            return statistics.MaxValue();
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double AverageValue()
        {
            return statistics.AverageValue();
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double MinSpan()
        {
            return statistics.MinSpan();
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double MaxSpan()
        {
            return statistics.MaxSpan();
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double AverageSpan()
        {
            return statistics.AverageSpan();
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double SpanAccumulated()
        {
            return statistics.SpanAccumulated();
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double MinOutput()
        {
            return statistics.MinOutput();
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double MaxOutput()
        {
            return statistics.MaxOutput();
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double AverageOutput()
        {
            return statistics.AverageOutput();
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double UtilizationPercent()
        {
            return statistics.UtilizationPercent();
        }
    }
}
