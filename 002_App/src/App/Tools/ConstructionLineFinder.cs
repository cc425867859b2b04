/*
 * Finds, for a query point, the facility node whose x is closest and the one whose z is closest,
 * within ten pixels, and returns them as a VectorRange. The constructor copies the node locations
 * once. Each call with a state refreshes two sorted copies of the points inside the visible area,
 * but only when that area has changed. It then binary-searches both copies for the query point and
 * lets FindNearest pick a neighbour along each axis, breaking ties on the other axis.
 */
using DorvetecTypes;
using System;
using System.Collections.Generic;
using System.Linq;

#nullable enable
namespace App.Tools
{
    internal class ConstructionLineFinder : Behaviors.IConstructionLineSource
    {
        /// <summary>
        /// Every facility node location, fixed at construction; the two sorted arrays below are
        /// filtered from it.
        /// </summary>
        private readonly DorvetecTypes.Vector3[] allPoints;

        /// <summary>
        /// Visible points sorted by x; null until the first call with a state reaches UpdateBounds,
        /// so the binary searches depend on that call running first.
        /// </summary>
        private DorvetecTypes.Vector3[] pointsByX;

        /// <summary>
        /// The same visible points sorted by z, kept as a separate copy so each array holds its own
        /// order.
        /// </summary>
        private DorvetecTypes.Vector3[] pointsByZ;

        /// <summary>
        /// The last visible area seen by UpdateBounds; filtering and sorting are redone only when
        /// the new min or max differs from these.
        /// </summary>
        private DorvetecTypes.Vector3 lastMin = new DorvetecTypes.Vector3(double.NaN, double.NaN, double.NaN);

        private DorvetecTypes.Vector3 lastMax = new DorvetecTypes.Vector3(double.NaN, double.NaN, double.NaN);

        public ConstructionLineFinder(Storage.ObjectDefinition definition)
        {
            allPoints = (from node in definition.FacilityNodes
                         select new DorvetecTypes.Vector3(node.Location.X, node.Location.Y, node.Location.Z)).ToArray<DorvetecTypes.Vector3>();
        }

        public Behaviors.VectorRange GetConstructionLinesFor(DorvetecTypes.Vector3 point, Behaviors.CollectionState? state)
        {
            // Without a collection state there is no visible area or pixel size, so neither axis
            // yields a point.
            if (state == null)
            {
                DorvetecTypes.Vector3? vector = null;
                DorvetecTypes.Vector3? vector2 = null;
                return new Behaviors.VectorRange(vector, vector2);
            }
            Tuple<DorvetecTypes.Vector3, DorvetecTypes.Vector3> tuple = state.GetVisibleArea();
            // This must run before the searches, since it rebuilds the sorted arrays they read.
            UpdateBounds(tuple.Item1, tuple.Item2);
            // BinarySearch returns the index of a point with equal x, or the bitwise complement of
            // the first larger entry; FindNearest decodes both forms.
            int indexX = Array.BinarySearch<DorvetecTypes.Vector3>(pointsByX, point, new XAxisComparer());
            int indexZ = Array.BinarySearch<DorvetecTypes.Vector3>(pointsByZ, point, new ZAxisComparer());
            // The snapping reach is ten pixels in world units: with a pixel size of 0.5, a node
            // counts only when its coordinate differs by less than 5.
            double maxDistance = state.GetPixelSize() * 10.0;
            // Nearest by x, with ties on x broken by the smallest z gap; the next line swaps the
            // roles of the two axes.
            DorvetecTypes.Vector3? vector3 = FindNearest(point, pointsByX, indexX, maxDistance, (DorvetecTypes.Vector3 s) => s.x, (DorvetecTypes.Vector3 s) => s.z);
            DorvetecTypes.Vector3? vector4 = FindNearest(point, pointsByZ, indexZ, maxDistance, (DorvetecTypes.Vector3 s) => s.z, (DorvetecTypes.Vector3 s) => s.x);
            return new Behaviors.VectorRange(vector3, vector4);
        }

        private void UpdateBounds(DorvetecTypes.Vector3 min, DorvetecTypes.Vector3 max)
        {
            if (!(min == lastMin) || !(max == lastMax))
            {
                lastMin = min;
                lastMax = max;
                DorvetecTypes.AxisAlignedBox bounds = new DorvetecTypes.AxisAlignedBox();
                // The two merged corners span the visible x and z range with y from -1 to 1, so
                // the filter also keeps only points in that band.
                bounds.Merge(new DorvetecTypes.Vector3(lastMin.x, 1.0, lastMin.z));
                bounds.Merge(new DorvetecTypes.Vector3(lastMax.x, -1.0, lastMax.z));
                DorvetecTypes.Vector3[] array = (from p in allPoints
                                              where bounds.Contains(p)
                                              select p).ToArray<DorvetecTypes.Vector3>();
                pointsByX = array;
                pointsByZ = new DorvetecTypes.Vector3[pointsByX.Length];
                Array.Copy(pointsByX, pointsByZ, pointsByX.Length);
                Array.Sort<DorvetecTypes.Vector3>(pointsByX, (DorvetecTypes.Vector3 u, DorvetecTypes.Vector3 w) => u.x.CompareTo(w.x));
                Array.Sort<DorvetecTypes.Vector3>(pointsByZ, (DorvetecTypes.Vector3 u, DorvetecTypes.Vector3 w) => u.z.CompareTo(w.z));
            }
        }

        /// <summary>
        /// Looks at one neighbour of best in the sorted array. If it shares best's along value, it
        /// replaces best when its across gap is smaller, and true lets the caller keep walking. A
        /// different along value returns false and ends the run of equal values, which the sort
        /// keeps contiguous.
        /// </summary>
        private static bool TryImproveNeighbor(DorvetecTypes.Vector3 point, DorvetecTypes.Vector3[] sorted, int index, ref double bestDistance, ref DorvetecTypes.Vector3 best, Func<DorvetecTypes.Vector3, double> along, Func<DorvetecTypes.Vector3, double> across)
        {
            if (along(sorted[index]) == along(best))
            {
                DorvetecTypes.Vector3 vector = sorted[index];
                double distance = Math.Abs(across(vector) - across(point));
                if (distance < bestDistance)
                {
                    best = vector;
                    bestDistance = distance;
                }
            }
            else
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Chooses between the array entries on either side of the search position by along
        /// distance, returning null when the array is empty or the chosen side is not under
        /// maxDistance.
        /// </summary>
        private static DorvetecTypes.Vector3? FindNearest(DorvetecTypes.Vector3 point, DorvetecTypes.Vector3[] sorted, int index, double maxDistance, Func<DorvetecTypes.Vector3, double> along, Func<DorvetecTypes.Vector3, double> across)
        {
            DorvetecTypes.Vector3? vector = default(DorvetecTypes.Vector3?);
            if (sorted.Length == 0)
            {
                return vector;
            }
            int lower = -1;
            int upper = -1;
            // A negative index holds the insertion point as its complement. Example: x values 2,
            // 4, 7 and a query at 5 give ~2, so lower is 1 (x 4) and upper is 2 (x 7).
            if (index < 0)
            {
                index = ~index;
                // Before the first entry or after the last, only one neighbour exists, so lower
                // and upper both point at it.
                if (index == 0)
                {
                    lower = 0;
                    upper = 0;
                }
                else
                {
                    if (index == sorted.Length)
                    {
                        lower = sorted.Length - 1;
                        upper = sorted.Length - 1;
                    }
                    else
                    {
                        lower = index - 1;
                        upper = index;
                    }
                }
            }
            else
            {
                // An exact hit may land anywhere in a run of equal values; the walks below cover
                // the rest of the run.
                lower = index;
                upper = index;
            }
            DorvetecTypes.Vector3 lowerPoint = sorted[lower];
            DorvetecTypes.Vector3 upperPoint = sorted[upper];
            double lowerAlong = Math.Abs(along(lowerPoint) - along(point));
            double upperAlong = Math.Abs(along(upperPoint) - along(point));
            double lowerAcross = Math.Abs(across(lowerPoint) - across(point));
            // Walks down through entries with the same along value as lowerPoint, keeping the one
            // nearest across; the loop after it does the same upward.
            for (int i = lower - 1; i >= 0; i--)
            {
                if (!TryImproveNeighbor(point, sorted, i, ref lowerAcross, ref lowerPoint, along, across))
                {
                    break;
                }
            }
            double upperAcross = Math.Abs(across(upperPoint) - across(point));
            for (int j = upper + 1; j < sorted.Length; j++)
            {
                if (!TryImproveNeighbor(point, sorted, j, ref upperAcross, ref upperPoint, along, across))
                {
                    break;
                }
            }
            // Continuing the example with maxDistance 5, lowerAlong 1 beats upperAlong 2, so the
            // node at x 4 is returned.
            if (lowerAlong < upperAlong && lowerAlong < maxDistance)
            {
                vector = new DorvetecTypes.Vector3?(lowerPoint);
            }
            else
            {
                if (upperAlong < lowerAlong && upperAlong < maxDistance)
                {
                    vector = new DorvetecTypes.Vector3?(upperPoint);
                }
                else
                {
                    // Equal along distances fall back to the smaller across gap, and upper wins a
                    // tie; this is always the case when lower and upper are the same index.
                    if (upperAlong == lowerAlong && lowerAlong < maxDistance)
                    {
                        if (lowerAcross < upperAcross)
                        {
                            vector = new DorvetecTypes.Vector3?(lowerPoint);
                        }
                        else
                        {
                            vector = new DorvetecTypes.Vector3?(upperPoint);
                        }
                    }
                }
            }
            return vector;
        }

        /// <summary>
        /// Comparers for BinarySearch, ordering on x and z the same way as the sorts in
        /// UpdateBounds.
        /// </summary>
        private class XAxisComparer : IComparer<DorvetecTypes.Vector3>
        {
            public int Compare(DorvetecTypes.Vector3 first, DorvetecTypes.Vector3 second)
            {
                return first.x.CompareTo(second.x);
            }
        }

        private class ZAxisComparer : IComparer<DorvetecTypes.Vector3>
        {
            public int Compare(DorvetecTypes.Vector3 first, DorvetecTypes.Vector3 second)
            {
                return first.z.CompareTo(second.z);
            }
        }
    }
}
