/*
 * RecordTable maps non-negative indices to RecordCell objects and returns null for negative ones.
 * Indices 0–31 are built up front in an array, and larger ones are created on first lookup and
 * kept in a dictionary, so each index always returns the same cell. Each cell is constructed from
 * (index + 9) * 345 and then given the table's current seed when Reseed has set one. While at
 * least one SuspendScope from BeginSuspend is undisposed, index 0 yields a separate cell instead
 * of the cached one; scopes nest by counting.
 */
using System;
using System.Collections.Generic;

namespace Routing
{
    /// <summary>
    /// Table of seeded cells looked up by index.
    /// </summary>
    internal class RecordTable
    {
        private const int CachedCellCount = 32;
        private readonly RecordCell pSuspendedCell;
        private int pSuspendDepth;
        private readonly RecordCell[] pCachedCells = new RecordCell[CachedCellCount];
        private readonly Dictionary<int, RecordCell> pExtraCells = new Dictionary<int, RecordCell>();
        /// <summary>
        /// A value of 1 means Reseed has not been called, and CreateCell skips reseeding in that
        /// case.
        /// </summary>
        private uint pSeed = 1u;

        public RecordTable()
        {
            for (int i = 0; i < pCachedCells.Length; i++)
            {
                pCachedCells[i] = this.CreateCell((uint)i);
            }
            // 2147483648 is one past the largest int index, so no lookup index produces this
            // cell's value; (2147483648 + 9) * 345 wraps in uint to 2147486753.
            pSuspendedCell = this.CreateCell(2147483648u);
        }
        /// <summary>
        /// While the returned scope is alive, index 0 yields a separate cell.
        /// </summary>
        public SuspendScope BeginSuspend()
        {
            return new SuspendScope(this);
        }
        private RecordCell CreateCell(uint index)
        {
            // Example: index 0 gives 9 * 345 = 3105, and index 1 gives 3450.
            RecordCell cell = new RecordCell((index + 9u) * 345u, false);
            if (pSeed != 1u)
            {
                cell.Reseed(pSeed);
            }
            return cell;
        }
        public RecordCell this[int index]
        {
            get
            {
                // Fast path taken only when no suspend scope is active; otherwise LookupCell
                // decides whether index 0 is redirected.
                if (index >= 0 && index < pCachedCells.Length && pSuspendDepth == 0)
                {
                    return pCachedCells[index];
                }
                return this.LookupCell(index);
            }
        }
        /// <summary>
        /// The stream with the index; the same cell as the indexer gives.
        /// </summary>
        public RecordCell GetStream(int index)
        {
            return this[index];
        }
        private RecordCell LookupCell(int index)
        {
            if (index >= 0)
            {
                if (pSuspendDepth > 0 && index == 0)
                {
                    return pSuspendedCell;
                }
                if (index < pCachedCells.Length)
                {
                    return pCachedCells[index];
                }
                RecordCell cell = null;
                // Created once and stored, so later lookups of the same index return the same
                // cell.
                if (!pExtraCells.TryGetValue(index, out cell))
                {
                    cell = this.CreateCell((uint)index);
                    pExtraCells[index] = cell;
                }
                return cell;
            }
            return null;
        }
        /// <summary>
        /// Reseed all cells in this table.
        /// </summary>
        public void Reseed(uint seed)
        {
            // The suspended cell is in neither collection, so this loop does not reseed it.
            foreach (RecordCell cell in pCachedCells)
            {
                if (cell != null)
                {
                    cell.Reseed(seed);
                }
            }
            foreach (KeyValuePair<int, RecordCell> entry in pExtraCells)
            {
                if (entry.Value != null)
                {
                    entry.Value.Reseed(seed);
                }
            }
            // Stored so that cells created lazily afterwards start with the same seed as the
            // existing ones.
            pSeed = seed;
        }
        /// <summary>
        /// A struct meant for a using block; each Dispose undoes one increment of the suspend
        /// depth.
        /// </summary>
        public struct SuspendScope : IDisposable
        {
            private readonly RecordTable pOwner;
            public SuspendScope(RecordTable owner)
            {
                pOwner = owner;
                pOwner.pSuspendDepth++;
            }
            public void Dispose()
            {
                pOwner.pSuspendDepth--;
            }
        }
    }
}
