namespace ComponentExtensions
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// File system helpers for folders and file names: copying a folder tree, making a name
    /// valid as one path segment, making folders and unique names, and shortening paths for
    /// messages.
    /// </summary>
    internal static class DirectoryCopier
    {
        private const int ShortPathLength = 60;
        private const string Ellipsis = "...";

        /// <summary>
        /// Copies the folder with its files and subfolders into the target folder, which is made
        /// when missing; files already there are overwritten.
        /// </summary>
        public static void Copy(string sourceDirectory, string targetDirectory)
        {
            DirectoryInfo source = new DirectoryInfo(sourceDirectory);
            if (!source.Exists)
            {
                throw new DirectoryNotFoundException("Source directory not found: " + sourceDirectory);
            }
            Directory.CreateDirectory(targetDirectory);
            foreach (FileInfo file in source.GetFiles())
            {
                file.CopyTo(Path.Combine(targetDirectory, file.Name), true);
            }
            foreach (DirectoryInfo subDirectory in source.GetDirectories())
            {
                Copy(subDirectory.FullName, Path.Combine(targetDirectory, subDirectory.Name));
            }
        }

        /// <summary>
        /// Replaces the characters a file or folder name may not hold (and path separators) by
        /// underscores; drive prefixes such as "C:" and the leading backslashes of a UNC segment
        /// are kept.
        /// </summary>
        public static string MakeValidFileName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }
            // A drive prefix ("C:") is a valid first segment of a path.
            if (name.Length == 2 && name[1] == ':' && char.IsLetter(name[0]))
            {
                return name;
            }
            // Leading backslashes come from a UNC path ("\\server") and belong to it.
            int prefixLength = 0;
            while (prefixLength < name.Length && name[prefixLength] == '\\')
            {
                prefixLength++;
            }
            char[] invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            StringBuilder builder = new StringBuilder(name.Length);
            builder.Append(name, 0, prefixLength);
            foreach (char c in name.Substring(prefixLength))
            {
                builder.Append(Array.IndexOf(invalid, c) >= 0 || c < ' ' ? '_' : c);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Makes the folder when missing and returns it; a null or empty name is the current
        /// folder.
        /// </summary>
        public static string EnsureDirectory(string directory)
        {
            if (string.IsNullOrEmpty(directory))
            {
                directory = Directory.GetCurrentDirectory();
            }
            Directory.CreateDirectory(directory);
            return directory;
        }

        /// <summary>
        /// baseName + suffix + extension, made valid as a file name.
        /// </summary>
        public static string MakeUniqueFileName(string baseName, string suffix, string extension)
        {
            return MakeValidFileName((baseName ?? string.Empty) + (suffix ?? string.Empty)) + (extension ?? string.Empty);
        }

        /// <summary>
        /// Shortens a long path for messages: the root and the file name stay, the middle becomes
        /// "...".
        /// </summary>
        public static string ShortenPath(string path)
        {
            if (string.IsNullOrEmpty(path) || path.Length <= ShortPathLength)
            {
                return path;
            }
            string fileName = Path.GetFileName(path);
            string root = Path.GetPathRoot(path) ?? string.Empty;
            int room = ShortPathLength - root.Length - fileName.Length - Ellipsis.Length - 1;
            if (room <= 0)
            {
                return root + Ellipsis + Path.DirectorySeparatorChar + fileName;
            }
            string directory = Path.GetDirectoryName(path) ?? string.Empty;
            return root + Ellipsis + directory.Substring(directory.Length - Math.Min(room, directory.Length - root.Length)) + Path.DirectorySeparatorChar + fileName;
        }
    }
}
