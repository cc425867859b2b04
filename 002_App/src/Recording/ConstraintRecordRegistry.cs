/*
 * Tracks open constraint records during a run: CreateRecord adds a record to the shared log and
 * remembers the entity and location it was built with, and EndRecord closes it using those objects
 * and forgets it. Zero-length records are removed from the log when ended. At simulation end each
 * record still open is closed at that time and replaced by an open copy starting then.
 */
using System;
using System.Linq;
using Dorvetec.Utils;
using GalteZa;
using System.Collections.Generic;
using Allocation;
using ComponentExtensions;
using Descriptors;
using Nodes;
using PropertyGrid;
using Storage;

namespace Recording
{
    class ConstraintRecordRegistry : ISimulationEndListener
    {
        readonly ConstraintLog m_constraintRecords;
        readonly ConstraintExpressionList m_logExpressions;
        readonly IStatisticsSettings m_statisticsSettings;

        /// <summary>
        /// Open records only, keyed by reference because ConstraintRecord does not override Equals;
        /// holds the run objects that TrySetEndTime needs.
        /// </summary>
        readonly Dictionary<ConstraintRecord, RecordLocations> m_tempAssets = new Dictionary<ConstraintRecord, RecordLocations>();

        public ConstraintRecordRegistry(ConstraintLog logRecords, ConstraintExpressionList logExpressions, IStatisticsSettings statisticsSettings)
        {
            m_constraintRecords = logRecords;
            m_logExpressions = logExpressions;
            m_statisticsSettings = statisticsSettings;
        }

        public ConstraintRecord CreateRecord(TravelingEntity entity, int taskId, string constraintType, string constraintItemId, string constraintItemDescription, string constraintDescription, DateTime startTime, ConversionContext context)
        {
            if (entity != null)
            {
                //Get the owning facility for the entity (where we are now)
                ObjectRunSpace locationFacilityObject = entity.GetStationRef() != null ? entity.GetStationRef().ParentRunSpace : entity.CurrentLocationParent;
                var record = new ConstraintRecord(entity, taskId,
                    locationFacilityObject, entity.GetStationRef() != null ? entity.GetStationRef().DisplayName : null,
                   constraintType, constraintItemId, constraintItemDescription, constraintDescription,
                    startTime, m_logExpressions, context);
                m_constraintRecords.Add(record);

                m_tempAssets.Add(record, new RecordLocations() { source = entity, parent = locationFacilityObject });

                return record;
            }
            return null;
        }

        public void EndRecord(ConstraintRecord constraintRecord, DateTime endTime)
        {
            if (constraintRecord != null)
            {
                RecordLocations locations;
                // For a record not registered here, locations stays default, so TrySetEndTime gets
                // null for both run objects.
                m_tempAssets.TryGetValue(constraintRecord, out locations);
                if (!constraintRecord.TrySetEndTime(endTime, m_logExpressions, locations.parent, locations.source))
                {
                    var realIndex = CollectionHelper.FindIndex<ConstraintRecord>(m_constraintRecords, o => ReferenceEquals(o, constraintRecord));
                    if (realIndex != -1)
                    {
                        m_constraintRecords.RemoveAt(realIndex);
                    }
                }

                m_tempAssets.Remove(constraintRecord);
            }
        }



        public bool NotifySimulationEnded(DateTime currentSimTime, ConversionContext context)
        {
            // Sorted by start, entity name, then item so copies join the log in a stable order;
            // ToArray snapshots the pairs because the loop changes m_tempAssets.
            var SortedLogRecords = (from x in m_tempAssets select x).OrderBy(o => o.Key.StartTime).ThenBy(o => o.Key.ConstrainedEntityName).ThenBy(o => o.Key.ConstraintItem).ToArray();

            foreach (var pair in SortedLogRecords)
            {
                var newRecord = pair.Key.CopyWithStartTime(currentSimTime, context);

                // A record that started exactly at currentSimTime is removed from the log here,
                // yet its copy is still added.
                EndRecord(pair.Key, currentSimTime);
                m_constraintRecords.Add(newRecord);
                // The copy is registered with the original's locations and stays open. Returns true only
                // if any record was open.
                m_tempAssets.Add(newRecord, pair.Value);
            }
            return SortedLogRecords.Length > 0;
        }

        /// <summary>
        /// Data that we don't need to load or serialize, just temporary bookkeeping data
        /// </summary>
        private struct RecordLocations
        {
            internal ObjectRunSpace source;
            internal ObjectRunSpace parent;
        }
    }
}
