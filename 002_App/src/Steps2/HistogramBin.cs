/*
 * Models a timeline made of a start offset, then a run of equal pulses of on length with
 * off-length gaps between them, then an end offset. The constructor caches the total length, and
 * the query methods use it to bound positions. Edges and segments share one index scheme. Index 0
 * is the start offset, odd indexes are pulses, even indexes below 2 × count are gaps, and the last
 * index (2 × count, or 1 with no pulses) is the end offset. GetIndexAtPosition maps a position to
 * such an index, and GetEdgePosition and GetSegmentLength map an index back to a position or a
 * length.
 */
namespace Steps2
{
    internal struct HistogramBin : System.IEquatable<HistogramBin>
    {
        private readonly int pulseCount;
        private readonly double onLength;
        private readonly double startOffset;
        private readonly double offLength;
        private readonly double endOffset;
        private readonly double totalLength;

        public HistogramBin(int count, double on, double start, double off, double end)
        {
            this.pulseCount = count;
            this.onLength = on;
            this.startOffset = start;
            this.offLength = off;
            this.endOffset = end;
            // Gaps sit only between pulses, so n pulses have n - 1 gaps and zero pulses have none.
            // Example: start 1, on 2, off 3, end 1 and two pulses give 1 + 4 + 3 + 1 = 9.
            this.totalLength = this.GetStartOffset() + this.GetPulseCount() * this.GetOnLength() + System.Math.Max(this.GetPulseCount() - 1, 0) * this.GetOffLength() + this.GetEndOffset();
        }

        public readonly int GetPulseCount()
        {
            return this.pulseCount;
        }

        public readonly double GetOnLength()
        {
            return this.onLength;
        }

        public readonly double GetStartOffset()
        {
            return this.startOffset;
        }

        public readonly double GetOffLength()
        {
            return this.offLength;
        }

        public readonly double GetEndOffset()
        {
            return this.endOffset;
        }

        public readonly double GetTotalLength()
        {
            return this.totalLength;
        }

        /// <summary>
        /// Turns an index into a one-based pulse number, giving 0 for even indexes (start offset,
        /// gaps, end) and whenever there are no pulses. Index 3 gives quotient 1, so pulse 2.
        /// </summary>
        public int GetPulseNumber(long index)
        {
            if (this.GetPulseCount() == 0)
            {
                return 0;
            }
            long quotient, remainder;
            quotient = System.Math.DivRem(index, 2, out remainder);
            if (remainder == 0)
            {
                return 0;
            }
            else
            {
                return (int)quotient + 1;
            }
        }

        public long GetIndexAtPosition(double position)
        {
            // Positions before the start offset, as well as within it, map to index 0.
            if (position == 0 || position < this.GetStartOffset())
            {
                return 0;
            }
            else if (position < this.GetTotalLength() - this.GetEndOffset())
            {
                double relative = position - this.GetStartOffset();
                // Each on-plus-off period holds two indexes. With start 1, on 2 and off 3,
                // position 7 gives relative 6, period 1 and offset 1, which is below on, so index
                // 3, the second pulse. Position 4 gives offset 3 and so index 2, the first gap.
                long period = (long)System.Math.Floor(relative / (this.GetOnLength() + this.GetOffLength()));
                double offset = relative % (this.GetOnLength() + this.GetOffLength());
                return period * 2 + 1 + (offset >= this.GetOnLength() ? 1 : 0);
            }
            else if (position < this.GetTotalLength())
            {
                if (this.GetPulseCount() == 0)
                {
                    return 1;
                }
                else
                {
                    // The end-offset region maps to the last index, the same one GetSegmentLength
                    // uses for the end offset.
                    return this.GetPulseCount() * 2;
                }
            }
            else
            {
                // Positions at or past the total length have no index.
                return -1;
            }
        }

        public double GetEdgePosition(long index)
        {
            // The last index is the end of the final pulse, or index 1 when there are no pulses.
            long last = this.GetPulseCount() == 0 ? 1 : this.GetPulseCount() * 2;
            if (index < 0 || index > last)
            {
                return double.NaN;
            }
            else if (index == 0)
            {
                // Index 0 is the origin of the timeline, before the start offset.
                return 0;
            }
            else if (index < last)
            {
                long remainder;
                int half = (int)System.Math.DivRem(index, 2, out remainder);
                if (remainder == 0)
                {
                    // An even index is the falling edge of pulse number half, reached after half
                    // pulses and half - 1 gaps, so index 2 gives start + on.
                    return this.GetStartOffset() + half * this.GetOnLength() + (half - 1) * this.GetOffLength();
                }
                else
                {
                    // An odd index is the rising edge of pulse half + 1, reached after half full
                    // periods. With start 1, on 2 and off 3, index 3 gives 6.
                    return this.GetStartOffset() + half * (this.GetOnLength() + this.GetOffLength());
                }
            }
            else
            {
                // With no pulses this equals the start offset.
                return this.GetTotalLength() - this.GetEndOffset();
            }
        }

        public double GetSegmentLength(long index)
        {
            long last = this.GetPulseCount() == 0 ? 1 : this.GetPulseCount() * 2;
            if (index < 0 || index > last)
            {
                return double.NaN;
            }
            else if (index == 0)
            {
                return this.GetStartOffset();
            }
            else if (index < last)
            {
                if (index % 2 == 0)
                {
                    return this.GetOffLength();
                }
                else
                {
                    return this.GetOnLength();
                }
            }
            return this.GetEndOffset();
        }

        public override bool Equals(object obj)
        {
            if (obj is HistogramBin)
            {
                HistogramBin other = (HistogramBin)obj;
                return this.Equals(other);
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // totalLength is left out of hashing and equality because the constructor derives it
            // from the five stored fields.
            const int seed = 17;
            int hash = seed * 23;
            hash ^= this.GetPulseCount().GetHashCode();
            hash *= 23;
            hash ^= this.GetOnLength().GetHashCode();
            hash *= 23;
            hash ^= this.GetStartOffset().GetHashCode();
            hash *= 23;
            hash ^= this.GetOffLength().GetHashCode();
            hash *= 23;
            hash ^= this.GetEndOffset().GetHashCode();
            return hash;
        }

        public bool Equals(HistogramBin other)
        {
            // Doubles are compared exactly with ==, with no tolerance.
            return this.GetPulseCount() == other.GetPulseCount() && this.GetOnLength() == other.GetOnLength() &&
                this.GetStartOffset() == other.GetStartOffset() && this.GetOffLength() == other.GetOffLength() && this.GetEndOffset() == other.GetEndOffset();
        }
    }
}
