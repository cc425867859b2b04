/*
 * Holds calendar events in six lists indexed by each event's Kind() value, and serves the
 * highest-indexed non-empty list first. Appending marks a list unsorted, and the sort waits until
 * Dequeue next reads that list, so many appends cost one sort.
 */
namespace Constraints
{
    using System.Collections.Generic;

    internal class BucketQueue
    {
        /// <summary>
        /// Initial capacity of each priority bucket.
        /// </summary>
        private const int BucketCapacity = 16;

        private int count;
        /// <summary>
        /// One list per Kind() value; a Kind() outside 0 to 5 throws on indexing.
        /// </summary>
        private readonly List<CalendarEvent>[] buckets = new List<CalendarEvent>[6];
        private readonly bool[] needsSort = new bool[6];

        public BucketQueue()
        {
            buckets[0] = new List<CalendarEvent>(BucketCapacity);
            buckets[1] = new List<CalendarEvent>(BucketCapacity);
            buckets[2] = new List<CalendarEvent>(BucketCapacity);
            buckets[3] = new List<CalendarEvent>(BucketCapacity);
            buckets[4] = new List<CalendarEvent>(BucketCapacity);
            buckets[5] = new List<CalendarEvent>(BucketCapacity);
        }

        public void Enqueue(CalendarEvent key, bool append)
        {
            // The event's kind picks its bucket, so Remove must see the same Kind() value that
            // was used here.
            int num = key.Kind();
            List<CalendarEvent> list = buckets[num];
            if (append)
            {
                list.Add(key);
                if (list.Count > 1)
                {
                    // A single element is already in order, so only a second or later append needs
                    // the deferred sort.
                    needsSort[num] = true;
                }
            }
            else
            {
                // Inserting at the front leaves the flag as it is; with no sort pending, this
                // event sits at index 0 and is read last from its list.
                list.Insert(0, key);
            }

            this.count++;
        }

        public CalendarEvent Dequeue()
        {
            for (int i = buckets.Length - 1; i >= 0; i--)
            {
                List<CalendarEvent> list = buckets[i];
                if (list.Count > 0)
                {
                    if (needsSort[i])
                    {
                        list.Sort();
                        needsSort[i] = false;
                    }

                    // Takes the last element, which after Sort is the greatest under
                    // CalendarEvent's comparison; removing from the end avoids shifting the list.
                    CalendarEvent result = list[list.Count - 1];
                    list.RemoveAt(list.Count - 1);
                    count--;
                    return result;
                }
            }

            return null;
        }

        public void Remove(CalendarEvent key)
        {
            buckets[key.Kind()].Remove(key);
            this.count--;
        }

        public int Count()
        {
            return count;
        }

        public void Clear()
        {
            for (int i = 0; i < buckets.Length; i++)
            {
                buckets[i].Clear();
            }

            count = 0;
        }

        /// <summary>
        /// Assigns ascending sequence numbers to the queued events.
        /// </summary>
        /// <param name="order">The next sequence number to assign.</param>
        internal void AssignSequence(ref ulong order)
        {
            // For each priority, from lowest to highest
            for (int priority = 0; priority < 6; ++priority)
            {
                // For each event with this priority
                List<CalendarEvent> events = buckets[priority];
                // Walks each list backwards, so with order 10, bucket 0 holding [a, b] and bucket
                // 1 holding [c], b gets 10, a gets 11 and c gets 12.
                for (int e = events.Count - 1; e >= 0; --e)
                {
                    events[e].SetSequence(order++);
                }
            }
        }
    }
}
