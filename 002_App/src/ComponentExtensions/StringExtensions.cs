/*
 * String helpers for case-insensitive equality, equality that ignores spaces, numeric equality and
 * a natural sort order. The sort order treats trailing digit runs as numbers. Apart from the
 * shared comparer instance, all members are stateless.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;

namespace ComponentExtensions
{
    internal static class StringExtensions
    {
        #region String

        /// <summary>
        /// Compares ordinally, so the result does not depend on culture. Two nulls count as equal,
        /// and null against a non-null string is unequal.
        /// </summary>
        public static bool IsSameIgnoreCase(this string str, string target)
        {
            return string.Equals(str, target, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gives the same result as IsSameIgnoreCase; only the parameter names differ.
        /// </summary>
        public static bool IsSameIgnoreCaseAlt(this string source, string dest)
        {
            return string.Equals(source, dest, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the shared ordinal ignore-case comparer, which matches IsSameIgnoreCase when
        /// used as a dictionary or set key comparer.
        /// </summary>
        public static StringComparer IgnoreCaseComparer()
        {
            return StringComparer.OrdinalIgnoreCase;
        }

        /// <summary>
        /// Gives false if either side is null, even when both are null. Only the plain space
        /// character is removed and tabs are kept, so "Ab C" and "abc" are equal.
        /// </summary>
        public static bool EqualsIgnoringSpaces(this string source, string dest)
        {
            return source != null && dest != null && string.Equals(
                source.Replace(" ", string.Empty),
                dest.Replace(" ", string.Empty), StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        /// <summary>
        /// A reusable Comparer for sorting with CompareWithNumericSuffix, for example in List.Sort
        /// or OrderBy.
        /// </summary>
        public static readonly Comparer<string> NaturalComparer = Comparer<string>.Create(CompareWithNumericSuffix);

        public static int CompareWithNumericSuffix(this string x, string y)
        {
            // 提取最后的数字
            string xSuffix = new string(x.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
            // Digits are collected from the end, so "abc" has an empty suffix and "123" has suffix
            // "123" with an empty prefix.
            string ySuffix = new string(y.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());

            // 提取前缀（去除后缀的数字部分）
            string prefixX = x.Substring(0, x.Length - xSuffix.Length);
            string prefixY = y.Substring(0, y.Length - ySuffix.Length);

            // 只有在前缀相同且后缀都不为空时才进行数字比较
            if (prefixX == prefixY && xSuffix.Length > 0 && ySuffix.Length > 0)
            {
                // Nine digits always fit in an int, since 999,999,999 is below int.MaxValue. For
                // example, "Item2" against "Item10" compares 2 with 10 and gives a negative
                // result, whereas a plain string comparison would put "Item10" first.
                if (xSuffix.Length <= 9 && ySuffix.Length <= 9)
                {
                    // If parsing fails, control falls through to the plain string comparison at
                    // the end.
                    if (int.TryParse(xSuffix, out int xNumber) && int.TryParse(ySuffix, out int yNumber))
                    {
                        return xNumber.CompareTo(yNumber);
                    }
                }
                else
                {
                    // Taken when either suffix is longer than nine digits, so "a12345678901"
                    // against "a5" compares 12345678901 with 5.
                    BigInteger xBig = BigInteger.Parse(xSuffix);
                    BigInteger yBig = BigInteger.Parse(ySuffix);
                    return xBig.CompareTo(yBig);
                }

            }

            // 否则直接使用字符串比较
            return x.CompareTo(y);
        }

        /// <summary>
        /// When both strings parse as double, only the numeric values matter, so "1.0" equals "1"
        /// while "1" and "2" are unequal with no string fallback. When either fails to parse, exact
        /// ordinal string equality decides, so "abc" equals "abc".
        /// </summary>
        public static bool EqualsAsNumbers(string arg1, string arg2)
        {
            if (double.TryParse(arg1,out double first) &&
                double.TryParse(arg2,out double second))
            {
                if (first == second)
                {
                    return true;
                }
            }
            else if (arg1 == arg2)
            {
                return true;
            }
            return false;
        }
    }
}
