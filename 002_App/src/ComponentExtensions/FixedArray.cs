/*
 * Stores a long-indexed array of fixed capacity as a jagged array of buckets, so that no single
 * .NET array has to hold it all. Index i lives in bucket i / bucketSize at offset i % bucketSize.
 * The constructor allocates every bucket up front, the copy constructor and CopyFrom copy contents
 * bucket by bucket, and GetMaxCapacity gives the capacity ceiling for a bucket size.
 */
namespace ComponentExtensions
{
    internal class
    FixedArray<T>
    {
        private const int  DefaultBucketSize   = 8192;
        private const int  BucketFactor        = 8;
        /// <summary>
        /// Upper bound on the bucket count; the constructor rejects any count at or above it.
        /// </summary>
        private const long PBucketsMaximumSize = 268435455;

        private readonly long  capacity;
        private readonly long  bucketSize;
        private readonly T[][] buckets;

        public FixedArray(long capacity,
                          long bucketSize = DefaultBucketSize)
        {
            if (capacity < 0)
            {
                throw new System.ArgumentException("Capacity must be >= 0", nameof(capacity));
            }

            if (bucketSize <= 0)
            {
                throw new System.ArgumentException("Bucket size must be > 0", nameof(bucketSize));
            }

            this.capacity   = capacity;
            this.bucketSize = bucketSize;

            // One extra bucket is always added for the remainder; capacity 20000 with bucket size
            // 8192 gives 2 + 1 = 3 buckets.
            var bucketCount = this.capacity / this.bucketSize + 1;

            if (bucketCount >= PBucketsMaximumSize)
            {
                throw new System.ArgumentException("Capacity / bucket size must be >= 268,435,456", nameof(capacity));
            }

            this.buckets = new T[bucketCount][];

            for (var i = 0; i < this.buckets.Length; i++)
            {
                var bucketLength = this.bucketSize;

                if (i == this.buckets.Length - 1)
                {
                    // theory is the space held by the full buckets before the last one; for
                    // capacity 20000 it is 16384, so the last bucket gets 20000 % 16384 = 3616 and
                    // the total is exactly 20000, while capacity 16384 leaves an empty last
                    // bucket.
                    var theory = this.bucketSize * (this.buckets.Length - 1);

                    if (theory == 0) // Can occur if Capacity < bucketSize
                    {
                        // With a single bucket, theory is 0 and the modulo would divide by zero,
                        // so the bucket takes the whole capacity, e.g. 100 slots for capacity 100.
                        bucketLength = this.capacity;
                    }
                    else
                    {
                        bucketLength = this.capacity % theory;
                    }
                }

                this.buckets[i] = new T[bucketLength];
            }
        }

        public FixedArray(FixedArray<T> other)
            : this(other.capacity, other.bucketSize)
        {
            this.CopyFrom(other);
        }

        public void CopyFrom(FixedArray<T> other)
        {
            if (this.Capacity != other.Capacity)
            {
                throw new System.InvalidOperationException("Lengths differ");
            }

            for (var i = 0; i < this.buckets.Length; i++)
            {
                // Only Capacity is compared, so the bucket-by-bucket copy relies on both arrays
                // using the same bucket size, as the copy constructor ensures.
                System.Array.Copy(other.buckets[i], this.buckets[i], other.buckets[i].Length);
            }
        }

        public T this[long index]
        {
            get
            {
                // With bucket size 8192, index 8200 lands in bucket 1 at offset 8; an index
                // outside 0..Capacity-1 throws IndexOutOfRangeException from the inner arrays.
                var bucket = index / this.bucketSize;
                var offset = index % this.bucketSize;

                return this.buckets[bucket][offset];
            }
            set
            {
                var bucket = index / this.bucketSize;
                var offset = index % this.bucketSize;

                this.buckets[bucket][offset] = value;
            }
        }

        public long Capacity => this.capacity;

        public static long GetMaxCapacity(long bucketSize = DefaultBucketSize)
        {
            if (bucketSize <= 0)
            {
                throw new System.ArgumentException("Bucket size must be > 0", nameof(bucketSize));
            }

            // The maximum bucket count multiplied by the bucket size.
            return PBucketsMaximumSize * bucketSize;
        }
    }
}
