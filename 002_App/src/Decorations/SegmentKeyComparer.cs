/*
 * Treats two placed values as equal exactly when their locations are equal, and hashes only the
 * location so hashing agrees with equality.
 */
using System.Collections.Generic;

#nullable enable
namespace Decorations
{
    internal class SegmentKeyComparer : IEqualityComparer<Schedules.PlacedValue>
    {
        public bool Equals(Schedules.PlacedValue first, Schedules.PlacedValue second)
        {
            return first.Location.Equals(second.Location);
        }

        public int GetHashCode(Schedules.PlacedValue value)
        {
            return value.Location.GetHashCode();
        }
    }
}
