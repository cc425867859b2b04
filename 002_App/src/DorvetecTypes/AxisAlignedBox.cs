using System;

namespace DorvetecTypes
{
    /// <summary>
    /// A box with faces parallel to the axes. A new box is empty (not finite) until a point or
    /// extents are given; merging an empty box changes nothing.
    /// </summary>
    internal class AxisAlignedBox
    {
        private Vector3 minimum;
        private Vector3 maximum;
        private bool isFinite;

        /// <summary>
        /// Leaves the box empty: IsFinite stays false until SetExtents or Merge is called.
        /// </summary>
        public AxisAlignedBox()
        {
        }

        public AxisAlignedBox(Vector3 minimum, Vector3 maximum)
        {
            SetExtents(minimum, maximum);
        }

        public bool IsFinite => isFinite;

        public Vector3 Minimum => minimum;

        public Vector3 Maximum => maximum;

        /// <summary>
        /// An empty box reports a zero center and size, the same as a box around a single point at
        /// the origin.
        /// </summary>
        public Vector3 Center => isFinite ? (minimum + maximum) * 0.5 : Vector3.ZERO;

        public Vector3 Size => isFinite ? maximum - minimum : Vector3.ZERO;

        public Vector3 HalfSize => isFinite ? (maximum - minimum) * 0.5 : Vector3.ZERO;

        /// <summary>
        /// Extents are taken as given. If any min exceeds its max, Contains is false everywhere.
        /// </summary>
        public void SetExtents(Vector3 min, Vector3 max)
        {
            minimum = min;
            maximum = max;
            isFinite = true;
        }

        public void Merge(Vector3 point)
        {
            // The first point becomes both corners, giving a zero-size box at that point.
            if (!isFinite)
            {
                SetExtents(point, point);
                return;
            }
            minimum = new Vector3(Math.Min(minimum.x, point.x), Math.Min(minimum.y, point.y), Math.Min(minimum.z, point.z));
            maximum = new Vector3(Math.Max(maximum.x, point.x), Math.Max(maximum.y, point.y), Math.Max(maximum.z, point.z));
        }

        public void Merge(AxisAlignedBox other)
        {
            if (other == null || !other.isFinite)
            {
                return;
            }
            // Merging the two corners is enough, because they bound every point of the other box.
            Merge(other.minimum);
            Merge(other.maximum);
        }

        public bool Contains(Vector3 point)
        {
            // Points on the faces count as inside; an empty box contains nothing.
            return isFinite
                && point.x >= minimum.x && point.x <= maximum.x
                && point.y >= minimum.y && point.y <= maximum.y
                && point.z >= minimum.z && point.z <= maximum.z;
        }
    }
}
