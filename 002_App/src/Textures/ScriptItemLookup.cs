using System;
using Storage;
using Visuals;

namespace Textures
{
    /// <summary>
    /// Finds the script step type a process step names by its Id (the step type ScriptStep
    /// writes), in the given model and then in its parent facilities. A key that is no Guid (a
    /// built-in step name) finds nothing, so built-in steps are never shadowed.
    /// </summary>
    internal static class ScriptItemLookup
    {
        public static bool TryFind(string key, ObjectDefinition definition, out ScriptItem result)
        {
            result = null;
            if (string.IsNullOrEmpty(key))
                return false;
            if (!Guid.TryParse(key, out Guid id))
                return false;
            for (ObjectDefinition current = definition; current != null; current = current.ParentFacility)
            {
                if (current.GetScriptSteps() == null)
                    continue;
                result = current.GetScriptSteps().FindById(id);
                if (result != null)
                    return true;
            }
            return false;
        }
    }
}
