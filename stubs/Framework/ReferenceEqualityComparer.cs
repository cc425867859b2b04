// Stand-in for System.Collections.Generic.ReferenceEqualityComparer (.NET 5+), which Mono's 4.5
// profile lacks (only an internal one): compares by reference identity, hashes by object identity.
using System.Runtime.CompilerServices;

namespace System.Collections.Generic
{
    internal sealed class ReferenceEqualityComparer : IEqualityComparer<object?>, IEqualityComparer
    {
        private ReferenceEqualityComparer()
        {
        }

        public static ReferenceEqualityComparer Instance { get; } = new ReferenceEqualityComparer();

        public new bool Equals(object? x, object? y) => ReferenceEquals(x, y);

        public int GetHashCode(object? obj) => RuntimeHelpers.GetHashCode(obj);
    }
}
