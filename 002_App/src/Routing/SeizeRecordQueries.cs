using System.Collections.Generic;
using Dorvetec.DorvetecEnums;
using Storage;
using Definitions;
using Nodes;

namespace Routing
{
    internal static class SeizeRecordQueries
    {
        /// <summary>
        /// Return average, count, max, min or total of the given records.
        /// </summary>
        public static double Aggregate(IEnumerable<SeizeRecord> records, AggregateEfficiencyType aggregateDeterminant)
        {
            // None is checked before the records are walked so no pass is made over the list.
            if (aggregateDeterminant == AggregateEfficiencyType.None)
                return double.NaN;

            int count = 0;
            double totalEfficiency = 0.0;
            double resourceMax = double.MinValue;
            double resourceMin = double.MaxValue;

            if (records != null)
            {
                foreach (SeizeRecord record in records)
                {
                    // NaN costs are skipped entirely, so they neither count nor affect total, max
                    // or min; costs 2, NaN, 4 give count 2 and average 3.
                    if (!double.IsNaN(record.GetAccruedCost()))
                    {
                        ++count;
                        totalEfficiency += record.GetAccruedCost();
                        if (record.GetAccruedCost() > resourceMax)
                            resourceMax = record.GetAccruedCost();
                        if (record.GetAccruedCost() < resourceMin)
                            resourceMin = record.GetAccruedCost();
                    }
                }
            }
            switch (aggregateDeterminant)
            {
                case AggregateEfficiencyType.Average:
                    // With no usable records, every aggregate except Count returns NaN rather than
                    // the MinValue or MaxValue seeds.
                    return count == 0 ? double.NaN : totalEfficiency / count;
                case AggregateEfficiencyType.Count:
                    return count;
                case AggregateEfficiencyType.Maximum:
                    return count == 0 ? double.NaN : resourceMax;
                case AggregateEfficiencyType.Minimum:
                    return count == 0 ? double.NaN : resourceMin;
                case AggregateEfficiencyType.Total:
                    return count == 0 ? double.NaN : totalEfficiency;
                default:
                    return double.NaN;
            }
        }
        /// <summary>
        /// For the given origin and records, return the index of the record with that origin.  
        /// -1 if not found.
        /// </summary>
        public static int FindOriginIndex(ObjectRunSpace origin, IEnumerable<SeizeRecord> records)
        {
            if (records == null)
            {
                return -1;
            }
            int counter = 0;
            foreach (SeizeRecord record in records)
            {
                // Matching is by reference, not by value equality; the first match wins, so with
                // duplicate origins later records are never reported.
                if (ReferenceEquals(record.GetOrigin(), origin))
                {
                    return counter;
                }
                ++counter;
            }
            return -1;
        }
        /// <summary>
        /// For the given origin and records, return the trace of the record with that origin.
        /// Null if not found.
        /// </summary>
        public static TransferNode FindTrace(ObjectRunSpace origin, IEnumerable<SeizeRecord> records)
        {
            if (records == null)
            {
                return null;
            }
            foreach (SeizeRecord record in records)
            {
                if (ReferenceEquals(record.GetOrigin(), origin))
                {
                    // The search stops at the first record with this origin, even if its trace is
                    // null.
                    return record.GetTrace();
                }
            }
            return null;
        }
        /// <summary>
        /// For the given origin and records, return the process of the record with that origin.
        /// Null if not found.
        /// </summary>
        public static TokenRunSpace2 FindProcess(ObjectRunSpace origin, IEnumerable<SeizeRecord> records)
        {
            if (records == null)
            {
                return null;
            }
            foreach (SeizeRecord record in records)
            {
                if (ReferenceEquals(record.GetOrigin(), origin))
                {
                    // The process may be null here once it has completed, which is
                    // indistinguishable from no match.
                    return record.GetProcess();
                }
            }
            return null;
        }
        /// <summary>
        /// For the given origin and records, return the sum of the sequences of all records with that origin.
        /// 0 if none found.
        /// </summary>
        public static double SumSequences(ObjectRunSpace origin, IEnumerable<SeizeRecord> records)
        {
            if (records == null)
            {
                return 0.0;
            }
            double total = 0.0;
            foreach (SeizeRecord record in records)
            {
                // Every record with this origin is summed, unlike the other lookups, which stop at
                // the first match.
                if (ReferenceEquals(record.GetOrigin(), origin))
                {
                    total = total + record.GetSequence();
                }
            }
            return total;
        }

        /// <summary>
        /// For the given entity and records, return the index of the record with that entity.  
        /// -1 if not found.
        /// </summary>
        public static int FindEntityIndex(ObjectRunSpace entity, IEnumerable<SeizeRecord> records)
        {
            if (records == null)
            {
                return -1;
            }
            int counter = 0;
            foreach (SeizeRecord record in records)
            {
                if (ReferenceEquals(record.GetEntity(), entity))
                {
                    return counter;
                }
                ++counter;
            }
            return -1;
        }
    }
}
