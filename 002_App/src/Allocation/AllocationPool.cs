/*
 * Keeps released MaterialAllocation objects on a stack for reuse. Rent pops one, or creates one
 * when the stack is empty, and attaches it to a unit and key. Return releases it before pushing it
 * back.
 */
using System.Collections.Generic;

namespace Allocation
{
	internal sealed class AllocationPool
	{
		internal MaterialAllocation Rent(AllocationUnit unit, string text)
		{
			MaterialAllocation allocation;
			bool flag = this.pool.Count == 0;
			if (flag)
			{
				allocation = new MaterialAllocation();
			}
			else
			{
				allocation = this.pool.Pop();
			}
			allocation.Attach(unit, text);
			return allocation;
		}

		internal void Return(MaterialAllocation allocation)
		{
			allocation.Release();
			this.pool.Push(allocation);
		}

		private readonly Stack<MaterialAllocation> pool = new Stack<MaterialAllocation>();
	}
}
