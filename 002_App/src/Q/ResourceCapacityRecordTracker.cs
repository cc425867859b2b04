using System;
using System.Collections.Generic;
using System.Linq;
using AllocationModel;
using ComponentExtensions;
using Descriptors;
using PropertyGrid;
using Storage;

namespace Q
{
	/// <summary>
	/// Keeps a map of requesting entities to runtime records so that the end time and statistics can be updated.
	/// </summary>
	class ResourceCapacityRecordTracker : ISimulationEndListener
	{
		readonly ResourceCapacityLog _log;
		readonly ResourceCapacityLogExpressionList _logExpressions;
		readonly IStatisticsSettings _displayUnitTypeManager;
		/// <summary>
		/// Keyed by resource; each value holds the open record and the source resource used to
		/// close it at simulation end.
		/// </summary>
		Dictionary<ObjectRunSpace, Tuple<ResourceCapacityRecord, ObjectRunSpace>> _openRecordsMap = new Dictionary<ObjectRunSpace, Tuple<ResourceCapacityRecord, ObjectRunSpace>>();

		/// <summary>
		/// Constructor
		/// </summary>
		public ResourceCapacityRecordTracker(ResourceCapacityLog log, ResourceCapacityLogExpressionList logExpressions, IStatisticsSettings displayUnitTypeManager)
		{
			_log = log;
			_logExpressions = logExpressions;
			_displayUnitTypeManager = displayUnitTypeManager;
		}



		public void UpdateRecord(ObjectRunSpace sourceResource, ObjectRunSpace resource, DateTime time, ConversionContext scopeStrings, bool addInLog = false)
		{
			double currentCapacityScheduled = resource.ResourceState().Capacity();
			double currentCapacityAllocated = resource.ResourceState().AllocatedCapacity();
			double currentCapacityUtilized = resource.ResourceState().UtilizedCapacity();
			ResourceCapacityRecord record = null;
			Tuple<ResourceCapacityRecord, ObjectRunSpace> curRecord;
			if (_openRecordsMap.TryGetValue(resource, out curRecord))
			{
				record = curRecord.Item1;
				// Unchanged capacities add no record, except when forced at simulation end so exit
				// values are still captured.
				if (record.CapacityScheduled == currentCapacityScheduled &&
					record.CapacityAllocated == currentCapacityAllocated &&
					record.CapacityUtilized == currentCapacityUtilized
					&& !addInLog) //make sure an addInLog is happening, we need to skip emitting a new record when split and exit events happen at the same time
				{
					return;
				}

				// A change at the same instant the record opened would create a zero-length
				// interval, so the open record is adjusted instead.
				if (record.StartTime == time)
				{
					//check if this is a transparent split
					if (record.PreviousRecord != null &&
						record.PreviousRecord.CapacityScheduled == currentCapacityScheduled &&
						record.PreviousRecord.CapacityAllocated == currentCapacityAllocated &&
						record.PreviousRecord.CapacityUtilized == currentCapacityUtilized)
					{
						//not really a split, reset to the original record
						CollectionHelper.RemoveByReference<ResourceCapacityRecord>(_log, record);
						// The earlier record becomes the open one again, keeping its original
						// source resource.
						_openRecordsMap[resource] = new Tuple<ResourceCapacityRecord, ObjectRunSpace>(record.PreviousRecord, curRecord.Item2);

						record.OnReused();
						record.PreviousRecord.ClearEndTime();

						return;
					}
					else
					{
						record.SetCapacity(currentCapacityScheduled, currentCapacityAllocated, currentCapacityUtilized);
						return;
					}
				}
				else
				{
					// Closing before removal means the new record below starts exactly where the
					// old one ended.
					record.CloseRecord(time, _logExpressions, sourceResource, resource);
					_openRecordsMap.Remove(resource);
				}
			}
			//else no records, so start a new record
			record = new ResourceCapacityRecord(resource, currentCapacityScheduled, currentCapacityAllocated, currentCapacityUtilized, time, _logExpressions, sourceResource, record, scopeStrings);
			_log.Add(record);
			_openRecordsMap[resource] = new Tuple<ResourceCapacityRecord, ObjectRunSpace>(record, sourceResource);
		}



		public bool NotifySimulationEnded(DateTime time, ConversionContext scopeStrings)
		{
			//need to copy _openRecordsMap into temp collection to avoid 'collection is modified' error
			var openRecordsMapList
				= _openRecordsMap.Select(m => m).OrderBy(m => m.Value.Item1.StartTime).ThenBy(m => m.Key.DisplayName).ToArray();

			//end of simulation so end all open entities
			foreach (var openRecordKvp in openRecordsMapList)
			{
				// Forcing the update closes every open record even if its capacity did not change.
				UpdateRecord(openRecordKvp.Value.Item2, openRecordKvp.Key, time, scopeStrings, true);
			}
			//next line returns true if there were any values to add, false otherwise
			return openRecordsMapList.Length != 0;
		}
	}
}
