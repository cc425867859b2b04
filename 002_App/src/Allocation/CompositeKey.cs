/*
 * Immutable three-string key with value equality, usable as a dictionary or set key: two keys are
 * equal when all three strings match by ordinal string equality, nulls included.
 */
using System;

namespace Allocation
{
    internal readonly struct CompositeKey : IEquatable<CompositeKey>
    {
        public readonly string First;
        public readonly string Second;
        public readonly string Third;

        public CompositeKey(string first, string second, string third)
        {
            First = first;
            Second = second;
            Third = third;
        }

        public override bool Equals(object obj)
        {
            return obj is CompositeKey other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Starts at 17 and, for each non-null part, multiplies by 23 then XORs that part's
            // hash; null parts are skipped, so (null, "a", null) and ("a", null, null) hash alike
            // yet compare unequal.
            int hash = 17;
            if (First != null)
            {
                hash = hash * 23 ^ First.GetHashCode();
            }
            if (Second != null)
            {
                hash = hash * 23 ^ Second.GetHashCode();
            }
            if (Third != null)
            {
                hash = hash * 23 ^ Third.GetHashCode();
            }
            return hash;
        }

        public bool Equals(CompositeKey other)
        {
            return First == other.First && Second == other.Second && Third == other.Third;
        }
    }
}
