/*
 * Represents a file on the local disk. It holds a path that may be relative, an optional base
 * directory, and the project file whose folder anchors relative paths. Each open call and
 * timestamp read resolves the full path again through ResolveFullPath. The static helpers build
 * references for the resolver in three ways: enumerating a directory, creating a folder before
 * making a reference, or wrapping a path as given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ComponentExtensions;
using GalteZa;
using Steps2;

namespace Constraints
{
  internal class LocalFileReference : IFileReference
  {
    private readonly string path;
    private readonly string name;
    private readonly string projectFileName;
    private readonly string directory;

    public LocalFileReference(string path, string projectFileName, string directory = null)
    {
      this.path = path;
      this.projectFileName = projectFileName;
      this.directory = directory;
      try
      {
        // If Path.GetFileName throws, the whole path serves as the name.
        this.name = System.IO.Path.GetFileName(path);
      }
      catch
      {
        this.name = path;
      }
    }

    public static IEnumerable<IFileReference> FindFiles(
      string fileColonAndPattern,
      string projectFileName,
      bool includeChildDirectories)
    {
      // The argument is resolved as a directory and searched with the pattern "*", so every file
      // in it is returned, plus files in subfolders when asked. Paths inside the project folder
      // come back relative to it.
      return Enumerable.Select<string, LocalFileReference>(Directory.EnumerateFiles(LocalFileReference.ResolveFullPath(fileColonAndPattern, projectFileName, (string) null), "*", includeChildDirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly), (Func<string, LocalFileReference>) (file => new LocalFileReference(LocalFileReference.MakeRelativeToProject(file, projectFileName), projectFileName)));
    }

    public static IFileReference CreateInDirectory(
      string directoryPath,
      string fileName,
      string projectFileName)
    {
      // GetFullPath normalises segments such as ".." before the parent folder is created.
      string fullPath = System.IO.Path.GetFullPath(LocalFileReference.ResolveFullPath(fileName, projectFileName, directoryPath));
      string folder = System.IO.Path.GetDirectoryName(fullPath);
      if (!string.IsNullOrWhiteSpace(folder))
        Directory.CreateDirectory(folder);
      // The reference keeps the project-relative path and no base directory, because the directory
      // is already part of the path.
      return (IFileReference) new LocalFileReference(LocalFileReference.MakeRelativeToProject(fullPath, projectFileName), projectFileName, (string) null);
    }

    public static IFileReference Create(string path, string projectFileName, string location = null)
    {
      return (IFileReference) new LocalFileReference(path, projectFileName, location);
    }

    /// <summary>
    /// Returns the stored path as given, which may still be relative; ResolveFullPath gives the
    /// disk location.
    /// </summary>
    public string GetAbsolutePath() => this.path;

    public string Name => this.name;

    /// <summary>
    /// Example: stored "a.csv" with base directory "out" gives "out\a.csv" on Windows.
    /// </summary>
    public string Path => LocalFileReference.CombineWithDirectory(this.GetAbsolutePath(), this.BaseDirectory);

    private string ProjectFile => this.projectFileName;

    private string BaseDirectory => this.directory;

    public Stream OpenRead()
    {
      string path2 = LocalFileReference.ResolveFullPath(this.GetAbsolutePath(), this.ProjectFile, this.BaseDirectory);
      if (File.Exists(path2))
      {
        try
        {
          // Read-only sharing is tried first. If that open fails, for instance because another
          // handle holds write access, it retries allowing concurrent writers, so the file can
          // still be read.
          return (Stream) File.Open(path2, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
        catch
        {
          return (Stream) File.Open(path2, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }
      }
      else
        throw new InvalidOperationException("Could not find file '" + this.GetAbsolutePath() + "'.");
    }

    public Stream OpenWrite()
    {
      string path1 = LocalFileReference.ResolveFullPath(this.GetAbsolutePath(), this.ProjectFile, this.BaseDirectory);
      string folder = System.IO.Path.GetDirectoryName(path1);
      if (folder != null)
        Directory.CreateDirectory(folder);
      // FileMode.Create truncates an existing file to zero length.
      return (Stream) File.Open(path1, FileMode.Create, FileAccess.Write);
    }

    public Stream OpenReadWrite()
    {
      string path1 = LocalFileReference.ResolveFullPath(this.GetAbsolutePath(), this.ProjectFile, this.BaseDirectory);
      string folder = System.IO.Path.GetDirectoryName(path1);
      if (folder != null)
        Directory.CreateDirectory(folder);
      // OpenOrCreate keeps existing content and starts at position 0.
      return (Stream) File.Open(path1, FileMode.OpenOrCreate, FileAccess.ReadWrite);
    }

    public DateTime LastWriteTime
    {
      get
      {
        string path = LocalFileReference.ResolveFullPath(this.GetAbsolutePath(), this.ProjectFile, this.BaseDirectory);
        if (File.Exists(path))
        {
          FileInfo fileInfo = new FileInfo(path);
          return fileInfo.LastWriteTime;
        }
        // A missing file reports DateTime.MinValue instead of throwing.
        return DateTime.MinValue;
      }
    }

    private static string CombineWithDirectory(string path, string directory)
    {
      // A fully qualified path ignores the directory, and without a directory the path is returned
      // as stored.
      if (LocalFileReference.IsFullyQualified(path))
        return path;
      if (directory == null)
        return path;
      // Leading and trailing slashes are stripped, so that a path starting with a slash does not
      // replace the directory in Path.Combine; a fully qualified directory keeps its root.
      path = System.IO.Path.Combine(LocalFileReference.IsFullyQualified(directory) ? directory : PathNormalizer.RemoveSlashesFromStartAndEnd(directory), PathNormalizer.RemoveSlashesFromStartAndEnd(path));
      return path;
    }

    public static string ResolveFullPath(string path, string projectFileName, string directory)
    {
      path = LocalFileReference.CombineWithDirectory(path, directory);
      // Only relative paths need the project, and their base is the folder holding
      // projectFileName. For example, project "C:\Proj\m.x" and path "data\in.csv" resolve to
      // "C:\Proj\data\in.csv".
      if (LocalFileReference.IsFullyQualified(path))
        return path;
      if (string.IsNullOrWhiteSpace(projectFileName))
        throw new InvalidOperationException("If you are using desktop, you need to save the project before exporting. If you are using portal, local file system paths are not supported. Instead, please leverage external sources such as a database or cloud object storage (e.g. Azure Blob, S3).");
      if (!LocalFileReference.IsFullyQualified(projectFileName))
        throw new InvalidOperationException("Project must be saved to a fully qualified path.");
      string fileAndPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(projectFileName), path);
      try
      {
        // GetFullPath collapses ".." segments; any failure is rethrown as
        // InvalidOperationException naming the combined path.
        fileAndPath = System.IO.Path.GetFullPath(fileAndPath);
      }
      catch
      {
        throw new InvalidOperationException(fileAndPath + " is not a valid path");
      }
      if (!LocalFileReference.IsFullyQualified(fileAndPath))
        throw new InvalidOperationException("Final file path '" + fileAndPath + "' must be a fully qualified path.");
      return fileAndPath;
    }

    /// <summary>
    /// This uses Path.IsPathFullyQualified, so on Windows drive-relative forms such as "C:a" and
    /// rooted forms such as "\a" count as not fully qualified.
    /// </summary>
    private static bool IsFullyQualified(string path) => System.IO.Path.IsPathFullyQualified(path);

    private static string MakeRelativeToProject(string path, string projectFileName)
    {
      // Example: project "C:\Proj\m.x" and file "c:\proj\data\a.csv" give "data\a.csv".
      string directory = PathNormalizer.EnsureTrailingSeparator(PathNormalizer.RemoveEmptySuffixFromPath(System.IO.Path.GetDirectoryName(projectFileName)));
      // The comparison ignores case. The project folder prefix is removed with its separator, so
      // the rest is relative, and trailing separators are trimmed; a path outside the folder is
      // returned unchanged.
      return directory == null || !path.StartsWith(directory, StringComparison.OrdinalIgnoreCase) ? path : path.Substring(directory.Length).TrimEnd(System.IO.Path.DirectorySeparatorChar).TrimEnd(System.IO.Path.AltDirectorySeparatorChar);
    }

    internal static bool IsAsciiLetter(char c)
    {
      // Accepts only the ASCII ranges A to Z and a to z, not other Unicode letters.
      return c >= 'A' && c <= 'Z' || c >= 'a' && c <= 'z';
    }
  }
}
