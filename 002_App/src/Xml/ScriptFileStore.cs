/*
 * Moves script text between scripted objects and the .py files named by ScriptFilePaths, and
 * parses those names back. Writes overwrite the file in UTF-8, ReadAndRemoveScript returns the
 * content and deletes the file, and RenameScript moves a file from an old-name path to the
 * current-name path. Delete and rename retry up to five times with 100 ms pauses, and every
 * failure is reported through the caller's log delegate rather than thrown.
 */
namespace Xml
{
    using Support;
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using Microsoft.Extensions.Logging;

    internal static class ScriptFileStore
    {
        public static void WriteInitialContent(IScriptedObject @this, Action<string, LogLevel> log)
        {
            WriteScriptContent(@this, @this.InitialContent, log);
        }

        /// <summary>
        /// Returns null when no file exists. The read itself is not guarded, so a read error
        /// propagates; only the delete is retried.
        /// </summary>
        public static string ReadAndRemoveScript(IScriptedObject @this, Action<string, LogLevel> log)
        {
            string content = default;

            // Read script content from disk
            string scriptPath = @this.GetFullPath();
            if (File.Exists(scriptPath))
            {
                content = File.ReadAllText(scriptPath);
                // Stops at the first successful delete; after five failures the file stays on disk
                // but its content is still returned.
                for (int attempt = 0; attempt < 5; attempt++)
                {
                    try
                    {
                        File.Delete(scriptPath);
                        break;
                    }
                    catch (Exception ex)
                    {
                        log.Invoke($"Failed to remove script file {scriptPath}: {ex.Message}", LogLevel.Error);
                    }

                    Thread.Sleep(100);
                }
            }

            return content;
        }

        /// <summary>
        /// scriptName is the earlier object name: the file at that name's path is moved to the path
        /// for the current name. Nothing happens if the old file is absent or both names give the
        /// same path.
        /// </summary>
        public static void RenameScript(IScriptedObject @this, string scriptName, Action<string, LogLevel> log)
        {
            string sourcePath = @this.GetFullPath(scriptName);
            string targetPath = @this.GetFullPath();

            if (File.Exists(sourcePath) && sourcePath != targetPath)
            {
                for (int attempt = 0; attempt < 5; attempt++)
                {
                    try
                    {
                        // File.Move throws if the target already exists, which counts as a failed
                        // attempt and is retried and logged like any other.
                        File.Move(sourcePath, targetPath);
                        break;
                    }
                    catch (Exception ex)
                    {
                        // attempt is zero-based, so the five messages read Try 0 to Try 4.
                        log.Invoke($"[Try {attempt}] Failed to rename script file from {sourcePath} to {targetPath}: {ex.Message}", LogLevel.Error);
                    }

                    Thread.Sleep(100);
                }
            }
        }

        public static void WriteScriptContent(IScriptedObject scriptedObject, string scriptContent, Action<string, LogLevel> log)
        {
            // Null leaves any existing file untouched; an empty string still writes and truncates
            // the file.
            if (scriptContent == null)
            {
                return;
            }

            try
            {
                // Write the script content to disk
                string scriptPath = scriptedObject.GetFullPath();

                // false overwrites instead of appending, and Encoding.UTF8 writes a byte-order
                // mark at the start of the file.
                using (var writer = new StreamWriter(scriptPath, false, Encoding.UTF8))
                {
                    log.Invoke("Writing content to " + scriptPath + "...", LogLevel.Debug);
                    writer.Write(scriptContent);
                }

                log.Invoke("Wrote content to " + scriptPath, LogLevel.Debug);
            }
            catch (Exception ex)
            {
                log.Invoke($"Error setting script content for {scriptedObject.ScriptedObjectTypeName} {scriptedObject.ScriptedObjectName}: {ex.Message}", LogLevel.Error);
            }
        }

        /// <summary>
        /// Inverts GetFileName: the first underscore separates type from object name.
        /// "Filter_my_obj.py" gives ("Filter", "my_obj"); "README.py" and names not ending in
        /// lowercase ".py" give null.
        /// </summary>
        public static (string typeName, string objectName)? ParseScriptFileName(string filePath)
        {
            string fileName = Path.GetFileName(filePath);
            if (!fileName.EndsWith(".py"))
            {
                return null;
            }

            string[] parts = fileName.Split('_');
            if (parts.Length < 2)
            {
                return null;
            }

            string typeName = parts[0];
            // Rejoining the remaining pieces with underscores keeps object names that contain
            // underscores intact.
            string objectName = StringExtensions.RemoveSuffix(string.Join("_", parts.Skip(1)), ".py");
            return (typeName, objectName);
        }

        /// <summary>
        /// Null when the path is not a parseable script file name; GetScriptObjectName below
        /// behaves the same way.
        /// </summary>
        public static string GetScriptType(string filePath)
        {
            return ParseScriptFileName(filePath)?.typeName;
        }

        public static string GetScriptObjectName(string filePath)
        {
            return ParseScriptFileName(filePath)?.objectName;
        }
    }
}
