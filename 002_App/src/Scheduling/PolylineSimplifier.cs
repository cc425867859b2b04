/*
 * Marks which points of a polyline to keep. Each range is split at its point farthest from the
 * line through the range's two ends, for as long as that distance exceeds the tolerance. Inputs
 * with fewer than three points, or a tolerance that is not positive, keep every point.
 */
using System;
using System.Collections;

namespace Scheduling
{
	internal static class PolylineSimplifier<T>
	{
		public static BitArray Simplify(System.Collections.Generic.IList<T> points, Double tolerance, Func<T, Double> getX, Func<T, Double> getY)
		{
			var keep = new BitArray(points.Count);
			if (points.Count < 3 || tolerance <= 0)
			{
				keep.SetAll(true);
				return keep;
			}
			var first = 0;
			var last = points.Count - 1;
			keep[first] = true;
			keep[last] = true;
			SimplifyRange(points, getX, getY, first, last, tolerance, keep);
			return keep;
		}

		static void SimplifyRange(System.Collections.Generic.IList<T> points, Func<T, Double> getX, Func<T, Double> getY, Int32 start, Int32 end, Double tolerance, BitArray keep)
		{
			var maxHeight = Double.MinValue;
			var maxIndex = -1;
			for (var i = start + 1; i < end; i++)
			{
				var height = TriangleHeight(points[start], points[end], points[i], getX, getY);
				if (height > maxHeight)
				{
					maxHeight = height;
					maxIndex = i;
				}
			}
			// Both halves share maxIndex, so that point stays kept. A range with no interior
			// points never enters the loop and keeps only its ends.
			if (maxHeight > tolerance && maxIndex > 0)
			{
				keep[maxIndex] = true;
				SimplifyRange(points, getX, getY, start, maxIndex, tolerance, keep);
				SimplifyRange(points, getX, getY, maxIndex, end, tolerance, keep);
				return;
			}
			keep[start] = true;
			keep[end] = true;
		}

		internal static Double TriangleHeight(T a, T b, T point, Func<T, Double> getX, Func<T, Double> getY)
		{
			// The shoelace area doubled and divided by the base gives the height. For example,
			// a=(0,0), b=(4,0), point=(1,3) gives area 6, so the height is 6/4*2=3.
			var area = Math.Abs(0.5 * (getX(a) * getY(b) + getX(b) * getY(point) + getX(point) * getY(a) - getX(b) * getY(a) - getX(point) * getY(b) - getX(a) * getY(point)));
			var baseLength = Math.Sqrt(Math.Pow(getX(a) - getX(b), 2) + Math.Pow(getY(a) - getY(b), 2));
			if (baseLength == 0)
				return Math.Sqrt(Math.Pow(getX(point) - getX(a), 2) + Math.Pow(getY(point) - getY(a), 2));
			return area / baseLength * 2;
		}
	}
}
