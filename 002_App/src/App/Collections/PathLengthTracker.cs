/*
 * Reports how much of a traveling entity's current route remains, as the sum of per-link values
 * that each link's node computes with ComputeFlowLimit. The per-link values are cached in Times as
 * running totals. The cache is rebuilt by CheckRoute whenever the entity's primary table is no
 * longer the same object as the cached Route. RemainingLength then reads the cache using the
 * entity's sequence index: an index of 0 or less gives the whole total, and an index k gives the
 * total minus the first k links.
 */
using System;

using Dorvetec;
using Dorvetec.DorvetecEnums;

namespace App.Collections
{
    /// <summary>
    /// Helper class that tracks what remains of the entity's current route.
    /// </summary>
    internal class PathLengthTracker
    {
        public PathLengthTracker(Nodes.TravelingEntity entity)
        {
            this.RuntimeEntity = entity;
        }

        public double RemainingLength
        {
            get
            {
                // With no primary table there is no route, so zero remains.
                if (this.RuntimeEntity.tableRowReferences.PrimaryTable() == null)
                {
                    return 0.0;
                }

                // This is a reference comparison, so the cache is rebuilt only when the entity
                // moves to a different table object, not when a value inside the same table
                // changes.
                if (!object.ReferenceEquals(this.Route, this.RuntimeEntity.tableRowReferences.PrimaryTable()))
                {
                    this.CheckRoute();
                }

                // A route with no rows gives NaN, which is kept apart from the 0.0 returned when
                // there is no route at all.
                if (this.Times.Length == 0)
                {
                    return double.NaN;
                }

                // Current Link
                if (this.RuntimeEntity.GetSequenceIndex() <= 0)
                {
                    // Worked example: link values 2, 3 and 5 give Times = {2, 5, 10}, so an index
                    // of 0 or below returns the whole 10.
                    return this.Times[this.Times.Length - 1];
                }

                // Between links
                if (this.RuntimeEntity.GetSequenceIndex() <= this.Times.Length)
                {
                    // With Times = {2, 5, 10}, index 2 returns 10 - Times[1] = 5, and index 3
                    // (equal to Length) returns 0. Any index above Length falls through to NaN.
                    return this.Times[this.Times.Length - 1] - this.Times[this.RuntimeEntity.GetSequenceIndex() - 1];
                }

                // Invalid
                return double.NaN;
            }
        }

        /// <summary>
        /// Figure out how long each link takes in the current route
        /// </summary>
        private void CheckRoute()
        {
            this.Route = this.RuntimeEntity.tableRowReferences.PrimaryTable();
            this.Network = this.RuntimeEntity.tableRowReferences.ActiveRunSpace();
            // There is one slot per row of the route in the entity's active run space.
            this.Times = new double[this.RuntimeEntity.tableRowReferences.CountRows(this.Route, this.RuntimeEntity.tableRowReferences.ActiveRunSpace())];
            double dLocalTime = 0.0;
            double sum = 0.0;

            for (int nKey = 0; nKey < this.Times.Length; nKey++)
            {
                DataTable2.PooledRunSpace processContext = ((LogExpressions.ElementRunSpace)this.RuntimeEntity).GetRunContext().GetTokenRunSpacePool().Acquire(this.RuntimeEntity, null, this.RuntimeEntity.ParentRunSpace, null);
                try
                {
                    // Renting a fence with token nKey ties processContext to row nKey of the
                    // route, so ResolveNodeFor returns that link's node.
                    using (Descriptors.RowSetFence data = ((LogExpressions.ElementRunSpace)this.RuntimeEntity).GetRunContext().GetFencePool().RentRowSet(processContext, this.Route, this.Network, null, (Descriptors.FenceToken)nKey))
                    {
                        Nodes.TransferNode linkData = this.RuntimeEntity.ResolveNodeFor(processContext);
                        if (linkData != null)
                        {
                            dLocalTime = linkData.ComputeFlowLimit(this.RuntimeEntity);
                            sum += dLocalTime;
                            // Each slot stores the running sum up to and including this link, not
                            // the link's own value.
                            this.Times[nKey] = sum;
                        }
                    }
                }
                finally
                {
                    // The pooled run space is disposed in finally, so each per-link acquisition is
                    // returned even if node resolution throws.
                    if (processContext != null)
                    {
                        ((IDisposable)processContext).Dispose();
                    }
                }
            }
        }

        Nodes.TravelingEntity RuntimeEntity;
        /// <summary>
        /// The route the cache was built for. It is compared by reference in RemainingLength.
        /// </summary>
        Tables.BoundTable Route;
        Storage.ObjectRunSpace Network;
        /// <summary>
        /// These are cumulative link values: Times[i] is the sum for links 0 through i.
        /// </summary>
        double[] Times;
    }
}
