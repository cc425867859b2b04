/*
 * Names a scripted object's script file as type name, underscore, object name and ".py" inside its
 * parent definition's script directory; an optional name replaces the object's own one.
 */
namespace Xml
{
    using Storage;
    using System.IO;

    internal static class ScriptFilePaths
    {
        public static string GetFileName(this IScriptedObject @this, string newObjectName = null)
        {
            // Type "Filter" with name "Main" gives "Filter_Main.py".
            return $"{@this.ScriptedObjectTypeName}_{newObjectName ?? @this.ScriptedObjectName}.py";
        }

        public static string GetFullPath(this IScriptedObject @this, string newObjectName = null)
        {
            return Path.Combine(@this.ParentObjDef.GetScriptDirectory(), @this.GetFileName(newObjectName));
        }
    }
}
