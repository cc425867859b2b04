/*
 * Picks which run space's table-row cache should serve a bound table, and wraps that cache in
 * pooled row-set fences. FindFenceOut tries candidate run spaces from the element, the execution
 * context and their owners in a fixed order. It returns the first cache whose ContainsTable
 * accepts the table; if none does, it falls back to a cache chosen without that check. CountLines
 * counts rows through the chosen cache, and RowSetFence uses the same lookup unless it is told to
 * map straight to a table run space. A RowSetFence holds a FenceHandle opened from its cache until
 * Dispose releases the handle and returns the fence to its FencePool.
 */
using System;
using System.Runtime.CompilerServices;
using App.Experiments;
using Calendars;
using Definitions;
using LogExpressions;
using Nodes;
using Storage;
using Tables;
using Textures;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ExecutionContext = Calendars.ExecutionContext;

namespace Descriptors
{
	internal static class FenceLookup
	{
		/// <summary>
		/// Overload for callers that need only the cache; the run space that supplied it is
		/// discarded.
		/// </summary>
		public static RunSpaceTableCache FindFenceOut(BoundTable table, ObjectRunSpace ownerRunSpace, ExecutionContext context, ElementRunSpace elementRunSpace, ModelRun run, StatisticsLevel level = StatisticsLevel.Level0, [CallerMemberName] string callerName = "")
		{
			ElementRunSpace foundRunSpace;
			return FindFenceOut(table, ownerRunSpace, context, elementRunSpace, run, out foundRunSpace, level, callerName);
		}
		/// <summary>
		/// When the run asks for consistent searches, the order is: the element run space; then
		/// either the context's own cache or the context as a token; then the token's owner step
		/// sequence (only with UseProcessElementTableRowReferences); then the associated object run
		/// space. The context element run space and the agent's parent population follow only when
		/// their run flags are set. Otherwise only the associated object, element and token run
		/// spaces are tried, in that order.
		/// </summary>
		public static RunSpaceTableCache FindFenceOut(BoundTable table, ObjectRunSpace ownerRunSpace, ExecutionContext context, ElementRunSpace elementRunSpace, ModelRun run, out ElementRunSpace foundRunSpace, StatisticsLevel level = StatisticsLevel.Level0, [CallerMemberName] string callerName = "")
		{
			if (table != null)
			{
				// Tracing happens before any search, so every lookup with a table is recorded,
				// including ones that end in the fallback.
				BoundTable.TraceResolution(context, elementRunSpace, run, table.Name, true, callerName);
				// A null run makes this comparison false, so lookups without a ModelRun take the
				// shorter search in the else branch.
				if (run?.UseConsistentTableReferenceSearches() == true)
				{
					if (elementRunSpace != null && elementRunSpace.tableRowReferences.ContainsTable(table, ownerRunSpace, level))
					{
						foundRunSpace = elementRunSpace;
						return elementRunSpace.tableRowReferences;
					}
					if (run?.AlwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences() == true)
					{
						RunSpaceTableCache references = context?.GetTableRowReferences();
						if (references != null && references.ContainsTable(table, ownerRunSpace, level))
						{
							// The context need not be an ElementRunSpace; in that case the cache
							// is still returned, with foundRunSpace null.
							foundRunSpace = context as ElementRunSpace;
							return references;
						}
					}
					else
					{
						TokenRunSpace2 token = context as TokenRunSpace2;
						if (token != null && token.tableRowReferences.ContainsTable(table, ownerRunSpace, level))
						{
							foundRunSpace = token;
							return token.tableRowReferences;
						}
					}
					StepSequence owner = (context as TokenRunSpace2)?.GetOwner();
					if (owner != null && owner.tableRowReferences.ContainsTable(table, ownerRunSpace, level) && run?.UseProcessElementTableRowReferences() == true)
					{
						foundRunSpace = owner;
						return owner.tableRowReferences;
					}
					if (context?.AssociatedObjectRunSpace != null && context.AssociatedObjectRunSpace.tableRowReferences.ContainsTable(table, ownerRunSpace, level))
					{
						foundRunSpace = context.AssociatedObjectRunSpace;
						return context.AssociatedObjectRunSpace.tableRowReferences;
					}
					if (run?.IncludeContextObjectInTableReferenceSearches() == true)
					{
						if (context?.ContextElementRunSpace != null && context.ContextElementRunSpace.tableRowReferences.ContainsTable(table, ownerRunSpace, level))
						{
							foundRunSpace = context.ContextElementRunSpace;
							return context.ContextElementRunSpace.tableRowReferences;
						}
					}
					if (run?.IncludeStaticAgentObjectInTableReferenceSearches() == true)
					{
						// Only a PopulationAgent associated object leads to a parent population; a
						// null ParentPopulation makes the comparison false and ends this step.
						PopulationAgent agent = context?.AssociatedObjectRunSpace as PopulationAgent;
						if (agent != null && agent.ParentPopulation?.tableRowReferences.ContainsTable(table, ownerRunSpace, level) == true)
						{
							foundRunSpace = agent.ParentPopulation;
							return agent.ParentPopulation.tableRowReferences;
						}
					}
				}
				else
				{
					if (context?.AssociatedObjectRunSpace != null && context.AssociatedObjectRunSpace.tableRowReferences.ContainsTable(table, ownerRunSpace, level))
					{
						foundRunSpace = context.AssociatedObjectRunSpace;
						return context.AssociatedObjectRunSpace.tableRowReferences;
					}
					if (elementRunSpace != null && elementRunSpace.tableRowReferences.ContainsTable(table, ownerRunSpace, level))
					{
						foundRunSpace = elementRunSpace;
						return elementRunSpace.tableRowReferences;
					}
					TokenRunSpace2 token = context as TokenRunSpace2;
					if (token != null && token.tableRowReferences.ContainsTable(table, ownerRunSpace, level))
					{
						foundRunSpace = token;
						return token.tableRowReferences;
					}
				}
			}
			// Reached when table is null or no candidate holds it; the returned cache is not
			// checked with ContainsTable. Example: run is null, the context is a token whose
			// associated object is a PopulationAgent, and no cache holds the table. The three
			// short-search checks fail, and the agent's cache is returned with foundRunSpace set
			// to the agent.
			if (context?.AssociatedObjectRunSpace is PopulationAgent populationAgent)
			{
				foundRunSpace = populationAgent;
				return populationAgent.tableRowReferences;
			}
			if (context is TokenRunSpace2 tokenRunSpace)
			{
				foundRunSpace = tokenRunSpace;
				return tokenRunSpace.tableRowReferences;
			}
			foundRunSpace = elementRunSpace;
			// Null only when elementRunSpace is null and neither earlier fallback applied;
			// CountLines and RowSetFence both handle a null result.
			return elementRunSpace?.tableRowReferences;
		}
		/// <summary>
		/// Counts through the resolved cache, traced under the name "NumLines"; when no cache is
		/// found, counting falls to the table itself.
		/// </summary>
		public static int CountLines(BoundTable table, ExecutionContext context, ElementRunSpace elementRunSpace, ModelRun run, ObjectRunSpace ownerRunSpace)
		{
			if (FindFenceOut(table, ownerRunSpace, context, elementRunSpace, run, StatisticsLevel.Level0, "NumLines") is RunSpaceTableCache cache)
			{
				return cache.CountRows(table, ownerRunSpace);
			}
			return table.CountTableRows(ownerRunSpace);
		}
	}
	/// <summary>
	/// Pooled disposable scope over one resolved table or repeating group. FencePool.RentRowSetFull
	/// calls Initialize on every rental, which overwrites all fields except pool and handle;
	/// Dispose resets handle to its default.
	/// </summary>
	internal sealed class RowSetFence : IDisposable
	{
		private BoundTable table;

		private ObjectRunSpace ownerRunSpace;

		private ExecutionContext context;

		private ElementRunSpace elementRunSpace;

		private RepeatGroup repeatGroup;

		private readonly FencePool pool;

		private FenceHandle handle;

		private FenceToken token;
		internal RowSetFence(ExecutionContext context, ElementRunSpace tableRunSpace, bool mapToTableRefs, BoundTable table, ObjectRunSpace ownerRunSpace, ElementRunSpace elementRunSpace, RepeatGroup repeatGroup, FenceToken token, FencePool pool)
		{
			this.pool = pool;
			Initialize(context, tableRunSpace, mapToTableRefs, table, ownerRunSpace, elementRunSpace, repeatGroup, token);
		}
		/// <summary>
		/// With mapToTableRefs, the handle normally comes from tableRunSpace's cache. The cache of
		/// a TransferNode's node-input context is used instead only when tableRunSpace lacks the
		/// table, the run permits the search (or is null), and that other cache holds the table.
		/// Without mapToTableRefs, FindFenceOut chooses the cache, and the context's own cache is
		/// used if it returns null. A null tableRunSpace or context opens no handle.
		/// </summary>
		internal void Initialize(ExecutionContext context, ElementRunSpace tableRunSpace, bool mapToTableRefs, BoundTable table, ObjectRunSpace ownerRunSpace, ElementRunSpace elementRunSpace, RepeatGroup repeatGroup, FenceToken token)
		{
			this.context = context;
			this.table = table;
			this.ownerRunSpace = ownerRunSpace;
			this.elementRunSpace = elementRunSpace;
			this.repeatGroup = repeatGroup;
			this.token = token;
			if (mapToTableRefs)
			{
				if (tableRunSpace != null)
				{
					ModelRun run = ownerRunSpace?.GetRunContext();
					if (this.table != null && (run == null || run.SearchAssociatedObjectsOfCandidateObjectsForTableReferences()) && !tableRunSpace.tableRowReferences.ContainsTable(this.table, this.ownerRunSpace, StatisticsLevel.Level0))
					{
						RunSpaceTableCache cache = (tableRunSpace as TransferNode)?.GetNodeInput()?.GetContext()?.tableRowReferences;
						if (cache?.ContainsTable(this.table, this.ownerRunSpace, StatisticsLevel.Level0) == true)
						{
							handle = OpenHandle(cache);
							// Returns early so the tableRunSpace handle below does not replace the
							// one just opened.
							return;
						}
					}
					handle = OpenHandle(tableRunSpace.tableRowReferences);
				}
			}
			else if (this.context != null)
			{
				// A token from FenceToken.CreateWithMarker has kind Option1, which makes every
				// ContainsTable check in the lookup use StatisticsLevel.Level1 instead of Level0.
				RunSpaceTableCache found = FenceLookup.FindFenceOut(this.table, this.ownerRunSpace, this.context, this.elementRunSpace, ownerRunSpace?.GetRunContext(), (token.Kind() == StatisticsOption.Option1) ? StatisticsLevel.Level1 : StatisticsLevel.Level0, "Table Set Row Fence Initialization");
				handle = OpenHandle(found ?? this.context.GetTableRowReferences());
			}
		}
		/// <summary>
		/// A null table means the fence was rented for a repeating group, as RentRowSetForAccess
		/// does, so the cache resolves that group rather than a table.
		/// </summary>
		private FenceHandle OpenHandle(RunSpaceTableCache cache)
		{
			if (table == null)
			{
				return cache.ResolveRepeating(repeatGroup, ownerRunSpace, token, pool);
			}
			return cache.ResolveTable(table, ownerRunSpace, token, context, pool);
		}
		[SpecialName]
		public int CurrentIndex()
		{
			return handle.Index();
		}
		public string FenceLabel => handle.Label();

		[SpecialName]
		public bool HasHandle()
		{
			// False for the default handle, which a fence holds after Dispose or when Initialize
			// opened nothing.
			return handle.Disposable() != null;
		}
		/// <summary>
		/// Releases the handle's resource, then clears handle so a reused instance that opens
		/// nothing reports no handle, then pushes itself back to the pool. With a null pool the
		/// instance is simply not reused.
		/// </summary>
		public void Dispose()
		{
			if (handle.Disposable() != null)
			{
				handle.Disposable().Dispose();
			}
			handle = default(FenceHandle);
			pool?.ReturnRowSet(this);
		}
	}
}
