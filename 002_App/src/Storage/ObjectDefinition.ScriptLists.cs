namespace Storage
{
    /// <summary>
    /// Changes to the definition's import and export script lists, reported by the lists after
    /// they changed. Scripts are not in the name registry; a change to a list this definition
    /// owns changes the model's scripts.
    /// </summary>
    internal partial class ObjectDefinition
    {
        internal void AddChildObject(global::Calendars.ScriptObject script, int index)
        {
            OnScriptListChanged(script);
        }

        internal void RemoveChildObject(global::Calendars.ScriptObject script)
        {
            OnScriptListChanged(script);
        }

        internal void ReplaceChildObject(int index, global::Calendars.ScriptObject oldScript, global::Calendars.ScriptObject newScript)
        {
            if (oldScript != null && oldScript.IsOwnedBy(this))
            {
                ApplyChanges(ChangeFlags.Scripts);
                return;
            }
            OnScriptListChanged(newScript);
        }

        /// <summary>
        /// A script with no owner yet counts as this definition's: the lists are the definition's
        /// own.
        /// </summary>
        private void OnScriptListChanged(global::Calendars.ScriptObject script)
        {
            if (script == null || script.ParentObjDef == null || script.IsOwnedBy(this))
            {
                ApplyChanges(ChangeFlags.Scripts);
            }
        }
    }
}
