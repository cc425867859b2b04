/*
 * Creates paths under a base directory, by default a ModelRunner folder in the system temp path,
 * making the needed directories on demand and naming entries with new GUIDs. The path methods
 * return names only and create no files. TempFolderScope owns a unique directory and deletes it
 * recursively on Dispose.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Support
{
  internal class TempFolder
  {
    private static readonly TempFolder DefaultInstance = new TempFolder(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ModelRunner"));

    private readonly string basePath;

    private const int MaxPrefixLength = 40;

    private string BasePath => basePath;

    public static TempFolder Create(string path) => new TempFolder(path);

    public static TempFolder Default => DefaultInstance;

    private TempFolder(string path)
    {
      basePath = path;
    }

    internal string CreateSubdirectory(string name)
    {
      // Directory.CreateDirectory does nothing when the directory already exists, so repeated
      // calls are harmless.
      System.IO.Directory.CreateDirectory(BasePath);
      string path = GetPath(name);
      System.IO.Directory.CreateDirectory(path);
      return path;
    }

    public string GetPath(string name) => System.IO.Path.Combine(BasePath, name);

    /// <summary>
    /// The prefix is joined to the GUID with no separator.
    /// </summary>
    public string CreateUniqueDirectory(string? prefix = null) => this.CreateSubdirectory((prefix ?? string.Empty) + Guid.NewGuid().ToString());

    public string GetTempFilePath() => GetTempFilePathWithExtension(".tmp");

    public string GetTempFilePathWithExtension(string extension) => System.IO.Path.Combine(this.CreateSubdirectory("Temp"), Guid.NewGuid().ToString() + extension);

    [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "I will not make this a breaking change right now")]
    public string GetTruncatedTempPath(string prefix, string extension)
    {
      string path = this.CreateSubdirectory("Temp");
      // A null prefix throws here; prefixes longer than 40 characters are cut to 40.
      if (prefix.Length > MaxPrefixLength)
        prefix = prefix.Substring(0, MaxPrefixLength);
      return System.IO.Path.Combine(path, prefix + Guid.NewGuid().ToString() + extension);
    }

    /// <summary>
    /// With folder out, postfix a and extension .csv the result is
    /// &lt;base&gt;/out/&lt;guid&gt;_a.csv.
    /// </summary>
    public string GetUniquePath(string extension, string folder, string? postfix = null) => Path.Combine(this.CreateSubdirectory(folder), Guid.NewGuid().ToString() + (postfix != null ? "_" + postfix : string.Empty) + extension);

    public TempFolderScope CreateScope(string? prefix = null) => new TempFolderScope(this.CreateUniqueDirectory(prefix));

    public class TempFolderScope : IDisposable
    {
      private string folderPath;

      public TempFolderScope(string path)
      {
        this.folderPath = path;
      }

      public string FolderPath => this.folderPath;

      public void Dispose()
      {
        // Any failure, including a folder that is already gone, is swallowed, so the folder may
        // remain on disk.
        try
        {
          System.IO.Directory.Delete(this.folderPath, true);
        }
        catch
        {
        }
      }
    }
  }
}
