/*
 * Walks from a cost center up its chain of ParentCostCenter links, as a struct enumerable and
 * enumerator, so foreach needs no separate iterator class.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Expressions2
{
    /// <summary>
    /// Current is the starting cost center before the first MoveNext. Because foreach calls
    /// MoveNext first, the start is skipped and only its ancestors are yielded, ending when a
    /// parent is null.
    /// </summary>
    internal struct CostCenterEnumerator : IEnumerator<ICostCenter>, IEnumerator, IDisposable
    {
        private ICostCenter current;

        ICostCenter IEnumerator<ICostCenter>.Current => GetCurrentCostCenter();

        object IEnumerator.Current => GetCurrentCostCenter();

        public CostCenterEnumerator(ICostCenter costCenter)
        {
            current = costCenter;
        }

        /// <summary>
        /// Returns false once current is null, and keeps returning false on later calls.
        /// </summary>
        public bool MoveToParent()
        {
            if (current == null)
            {
                return false;
            }

            current = current.ParentCostCenter;
            return current != null;

        }

        public ICostCenter GetCurrentCostCenter()
        {
            return current;
        }

        public void Dispose()
        {
        }

        bool IEnumerator.MoveNext()
        {
            return MoveToParent();
        }

        /// <summary>
        /// Reset throws NotSupportedException because the starting cost center is not kept once the
        /// enumerator has moved.
        /// </summary>
        void IEnumerator.Reset()
        {
            throw new NotSupportedException();
        }
    }

    internal struct CostCenterEnumerable : IEnumerable<ICostCenter>, IEnumerable
    {
        private readonly ICostCenter start;

        public CostCenterEnumerable(ICostCenter costCenter)
        {
            start = costCenter;
        }

        public CostCenterEnumerator CreateEnumerator()
        {
            return new CostCenterEnumerator(start);
        }

        IEnumerator<ICostCenter> IEnumerable<ICostCenter>.GetEnumerator()
        {
            return CreateEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return CreateEnumerator();
        }
    }
}
