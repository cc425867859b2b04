using System;
using System.Linq;
using System.Text.RegularExpressions;
using Localization;
using System.Runtime.CompilerServices;

namespace AddInLoading
{
    /// <summary>
    /// Represents the dotted sequence number of a task relative to the conceptual root task.  This struct is immutable.
    /// </summary>
    internal readonly struct SequenceNumber : IEquatable<SequenceNumber>
    {
        private static readonly int[] EmptySegments = new int[0];
        /// <summary>
        /// Allows only digits separated by single dots with no sign or spaces, such as "1", "2.3"
        /// or "10.0.4". The 5-second timeout limits matching time.
        /// </summary>
        private static readonly Regex SegmentPattern = new Regex("^\\d+(\\.\\d+)*$", RegexOptions.Compiled, TimeSpan.FromSeconds(5));

        /// <summary>
        /// Plain single-level number: "7" gives Number 7 and no segments. It is not validated, so
        /// negative ranks are possible.
        /// </summary>
        public SequenceNumber(int rank)
        {
            _text = rank.ToString();
            _number = rank;
            _segments = EmptySegments;
        }

        private static readonly SequenceNumber ZeroValue = new SequenceNumber(0);
        private static readonly SequenceNumber MaxSequenceValue = new SequenceNumber(int.MaxValue);
        /// <summary>
        /// Empty text with number -1. Because equality compares text, any other empty-text value
        /// would equal Invalid.
        /// </summary>
        private static readonly SequenceNumber InvalidValue = new SequenceNumber(string.Empty, -1, EmptySegments);
        private readonly int _number;
        private readonly int[] _segments;

        /// <summary>
        /// The actual route string.
        /// </summary>
        private readonly string _text;

        #region Constructors.
        /// <summary>
        /// Encapsulated constructor that does not validate the input string.
        /// </summary>
        /// <param name="route"></param>
        /// <param name="topLevelRank"></param>
        /// <param name="subrankings"></param>
        private SequenceNumber(string route, int topLevelRank, int[] subrankings)
        {
            _text = route;
            _number = topLevelRank;
            _segments = subrankings;
        }
        #endregion

        #region Properties.

        /// <summary>
        /// First number in the route string.
        /// </summary>
        [SpecialName]
        public int Number() { return _number; }

        /// <summary>
        /// All tokenized subrankings as integers after the top-level rank.
        /// </summary>
        [SpecialName]
        public int[] Segments() { return _segments; }
        #endregion

        public override string ToString()
        {
            return _text;
        }

        /// <summary>
        ///determine how close 2 task numbers are
        /// </summary>
        public int CompareSequence(SequenceNumber other)
        {
            // Check the top-level route numbers.
            if (this.Number() < other.Number())
            {
                // This is lower, and other has no sub-levels: "1" against "2" is -1. "1.3" against
                // "2" is also -1, since it is checked before segment lengths.
                if (other.Segments().Length == 0)
                {
                    // Comparing something like "1" to "2".
                    return -1;
                }
                // The shorter segment list must be a prefix of the longer one. "1.1" against
                // "2.1.5" is -1, while "1.1" against "2.2" returns 0 and is treated as unrelated.
                if (this.Segments().Length <= other.Segments().Length)
                {
                    // Loop through each subsequent number to validate whether they are the same (so we know "2" comes after "1", but "2" does not come after "1.1").
                    for (int i = 0; i < this.Segments().Length; i++)
                    {
                        if (this.Segments()[i] != other.Segments()[i])
                        {
                            // Different paths at some point.
                            return 0;
                        }
                    }


                    // true that this task number is lower than the other
                    return -1;
                }
                if (this.Segments().Length > other.Segments().Length)
                {
                    // Loop through each subsequent number to validate whether they are the same (so we know "2" comes after "1", but "2" does not come after "1.1").
                    for (int i = 0; i < other.Segments().Length; i++)
                    {
                        if (other.Segments()[i] != this.Segments()[i])
                        {
                            // Different paths at some point.
                            return 0;
                        }
                    }


                    // true that this task number is lower than the other
                    return -1;
                }
            }
            else if (this.Number() > other.Number())
            {
                // Compare the other way around and invert the result.
                return -1 * other.CompareSequence(this);
            }
            else // top level numbers are the same
            {
                    // Equal top numbers with differing segments, such as "1.1" against "1.2", fall
                    // through to 0, the same as identical values.
                    if (this.Segments().Length == 0 && other.Segments().Length != 0)
                    {
                        // case where "1" compared to "1.1"
                        return -1;
                    }
                    if (other.Segments().Length == 0 && this.Segments().Length != 0)
                    {
                        // case where "1.1" compared to "1"
                        return 1;
                    }

                // case where "1" same as "1"
                // if "1.1" = "1.1" then logic results in 0, so do the same
                return 0;
            }

            // Different task numbers.
            return 0;
        }

        /// <summary>
        /// Parses The Route ToString of a task.
        /// </summary>
        /// <param name="text">The text to parse.</param>
        /// <param name="result">The route object</param>
        /// <param name="message">The message describing any error.</param>
        /// <returns>True if parsing succeeded, false otherwise.</returns>
        public static bool TryParse(string text, out SequenceNumber result, out string message)
        {
            // Null, empty and malformed text all return Invalid with a format message.
            if (string.IsNullOrEmpty(text) || !GetSegmentPattern().IsMatch(text))
            {
                result = Invalid();
                message = string.Format(ResourceStrings.ErrorSequenceNumberFormatException(), text);
                return false;
            }

            string invalidText = null;
            // The regex has already ensured all-digit pieces, so TryParse fails only on overflow.
            // "1.99999999999" records its first overflowing piece and the whole parse fails.
            int[] data = text.Split('.').Select(s => { if (int.TryParse(s, out int i)) return i; else { if (invalidText == null) invalidText = s; return 0; } }).ToArray();


            if (invalidText != null)
            {
                result = Invalid();
                message = string.Format(ResourceStrings.ErrorSequenceNumberIntegerOverflowException(), text, invalidText, int.MaxValue);
                return false;
            }
            int r = data[0];
            int[] subr = data.Skip(1).ToArray();
            // The original text is kept as given, so "1.01" and "1.1" parse to the same numbers
            // but are not equal.
            result = new SequenceNumber(text, r, subr);
            message = null;
            return true;
        }

        /// <summary>
        /// test for equality to other obj
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is SequenceNumber other && this.Equals(other);
        }

        /// <summary>
        /// Test for equality to other route
        /// </summary>
        public bool Equals(SequenceNumber other)
        {
            // Equality and hashing use only the text, never the parsed numbers.
            return this._text == other.ToString();
        }

        /// <summary>
        /// hashcode for a datatype
        /// </summary>
        public override int GetHashCode()
        {
            return _text.GetHashCode();
        }

        /// <summary>
        /// a subranking
        /// </summary>
        [SpecialName]
        private static int[] GetEmptySegments() { return EmptySegments; }

        /// <summary>
        /// a matcher for a dot notation route structure
        /// </summary>
        [SpecialName]
        private static Regex GetSegmentPattern() { return SegmentPattern; }

        /// <summary>
        /// route of 0
        /// </summary>
        [SpecialName]
        public static SequenceNumber Zero() { return ZeroValue; }

        /// <summary>
        /// the maximum route
        /// </summary>
        [SpecialName]
        public static SequenceNumber MaxValue() { return MaxSequenceValue; }

        /// <summary>
        /// The empty route
        /// </summary>
        [SpecialName]
        public static SequenceNumber Invalid() { return InvalidValue; }
    }
}
