using System;
using System.Linq;
using System.Collections.Generic;

namespace Steps2
{
    /// <summary>
    /// Splits on backslashes and rejoins, keeping UNC and leading separators attached to the next
    /// segment.
    /// </summary>
    internal static class PathNormalizer
    {
        internal static string NormalizePath(string name)
        {
            var splits = name.Split('\\');
            var normalizedFilePath = new List<string>(splits.Length);
            string drivePrefix = string.Empty;
            bool metUNCStyleFileSplit = false;
            for (int i = 0; i < splits.Length; i++)
            {
                var split = splits[i];
                // Empty segments come from leading or doubled backslashes; they are carried as a
                // prefix instead of being dropped, e.g. "\\srv\share" keeps "\\srv" as one
                // segment.
                if (split == string.Empty)
                {
                    drivePrefix += '\\';
                    metUNCStyleFileSplit = true;
                    continue;
                }
                if (metUNCStyleFileSplit)
                {
                    // The prefix is used only right after empty segments; it is cleared
                    // afterward.
                    normalizedFilePath.Add(drivePrefix + split);
                }
                else
                {
                    normalizedFilePath.Add(split);
                }
                drivePrefix = string.Empty;
                metUNCStyleFileSplit = false;
            }
            // Each segment goes through DirectoryCopier.MakeValidFileName before joining.
            return String.Join("\\", normalizedFilePath.Select(x => ComponentExtensions.DirectoryCopier.MakeValidFileName(x)));
        }

        /// <summary>
        /// Turns the backslash separators of names stored in projects into the separator of the
        /// platform, so a stored name can be combined with a folder on any system.
        /// </summary>
        internal static string ToPlatformPath(string path)
        {
            if (path == null)
            {
                return null;
            }
            return System.IO.Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', System.IO.Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// The folder path ending with one directory separator, so that names under it are the
        /// rest of their full paths.
        /// </summary>
        internal static string EnsureTrailingSeparator(string directory)
        {
            if (string.IsNullOrEmpty(directory))
            {
                return directory;
            }
            char last = directory[directory.Length - 1];
            if (last == System.IO.Path.DirectorySeparatorChar || last == System.IO.Path.AltDirectorySeparatorChar)
            {
                return directory;
            }
            return directory + System.IO.Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// True when the path is relative and stays below its base: not rooted, and no ".."
        /// segment climbs above the start.
        /// </summary>
        internal static bool IsRelativePath(string path, char separator)
        {
            if (string.IsNullOrEmpty(path) || System.IO.Path.IsPathRooted(path))
            {
                return false;
            }
            int depth = 0;
            foreach (string segment in path.Split(new[] { separator, '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (segment == "..")
                {
                    depth--;
                    if (depth < 0)
                    {
                        return false;
                    }
                }
                else if (segment != ".")
                {
                    depth++;
                }
            }
            return true;
        }

        /// <summary>
        /// The path without separators at its start and end, so Path.Combine keeps what comes
        /// before it.
        /// </summary>
        internal static string RemoveSlashesFromStartAndEnd(string path)
        {
            return path?.Trim('\\', '/');
        }

        /// <summary>
        /// The path without separators at its end.
        /// </summary>
        internal static string RemoveEmptySuffixFromPath(string path)
        {
            return path?.TrimEnd('\\', '/');
        }
    }
}
