using System;
using LogExpressions;

namespace Expressions2
{
    /// <summary>
    /// One element a reference path passes through: the element of a definition and, for an agent
    /// population, the subscript that picks one member of it.
    /// </summary>
    internal struct ReferenceTarget : IEquatable<ReferenceTarget>
    {
        /// <summary>
        /// No element.
        /// </summary>
        public static readonly ReferenceTarget Empty = default(ReferenceTarget);

        /// <summary>
        /// The element (an object instance, a table state, a list...).
        /// </summary>
        public ModelElement Item;

        /// <summary>
        /// The subscript choosing a member of an agent population; null when there is none.
        /// </summary>
        public IExpressionNode IndexExpression;

        /// <summary>
        /// True when the element is indexed; what it leads to is only known at run time, so a
        /// reference cannot go on through it while compiling.
        /// </summary>
        public bool HasIndex()
        {
            return IndexExpression != null;
        }

        public bool Equals(ReferenceTarget other)
        {
            return ReferenceEquals(Item, other.Item) && ReferenceEquals(IndexExpression, other.IndexExpression);
        }

        public override bool Equals(object obj)
        {
            return obj is ReferenceTarget other && Equals(other);
        }

        public override int GetHashCode()
        {
            return (Item?.GetHashCode() ?? 0) * 397 ^ (IndexExpression?.GetHashCode() ?? 0);
        }
    }
}
