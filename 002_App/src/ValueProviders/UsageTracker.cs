/*
 * Turns a simulation's ride events into transporter usage records in a usage log. Each open ride
 * is keyed by owner, transporter and rider. OpenEntry adds a record to the log at once and keeps
 * it open, the mark methods stamp ride times and destination on it, and CompleteEntry fills in its
 * end and closes it. When the run ends, records still open are closed at the end time and replaced
 * by continuation records starting then. Once the log reaches the entry limit, every public method
 * except NotifySimulationEnded does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ComponentExtensions;
using Descriptors;
using ModelHelpers;
using Nodes;
using PropertyGrid;
using Storage;
using Tables;
using TransporterUsageRecord = DataTable2.TransporterUsageRecord;

namespace ValueProviders
{
    /// <summary>
    /// Tracks the open rides of riders on transporters and writes them to a usage log.
    /// </summary>
    internal class UsageTracker : ISimulationEndListener
    {
        private readonly UsageLog log;
        private readonly TransporterLogExpressions expressions;
        private readonly IStatisticsSettings settings;
        /// <summary>
        /// Log size at which tracking stops; the default of int.MaxValue means no practical limit.
        /// </summary>
        private readonly int maxEntries;
        private readonly Action onLimitReached;
        /// <summary>
        /// Set only by CloseEntry and never cleared, so reaching the limit ends recording for the
        /// rest of this tracker's life.
        /// </summary>
        private bool limitReached;
        /// <summary>
        /// Records still open; Tuple compares its items with Equals, so the same owner, transporter
        /// and rider always find the same entry.
        /// </summary>
        private Dictionary<Tuple<ObjectRunSpace, TransporterRunSpace, TravelingEntity>, TransporterUsageRecord> openEntries = new Dictionary<Tuple<ObjectRunSpace, TransporterRunSpace, TravelingEntity>, TransporterUsageRecord>();

        public UsageTracker(UsageLog log, TransporterLogExpressions expressions, IStatisticsSettings settings, int maxEntries = int.MaxValue, Action onLimitReached = null)
        {
            this.log = log;
            this.expressions = expressions;
            this.settings = settings;
            this.maxEntries = maxEntries;
            this.onLimitReached = onLimitReached;
        }

        public void OpenEntry(ObjectRunSpace owner, TransporterRunSpace transporter, TravelingEntity rider, int index, DateTime time, ConversionContext context)
        {
            if (limitReached)
            {
                return;
            }
            var key = new Tuple<ObjectRunSpace, TransporterRunSpace, TravelingEntity>(owner, transporter, rider);
            TransporterUsageRecord entry = null;
            // A second open for the same key first closes the previous record at this time, so a
            // key holds at most one open record.
            if (openEntries.TryGetValue(key, out entry))
            {
                CloseEntry(key, time);
            }
            entry = new TransporterUsageRecord(transporter, rider, index, owner, time, expressions, context);
            // The record is in the log from the start, so views see it while its ride is still
            // running.
            log.Add(entry);
            openEntries[key] = entry;
        }

        public void MarkStartRide(ObjectRunSpace owner, TransporterRunSpace transporter, TravelingEntity rider, DateTime time)
        {
            if (limitReached)
            {
                return;
            }
            var key = new Tuple<ObjectRunSpace, TransporterRunSpace, TravelingEntity>(owner, transporter, rider);
            TransporterUsageRecord entry = null;
            // Events for keys with no open record are ignored, here and in the other mark methods.
            if (openEntries.TryGetValue(key, out entry))
            {
                entry.SetStartRideTime(time);
            }
        }

        public void SetEntryContext(ObjectRunSpace owner, TransporterRunSpace transporter, TravelingEntity rider, ConversionContext context)
        {
            if (limitReached)
            {
                return;
            }
            var key = new Tuple<ObjectRunSpace, TransporterRunSpace, TravelingEntity>(owner, transporter, rider);
            TransporterUsageRecord entry = null;
            if (openEntries.TryGetValue(key, out entry))
            {
                entry.SetToNode(rider, context);
            }
        }

        public void MarkEndRide(ObjectRunSpace owner, TransporterRunSpace transporter, TravelingEntity rider, DateTime time)
        {
            if (limitReached)
            {
                return;
            }
            var key = new Tuple<ObjectRunSpace, TransporterRunSpace, TravelingEntity>(owner, transporter, rider);
            TransporterUsageRecord entry = null;
            if (openEntries.TryGetValue(key, out entry))
            {
                entry.SetEndRideTime(time);
            }
        }

        public void CompleteEntry(ObjectRunSpace owner, TransporterRunSpace transporter, TravelingEntity rider, DateTime time)
        {
            if (limitReached)
            {
                return;
            }
            var key = new Tuple<ObjectRunSpace, TransporterRunSpace, TravelingEntity>(owner, transporter, rider);
            TransporterUsageRecord entry = null;
            if (openEntries.TryGetValue(key, out entry))
            {
                // End time and expression values are completed here; CloseEntry completes them
                // again only if EndTime is still MaxValue after this call.
                entry.CompleteEndTime(time, expressions, owner, transporter, rider);
                CloseEntry(new Tuple<ObjectRunSpace, TransporterRunSpace, TravelingEntity>(owner, transporter, rider), time);
            }
        }

        public bool NotifySimulationEnded(DateTime endTime, ConversionContext context)
        {
            // Sorting by start time, then by transporter and rider display names, adds the
            // continuation records to the log in a stable order.
            var openAtEnd = openEntries
                .Select(pair => pair)
                .OrderBy(pair => pair.Value.StartTime)
                .ThenBy(pair => pair.Key.Item2.DisplayName)
                .ThenBy(pair => pair.Key.Item3.DisplayName)
                .ToArray();
            foreach (var pair in openAtEnd)
            {
                // Each open record is closed at the end time, and a copy starting at that time
                // takes its place under the same key, so later events for that ride update the
                // copy.
                TransporterUsageRecord continued = pair.Value.CopyWithStartTime(endTime, context);
                CloseEntry(pair.Key, endTime);
                log.Add(continued);
                openEntries[pair.Key] = continued;
            }
            // True tells the caller that at least one ride was still open when the run ended.
            return openAtEnd.Length != 0;
        }

        private void CloseEntry(Tuple<ObjectRunSpace, TransporterRunSpace, TravelingEntity> key, DateTime time)
        {
            TransporterUsageRecord entry = null;
            if (openEntries.TryGetValue(key, out entry))
            {
                // DateTime.MaxValue marks a time not yet set; each missing time is filled with the
                // closing time so the record is complete.
                if (entry.StartRideTime == DateTime.MaxValue)
                {
                    entry.SetStartRideTime(time);
                }
                if (entry.EndRideTime == DateTime.MaxValue)
                {
                    entry.SetEndRideTime(time);
                }
                if (entry.EndTime == DateTime.MaxValue)
                {
                    entry.CompleteEndTime(time, expressions, key.Item1, key.Item2, key.Item3);
                }
                // A record whose end equals its start has zero length and is dropped from the log,
                // e.g. a ride opened and closed at the same instant.
                if (entry.StartTime == entry.EndTime)
                {
                    // The search is by reference, so another record with equal fields stays in the
                    // log.
                    int index = CollectionHelper.FindIndex<TransporterUsageRecord>(log, record => ReferenceEquals(record, entry));
                    if (index != -1)
                    {
                        log.RemoveAt(index);
                    }
                }
                openEntries.Remove(key);
            }
            // The limit is checked after each close, even when no entry matched the key;
            // onLimitReached is called only once.
            if (log.Count >= maxEntries && !limitReached)
            {
                limitReached = true;
                onLimitReached?.Invoke();
            }
        }
    }
}
