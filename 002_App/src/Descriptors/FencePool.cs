/*
 * Keeps free lists of four reusable scope types so a run can rent them without allocating each
 * time. Each Rent method pops a returned instance and re-initializes it with the new arguments, or
 * constructs a new one that holds this pool. The matching Return method pushes the instance back;
 * RowSetFence.Dispose does this for row-set fences. Because stacks are used, the most recently
 * returned instance is the next one rented.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using App.Experiments;
using Calendars;
using LogExpressions;
using Storage;
using Tables;
using static Descriptors.TableReferenceTracker;
using ExecutionContext = Calendars.ExecutionContext;

namespace Descriptors
{
	internal class FencePool
	{
		private readonly ModelRun run;
		private readonly Stack<RowSetFence> rowSets = new Stack<RowSetFence>();
		private readonly Stack<OutputReferenceScope> cursors = new Stack<OutputReferenceScope>();
		private readonly Stack<ReferenceScope> fences = new Stack<ReferenceScope>();
		private readonly Stack<TableScope> fenceWrappers = new Stack<TableScope>();
		public FencePool(ModelRun run)
		{
			this.run = run;
		}

		[SpecialName]
		private ModelRun Run()
		{
			return run;
		}
		/// <summary>
		/// Neither maps to table references nor supplies a table run space, so the fence finds its
		/// cache through FindFenceOut.
		/// </summary>
		internal RowSetFence RentRowSet(ExecutionContext context, BoundTable table, ObjectRunSpace ownerRunSpace, ElementRunSpace elementRunSpace, FenceToken token)
		{
			return RentRowSetFull(context, null, mapToTableRefs: false, table, ownerRunSpace, elementRunSpace, null, token);
		}
		/// <summary>
		/// Passes a null table, so the fence's OpenHandle resolves repeatGroup instead of a table.
		/// </summary>
		internal RowSetFence RentRowSetForAccess(ExecutionContext tokenRunSpace, RepeatGroup repeatGroup, ObjectRunSpace tableOwnerRunSpace, FenceToken token)
		{
			return RentRowSetFull(tokenRunSpace, null, mapToTableRefs: false, null, tableOwnerRunSpace, null, repeatGroup, token);
		}
		/// <summary>
		/// A reused fence keeps the pool it was constructed with; Initialize replaces only the
		/// per-rental arguments.
		/// </summary>
		internal RowSetFence RentRowSetFull(ExecutionContext context, ElementRunSpace tableRunSpace, bool mapToTableRefs, BoundTable table, ObjectRunSpace ownerRunSpace, ElementRunSpace elementRunSpace, RepeatGroup repeatGroup, FenceToken token)
		{
			if (rowSets.Count > 0)
			{
				RowSetFence rowSet = rowSets.Pop();
				rowSet.Initialize(context, tableRunSpace, mapToTableRefs, table, ownerRunSpace, elementRunSpace, repeatGroup, token);
				return rowSet;
			}
			return new RowSetFence(context, tableRunSpace, mapToTableRefs, table, ownerRunSpace, elementRunSpace, repeatGroup, token, this);
		}
		internal void ReturnRowSet(RowSetFence rowSet)
		{
			rowSets.Push(rowSet);
		}
		/// <summary>
		/// Same pop-or-construct pattern as RentRowSetFull; a popped ReferenceScope is
		/// re-initialized with every argument of the new rental.
		/// </summary>
		internal ReferenceScope RentFence(TableReferenceTracker tracker, BoundTable table, ObjectRunSpace ownerRunSpace, int firstIndex, int secondIndex, ExecutionContext context, bool flag, BoundTable relatedTable, BoundTable otherTable, ObjectRunSpace otherRunSpace, string label)
		{
			if (fences.Count > 0)
			{
				ReferenceScope fence = fences.Pop();
				fence.Initialize(tracker, table, ownerRunSpace, firstIndex, secondIndex, context, flag, relatedTable, otherTable, otherRunSpace, label);
				return fence;
			}
			return new ReferenceScope(tracker, table, ownerRunSpace, firstIndex, secondIndex, context, flag, relatedTable, otherTable, otherRunSpace, label, this);
		}
		internal void ReturnFence(ReferenceScope fence)
		{
			fences.Push(fence);
		}
		/// <summary>
		/// A reused wrapper is only re-attached to the new tracker, so nothing else carries over
		/// from how it was created.
		/// </summary>
		internal TableScope RentFenceWrapper(TableReferenceTracker tracker)
		{
			if (fenceWrappers.Count > 0)
			{
				TableScope wrapper = fenceWrappers.Pop();
				wrapper.Attach(tracker);
				return wrapper;
			}
			return new TableScope(this, tracker);
		}
		internal void ReturnFenceWrapper(TableScope wrapper)
		{
			fenceWrappers.Push(wrapper);
		}
		internal OutputReferenceScope RentCursor(TableReferenceTracker tracker, OutputReference reference)
		{
			if (cursors.Count > 0)
			{
				OutputReferenceScope cursor = cursors.Pop();
				cursor.Attach(tracker, reference);
				return cursor;
			}
			return new OutputReferenceScope(tracker, reference, this);
		}
		internal void ReturnCursor(OutputReferenceScope cursor)
		{
			cursors.Push(cursor);
		}
	}
	/// <summary>
	/// Immutable result of opening a cache: the resource to dispose, an index and a label. Its
	/// default value, with a null disposable, means no handle is open; RowSetFence tests for this
	/// in HasHandle and Dispose.
	/// </summary>
	internal readonly struct FenceHandle
	{
		private readonly IDisposable disposable;

		private readonly int index;

		private readonly string label;
		public FenceHandle(IDisposable disposable, int index, string label)
		{
			this.disposable = disposable;
			this.index = index;
			this.label = label;
		}

		[SpecialName]
		public IDisposable Disposable()
		{
			return disposable;
		}

		[SpecialName]
		public int Index()
		{
			return index;
		}

		[SpecialName]
		public string Label()
		{
			return label;
		}
	}
}
