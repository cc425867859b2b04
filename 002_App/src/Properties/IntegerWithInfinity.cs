/*
 * Stores either an ordinary int or an infinity marker that carries no sign.
 */
using System;

namespace Properties {
    internal struct IntegerWithInfinity : IEquatable<IntegerWithInfinity> {
        /// <summary>
        /// Infinity has Integer 0 and IsInfinite true, so it differs from new
        /// IntegerWithInfinity(0); default(IntegerWithInfinity) equals value 0.
        /// </summary>
        public static readonly IntegerWithInfinity Infinity = new IntegerWithInfinity(true);
        public readonly int Integer;
        public readonly bool IsInfinite;
        public IntegerWithInfinity(int value) {
            this.Integer = value;
            this.IsInfinite = false;
        }
        private IntegerWithInfinity(bool isInfinite) {
            this.Integer = 0;
            this.IsInfinite = isInfinite;
        }
        public bool Equals(IntegerWithInfinity other) {
            return Integer == other.Integer && IsInfinite == other.IsInfinite;
        }
        public override int GetHashCode() {
            return Integer.GetHashCode() ^ IsInfinite.GetHashCode();
        }
    }
}
