using System;
using System.Collections.Generic;
using System.Linq;

namespace Recording
{
	using ComponentExtensions;
	using Descriptors;
	using PeriodicStatistics;
	using PropertyGrid;
	using Storage;
	using TaskState = Dorvetec.Engine.TaskSequences.TaskState;

	/// <summary>
	/// Writes the task state log: one record per stretch of time a task of a task sequence spends
	/// in one state. The open record of each task is kept until the state changes or the task ends.
	/// </summary>
	class TaskStateRecorder : ISimulationEndListener
	{
		readonly GridColumnBlock log;
		readonly MapHeaderBlock expressions;
		readonly IStatisticsSettings settings;
		readonly Dictionary<int, OpenTask> openTasks = new Dictionary<int, OpenTask>();

		sealed class OpenTask
		{
			public TaskStateRecord Record;
			public ObjectRunSpace Site;
			public ObjectRunSpace Entity;
		}

		public TaskStateRecorder(GridColumnBlock log, MapHeaderBlock expressions, IStatisticsSettings settings)
		{
			this.log = log;
			this.expressions = expressions;
			this.settings = settings;
		}

		/// <summary>
		/// Forgets the open record of the task (it stays in the log as it is).
		/// </summary>
		public void ClearTask(int taskId)
		{
			openTasks.Remove(taskId);
		}

		/// <summary>
		/// Ends the open record of the task at the given time.
		/// </summary>
		public void EndTask(int taskId, ObjectRunSpace site, ObjectRunSpace entity, DateTime time)
		{
			OpenTask open;
			if (openTasks.TryGetValue(taskId, out open))
			{
				Close(open, time, site, entity);
				openTasks.Remove(taskId);
			}
		}

		/// <summary>
		/// Records that the task is now in the state: the open record is closed and a new one opened,
		/// unless the state is unchanged (and force is not set). stateName replaces the state's own
		/// name when given; entity defaults to the owner and userData to the site object.
		/// </summary>
		public void UpdateTask(int taskId, TaskState state, ObjectRunSpace site, ObjectRunSpace owner, string stateName, ObjectRunSpace entity, DateTime time, ConversionContext context, bool force, ObjectRunSpace userData)
		{
			string name = stateName ?? state.ToString();
			ObjectRunSpace recordEntity = entity ?? owner;
			TaskStateRecord prior = null;
			OpenTask open;
			if (openTasks.TryGetValue(taskId, out open))
			{
				if (!force && open.Record.StateName == name)
				{
					return;
				}
				prior = open.Record;
				Close(open, time, site, recordEntity);
				openTasks.Remove(taskId);
			}
			TaskStateRecord record = new TaskStateRecord(taskId, name, recordEntity, time, expressions, userData ?? site, prior, context);
			log.Add(record);
			openTasks[taskId] = new OpenTask { Record = record, Site = site, Entity = recordEntity };
		}

		/// <summary>
		/// A record that would end where it starts is taken out of the log instead.
		/// </summary>
		void Close(OpenTask open, DateTime time, ObjectRunSpace site, ObjectRunSpace entity)
		{
			if (open.Record.StartTime == time)
			{
				CollectionHelper.RemoveByReference<TaskStateRecord>(log, open.Record);
				return;
			}
			open.Record.Finish(time, expressions, entity ?? open.Entity, site ?? open.Site);
		}

		/// <summary>
		/// Ends every open record at the end of the run; true when there were any.
		/// </summary>
		public bool NotifySimulationEnded(DateTime time, ConversionContext context)
		{
			var open = openTasks.OrderBy(entry => entry.Value.Record.StartTime).ThenBy(entry => entry.Key).ToArray();
			foreach (var entry in open)
			{
				Close(entry.Value, time, entry.Value.Site, entry.Value.Entity);
			}
			openTasks.Clear();
			return open.Length != 0;
		}
	}
}
