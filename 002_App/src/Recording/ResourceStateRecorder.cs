using System;
using System.Collections.Generic;
using System.Linq;

namespace Recording
{
	using AllocationModel;
	using GalteZa;
	using Bindings;
	using ComponentExtensions;
	using Descriptors;
	using PropertyGrid;
	using Storage;

	/// <summary>
	/// Writes the resource state log: one record per stretch of time a resource spends in one state.
	/// The open record of each resource is kept so it can be closed when the state changes and at the
	/// end of the run.
	/// </summary>
	class ResourceStateRecorder : ISimulationEndListener
	{
		readonly ResourceStateLog log;
		readonly Properties.ResourceStateLogExpressionList expressions;
		readonly IStatisticsSettings settings;
		/// <summary>
		/// Keyed by resource; each value holds the open record and the run space the record's
		/// expressions are evaluated in.
		/// </summary>
		readonly Dictionary<ObjectRunSpace, Tuple<ResourceStateRecord, ObjectRunSpace>> openRecords = new Dictionary<ObjectRunSpace, Tuple<ResourceStateRecord, ObjectRunSpace>>();

		public ResourceStateRecorder(ResourceStateLog log, Properties.ResourceStateLogExpressionList expressions, IStatisticsSettings settings)
		{
			this.log = log;
			this.expressions = expressions;
			this.settings = settings;
		}

		/// <summary>
		/// Records the current state of the resource: a changed state closes the open record and opens
		/// a new one; with closeOpenRecord the open record is closed even when the state is unchanged
		/// (the end of the run), and no new one is opened then.
		/// </summary>
		public void UpdateRecord(ObjectRunSpace sourceResource, ObjectRunSpace resource, DateTime time, ConversionContext context, bool closeOpenRecord)
		{
			Routing.ResourceCapacity state = resource.ResourceState();
			if (state == null)
			{
				return;
			}
			int stateValue = state.CurrentStateValue();
			Tuple<ResourceStateRecord, ObjectRunSpace> open;
			if (openRecords.TryGetValue(resource, out open))
			{
				ResourceStateRecord record = open.Item1;
				if (record.StateValue == stateValue && !closeOpenRecord)
				{
					return;
				}
				if (record.StartTime == time && !closeOpenRecord)
				{
					// A change at the instant the record opened would leave a zero-length stretch,
					// so that record gives way to the new one.
					CollectionHelper.RemoveByReference<ResourceStateRecord>(log, record);
				}
				else
				{
					// Exit values are taken before the end time is set, so they see the state at the
					// close.
					record.LogExpressionValues.EvaluateAll(LogExpressionEvaluationType.Exit, expressions, open.Item2, resource, null, null, null);
					record.SetEndTime(time);
				}
				openRecords.Remove(resource);
				if (closeOpenRecord)
				{
					return;
				}
			}
			else if (closeOpenRecord)
			{
				return;
			}
			ResourceStateRecord next = new ResourceStateRecord(resource.HierarchicalName, resource.DisplayName, state.GetUtilizationType(stateValue).ToString(), state.CurrentStateName(), string.Empty, stateValue, time, DateTime.MaxValue, context);
			next.LogExpressionValues.EvaluateAll(LogExpressionEvaluationType.Entry, expressions, sourceResource, resource, null, null, null);
			log.Add(next);
			openRecords[resource] = new Tuple<ResourceStateRecord, ObjectRunSpace>(next, sourceResource);
		}

		/// <summary>
		/// Closes every open record at the end of the run; true when there were any.
		/// </summary>
		public bool NotifySimulationEnded(DateTime time, ConversionContext context)
		{
			// A copy, since closing removes entries from the map.
			var open = openRecords.OrderBy(entry => entry.Value.Item1.StartTime).ThenBy(entry => entry.Key.DisplayName).ToArray();
			foreach (var entry in open)
			{
				UpdateRecord(entry.Value.Item2, entry.Key, time, context, true);
			}
			return open.Length != 0;
		}
	}
}
