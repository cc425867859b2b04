/*
 * Immutable pair of a link and a weight, whose equality compares the link by reference and the
 * weight by exact value.
 */
using System;
using Nodes;

namespace Localization
{
    internal struct WeightedLink : IEquatable<WeightedLink>
    {
        public readonly LinkElement2 Link;
        public readonly double Weight;

        public WeightedLink(LinkElement2 link, double weight)
        {
            Link = link;
            Weight = weight;
        }

        public override int GetHashCode()
        {
            // The hash combines both parts with XOR, so Link must be set or the call throws.
            return Link.GetHashCode() ^ Weight.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is WeightedLink))
            {
                return false;
            }
            WeightedLink other = (WeightedLink)obj;
            // Because this uses == on doubles, two NaN weights, which GetSplitAllocations gives
            // under SplitEvenly, never compare equal, so such a value is not equal even to itself.
            return ReferenceEquals(other.Link, Link) && other.Weight == Weight;
        }

        public bool Equals(WeightedLink other)
        {
            return ReferenceEquals(other.Link, Link) && other.Weight == Weight;
        }
    }
}
