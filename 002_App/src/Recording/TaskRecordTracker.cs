/*
 * Follows tasks while a run executes. CreateRecord builds a task record, evaluates task-started
 * expressions, adds the record to the task log and the active set, then applies the current task
 * state to every active record with that task id. ReleaseRecord ends a record and evaluates
 * task-completed expressions, or drops the record from the log when its end equals its start, and
 * in both cases removes it from the active set. At simulation end each record still active is
 * released and replaced by a copy that starts at the end time and stays active.
 */
using System;
using GalteZa;
using System.Linq;
using System.Collections.Generic;
using Dorvetec.Engine.TaskSequences;

namespace Recording
{
    internal class TaskRecordTracker : PropertyGrid.ISimulationEndListener
    {
        private readonly PeriodicStatistics.TaskLog _taskLog; // Receives a record for every task that starts
        private readonly PeriodicStatistics.TaskLogExpressionCollection _logExpressions; // Log expression definitions for this task log
        private readonly Descriptors.IStatisticsSettings _settings;
        private readonly HashSet<TaskRecord> _activeRecords = new HashSet<TaskRecord>(); // Holds records for the tasks currently in progress

        public TaskRecordTracker(PeriodicStatistics.TaskLog logHolder, PeriodicStatistics.TaskLogExpressionCollection taskLogExpressionDefinitions, Descriptors.IStatisticsSettings model)
        {
            _taskLog = logHolder;
            _logExpressions = taskLogExpressionDefinitions;
            _settings = model;
        }

        public object CreateRecord(Definitions.TokenRunSpace2 curr_entity, Storage.ObjectRunSpace sender, Storage.IModelScope curr_task, int taskId, string taskSequenceName, TaskState currentTaskState, DateTime simTime, ComponentExtensions.ConversionContext context)
        {
            var entity = sender as Nodes.TravelingEntity;
            // The parent object is the station's parent for a traveling entity, else the sender,
            // else the task's parent; curr_task must be non-null when neither earlier choice
            // yields a value.
            Storage.ObjectRunSpace? parentEntityObj = entity?.GetStationRef()?.ParentRunSpace ?? sender ?? curr_task.ParentRunSpace;
            TaskRecord record = new TaskRecord(taskId, entity, parentEntityObj, entity?.GetStationRef(), curr_task, taskSequenceName, simTime, _settings, context);
            record.ColumnValues.EvaluateAll(LogExpressionEvaluationType.TaskStarted, _logExpressions, curr_task.GetRunContext().SiteObjectsRunSpace(), sender, null, curr_entity);
            _taskLog.Add(record);
            _activeRecords.Add(record);
            // This runs after the record joins the active set, so the new record receives the
            // current state as well.
            UpdateRecordsByTaskId(taskId, currentTaskState, simTime);

            return record;
        }

        public void ReleaseRecord(object userData, DateTime simTime, Definitions.TokenRunSpace2 curr_entity, Storage.ObjectRunSpace sender, Storage.IModelScope curr_task)
        {
            if (!(userData is TaskRecord recordStarted))
            {
                return;
            }

            // TrySetEndTime fails only when the end equals the start, for example a task released
            // at the same simulation time it was created.
            if (recordStarted.TrySetEndTime(simTime))
            {
                recordStarted.ColumnValues.EvaluateAll(
                    LogExpressionEvaluationType.TaskCompleted,
                    _logExpressions,
                    curr_task?.GetRunContext().SiteObjectsRunSpace(),
                    sender, null,
                    curr_entity);
            }
            else
            {
                // Interrupted tasks should not be written to the log
                int i = ComponentExtensions.CollectionHelper.FindIndex<TaskRecord>(_taskLog, n => n == recordStarted);
                if (i != -1)
                {
                    _taskLog.RemoveAt(i);
                }
            }

            _activeRecords.Remove(recordStarted);
        }

        public void UpdateRecordsByTaskId(int taskId, TaskState taskState, DateTime simTime)
        {
            // Every active record sharing the task id receives the state, not only the newest one.
            foreach (TaskRecord record in _activeRecords.Where(i => i.TaskId == taskId))
            {
                record.RecordState(taskState, simTime);
            }
        }

        public bool NotifySimulationEnded(System.DateTime simTime, ComponentExtensions.ConversionContext context)
        {
            //  Sort the set of interrupted tasks so that
            //  their order near the completion time is predictable (otherwise it's based on entity ID, which we don't use anywhere else)
            var toEnd = (
                from i in _activeRecords
                orderby i.StartTime, i.EntityName, i.TaskSequenceName, i.TaskName
                select i).ToArray();

            foreach (TaskRecord i in toEnd)
            {
                // The copy is taken from the record while it is still open, before ReleaseRecord
                // ends it or removes a zero-length one from the log.
                TaskRecord interruptionRecord = i.CopyWithStartTime(simTime, _settings, context);
                ReleaseRecord(i, simTime, null, null, null);
                _taskLog.Add(interruptionRecord);
                _activeRecords.Add(interruptionRecord);
            }

            // Returns true when at least one record was still active at the end.
            return toEnd.Length > 0;
        }
    }
}
