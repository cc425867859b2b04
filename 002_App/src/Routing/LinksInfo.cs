/*
 * Holds an immutable pair of link references, a first and a last, and gives that pair value
 * semantics. Equality compares both elements with their default comparers, the hash code combines
 * both, ToString prints both, and Deconstruct unpacks the pair into two variables.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Routing
{
    internal readonly struct LinksInfo : IEquatable<LinksInfo>
    {
        private readonly Nodes.LinkElement2 firstLink;
        private readonly Nodes.LinkElement2 lastLink;

        public LinksInfo(Nodes.LinkElement2 firstLink, Nodes.LinkElement2 lastLink)
        {
            this.firstLink = firstLink;
            this.lastLink = lastLink;
        }

        public Nodes.LinkElement2 FirstLink
        {
            get
            {
                return firstLink;
            }
            // An init accessor can only be used during construction or in an object initializer,
            // so the pair cannot change after creation.
            init
            {
                firstLink = value;
            }
        }

        public Nodes.LinkElement2 LastLink
        {
            get
            {
                return lastLink;
            }
            init
            {
                lastLink = value;
            }
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("LinksInfo");
            builder.Append(" { ");
            // AppendMembers always returns true, so a space always comes before the closing brace,
            // giving text like "LinksInfo { FirstLink = a, LastLink = b }".
            if (AppendMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        private bool AppendMembers(StringBuilder builder)
        {
            builder.Append("FirstLink = ");
            builder.Append(FirstLink);
            builder.Append(", LastLink = ");
            builder.Append(LastLink);
            return true;
        }

        public static bool operator !=(LinksInfo left, LinksInfo right)
        {
            return !(left == right);
        }

        public static bool operator ==(LinksInfo left, LinksInfo right)
        {
            return left.Equals(right);
        }

        public override int GetHashCode()
        {
            // The first hash is multiplied before the second is added, so a swapped pair usually
            // hashes differently. A pair of two nulls hashes to 0.
            return EqualityComparer<Nodes.LinkElement2>.Default.GetHashCode(firstLink) * -1521134295 + EqualityComparer<Nodes.LinkElement2>.Default.GetHashCode(lastLink);
        }

        public override bool Equals(object obj)
        {
            // Null, or a boxed value of any other type, is unequal.
            return obj is LinksInfo && Equals((LinksInfo)obj);
        }

        public bool Equals(LinksInfo other)
        {
            // Elements are compared position by position, so (a, b) equals (b, a) only when both
            // elements are equal.
            return EqualityComparer<Nodes.LinkElement2>.Default.Equals(firstLink, other.firstLink) && EqualityComparer<Nodes.LinkElement2>.Default.Equals(lastLink, other.lastLink);
        }

        public void Deconstruct(out Nodes.LinkElement2 firstLink, out Nodes.LinkElement2 lastLink)
        {
            firstLink = FirstLink;
            lastLink = LastLink;
        }
    }
}
