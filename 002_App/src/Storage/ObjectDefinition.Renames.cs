using Experimentation;
using PropertyGrid;

namespace Storage
{
    /// <summary>
    /// Renames of the definition's schedules and scripts, reported by the item after it took its
    /// new name. Like RenameGridDataImporter: the registry entry of a registered item moves from
    /// the old name to the new one, and a change is counted when the item belongs to this
    /// definition.
    /// </summary>
    internal partial class ObjectDefinition
    {
        /// <summary>
        /// Work schedules are registered under their names (InsertSeriesAt), so the entry moves;
        /// the listeners are told of the rename (Scope1) before the definition refreshes.
        /// </summary>
        internal void OnCalendarRenamed(WorkSchedule schedule, string oldName)
        {
            RegisterNameAlias(oldName, schedule.Name, schedule);
            if (IsNotSuspended())
            {
                UpdateAll(listener => listener.UpdateForParentObjectWorkScheduleChange(schedule, ChangeScope.Scope1), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }
            RefreshAndUpdate();
            if (schedule.IsOwnedBy(this))
            {
                ApplyChanges(ChangeFlags.All);
            }
        }

        /// <summary>
        /// Table schedules are not in the name registry; their new name only changes the model.
        /// </summary>
        internal void InstanceNameChanged(TableSchedule schedule, string oldName)
        {
            if (schedule.IsOwnedBy(this))
            {
                ApplyChanges(ChangeFlags.All);
            }
        }

        internal void RenameImportScript(ImportScript script, string oldName)
        {
            if (script.IsOwnedBy(this))
            {
                ApplyChanges(ChangeFlags.All);
            }
        }

        internal void OnScriptRenamed(ExportScript script, string oldName)
        {
            if (script.IsOwnedBy(this))
            {
                ApplyChanges(ChangeFlags.All);
            }
        }
    }
}
