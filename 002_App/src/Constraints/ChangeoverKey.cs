/*
 * Holds one changeover entry as an immutable value: a name, a from-type with two from-values, and
 * a to-type with two to-values. Equality and hashing cover all seven fields, so the struct can
 * serve as a dictionary or set key. Two NaN values in the same position count as equal, so entries
 * whose unused values are NaN still match.
 */
using System;
using S = Dorvetec;

namespace Constraints
{
    internal struct ChangeoverKey : IEquatable<ChangeoverKey>
    {
        private readonly string fromName;
        private readonly S.DorvetecEnums.ChangeoverFromValueType fromType;
        private readonly double fromFirstValue;
        private readonly double fromSecondValue;
        private readonly S.DorvetecEnums.ChangeoverToValueType toType;
        private readonly double toFirstValue;
        private readonly double toSecondValue;

        public ChangeoverKey(string name, S.DorvetecEnums.ChangeoverFromValueType fromValueType, double fromValue1, double fromValue2, S.DorvetecEnums.ChangeoverToValueType toValueType, double toValue1, double toValue2)
        {
            this.fromName = name; 
            this.fromType = fromValueType;
            this.fromFirstValue = fromValue1;
            this.fromSecondValue = fromValue2;
            this.toType = toValueType;
            this.toFirstValue = toValue1;
            this.toSecondValue = toValue2;
        }

        public readonly string FromName()
        {
            return this.fromName;
        }

        public readonly S.DorvetecEnums.ChangeoverFromValueType FromType()
        {
            return this.fromType;
        }

        public readonly double FromFirstValue()
        {
            return this.fromFirstValue;
        }

        public readonly double FromSecondValue()
        {
            return this.fromSecondValue;
        }

        public readonly S.DorvetecEnums.ChangeoverToValueType ToType()
        {
            return this.toType;
        }

        public readonly double ToFirstValue()
        {
            return this.toFirstValue;
        }

        public readonly double ToSecondValue()
        {
            return this.toSecondValue;
        }

        /// <summary>
        /// Boxed comparison; any non-ChangeoverKey object, including null, is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ChangeoverKey other)
            {
                return this.Equals(other);
            }

            return false;
        }

        /// <summary>
        /// Each step computes (h * 23) ^ fieldHash, because multiplication binds tighter than ^;
        /// for example 17 * 23 = 391 is XORed with the first field's hash.
        /// </summary>
        public override int GetHashCode()
        {
            int h = 17;
            // A null name is skipped rather than hashed, so two keys with null names still hash
            // alike.
            if (this.FromName() != null)
            {
                h = h * 23 ^ this.FromName().GetHashCode();
            }
            h = h * 23 ^ this.FromType().GetHashCode();
            h = h * 23 ^ this.FromFirstValue().GetHashCode();
            h = h * 23 ^ this.FromSecondValue().GetHashCode();
            h = h * 23 ^ this.ToType().GetHashCode();
            h = h * 23 ^ this.ToFirstValue().GetHashCode();
            h = h * 23 ^ this.ToSecondValue().GetHashCode();
            return h;
        }

        /// <summary>
        /// Names are compared with string ==, which compares by value and is case-sensitive.
        /// </summary>
        public bool Equals(ChangeoverKey other)
        {
            // NaN == NaN is false in IEEE arithmetic, so each double is first checked for both
            // sides being NaN; without this a key holding NaN would not equal itself.
            if (this.FromName() == other.FromName() && this.FromType() == other.FromType() && 
                this.ToType() == other.ToType() &&
                (((double.IsNaN(this.FromFirstValue()) && double.IsNaN(other.FromFirstValue())) || this.FromFirstValue() == other.FromFirstValue()) &&
                ((double.IsNaN(this.FromSecondValue()) && double.IsNaN(other.FromSecondValue())) || this.FromSecondValue() == other.FromSecondValue())) &&
                ((double.IsNaN(this.ToFirstValue()) && double.IsNaN(other.ToFirstValue())) || this.ToFirstValue() == other.ToFirstValue()) &&
                ((double.IsNaN(this.ToSecondValue()) && double.IsNaN(other.ToSecondValue())) || this.ToSecondValue() == other.ToSecondValue()))
            {
                return true;
            }
            return false;
        }
    }
}
