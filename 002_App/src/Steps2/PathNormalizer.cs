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
                    // The prefix is used only right after empty segments; it is reset to the
                    // segment afterward.
                    normalizedFilePath.Add(drivePrefix + split);
                }
                else
                {
                    normalizedFilePath.Add(split);
                }
                drivePrefix = split;
                metUNCStyleFileSplit = false;
            }
            // Each segment goes through DirectoryCopier.A before joining.
            return String.Join("\\", normalizedFilePath.Select(x => ComponentExtensions.DirectoryCopier.A(x)));
        }
    }
}
