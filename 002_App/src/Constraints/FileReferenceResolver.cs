/*
 * Turns a path string into file references. A string that starts with a bracketed store name goes
 * to that file store, provided a lookup function is given; anything else goes to the local file
 * system. Each public method first asks ParseFileStore to split the string. A null store means
 * there is no valid bracket prefix, and the local fallback runs. An unknown name inside valid
 * brackets throws instead of falling back.
 */
using System;
using System.Collections.Generic;
using PeriodicStatistics;
using ReplicationRunner;
using GalteZa;

namespace Constraints
{
  internal static class FileReferenceResolver
  {
    /// <summary>
    /// With a store, the whole text after the bracket becomes the folder path, because no split at
    /// a separator is asked for.
    /// </summary>
    public static IEnumerable<IFileReference> ResolveReferences(
      string fileApathAndPattern,
      string projectFileName,
      bool includeChildDirectories,
      Func<string, IFileStore> findFileConnectionByName = null)
    {
      if (findFileConnectionByName != null)
      {
        IFileStore fileStore = FileReferenceResolver.ParseFileStore(fileApathAndPattern, false, findFileConnectionByName, out string fileStoreName, out string _, out string folderPath);
        if (fileStore != null)
          return FileReferenceFactory.EnumerateReferences(fileStore, fileStoreName, folderPath, includeChildDirectories);
      }
      return LocalFileReference.FindFiles(fileApathAndPattern, projectFileName, includeChildDirectories);
    }

    /// <summary>
    /// When location is blank, fileName itself may carry the store prefix and is split into folder
    /// and file. Otherwise location carries the prefix and fileName is used as the file path.
    /// Without a store, CreateInDirectory makes the local reference and creates the target folder
    /// on disk.
    /// </summary>
    public static IFileReference ResolveOrCreateReference(
      string fileName,
      string projectFileName,
      string location = null,
      Func<string, IFileStore> findFileConnectionByName = null)
    {
      if (findFileConnectionByName != null)
      {
        if (string.IsNullOrWhiteSpace(location))
        {
          IFileStore fileStore = FileReferenceResolver.ParseFileStore(fileName, true, findFileConnectionByName, out string fileStoreName, out string path, out string folderPath);
          if (fileStore != null)
            return FileReferenceFactory.CreateReference(fileStore, fileStoreName, path ?? string.Empty, folderPath);
        }
        else
        {
          IFileStore fileStore = FileReferenceResolver.ParseFileStore(location, false, findFileConnectionByName, out string fileStoreName, out string _, out string folderPath);
          if (fileStore != null)
            return FileReferenceFactory.CreateReference(fileStore, fileStoreName, fileName, folderPath);
        }
      }
      return LocalFileReference.CreateInDirectory(location, fileName, projectFileName);
    }

    /// <summary>
    /// Store handling is the same as in ResolveOrCreateReference, but the local fallback only
    /// builds the reference and does not touch the disk.
    /// </summary>
    public static IFileReference ResolveReference(
      string fileName,
      string projectFileName,
      string location = null,
      Func<string, IFileStore> findFileConnectionByName = null)
    {
      if (findFileConnectionByName != null)
      {
        if (string.IsNullOrWhiteSpace(location))
        {
          IFileStore fileStore = FileReferenceResolver.ParseFileStore(fileName, true, findFileConnectionByName, out string fileStoreName, out string path, out string folderPath);
          if (fileStore != null)
            return FileReferenceFactory.CreateReference(fileStore, fileStoreName, path ?? string.Empty, folderPath);
        }
        else
        {
          IFileStore fileStore = FileReferenceResolver.ParseFileStore(location, false, findFileConnectionByName, out string fileStoreName, out string _, out string folderPath);
          if (fileStore != null)
            return FileReferenceFactory.CreateReference(fileStore, fileStoreName, fileName, folderPath);
        }
      }
      return LocalFileReference.Create(fileName, projectFileName, location);
    }

    private static IFileStore ParseFileStore(
      string arg,
      bool atLeastOneForwardSlashRequired,
      Func<string, IFileStore> findFileConnectionByName,
      out string fileStoreName,
      out string path,
      out string folderPath)
    {
      path = (string) null;
      folderPath = string.Empty;
      fileStoreName = string.Empty;
      // The string needs at least '[', one name character and ']'. For example, "[]x" passes this
      // check but yields an empty name, which is rejected below.
      if (arg == null || arg.Length <= 2 || arg[0] != '[')
        return (IFileStore) null;
      int length = arg.IndexOf(']');
      if (length == -1)
        return (IFileStore) null;
      string str1 = arg.Substring(length + 1);
      // Example: "[Blob]data/in.csv" gives the name "Blob" and the rest "data/in.csv".
      string str2 = arg.Substring(1, length - 1);
      if (str2.Length <= 0 || str2.Contains('/') || str2.Contains('\\'))
        return (IFileStore) null;
      IFileStore fileStore = findFileConnectionByName(str2);
      if (fileStore == null)
        throw new InvalidOperationException("Could not find File Store (or implementation for File Store) '" + str2 + "'");
      fileStoreName = str2;
      if (atLeastOneForwardSlashRequired)
      {
        // The split is at the first separator only. The example gives folderPath "data" and path
        // "in.csv", and "[S]a/b/c.csv" gives folder "a" and path "b/c.csv". With no separator the
        // whole rest is the folder and path stays null, which callers turn into an empty path.
        int num = str1.IndexOfAny(new char[2]
        {
          '/',
          '\\'
        });
        if (num != -1)
        {
          folderPath = str1.Substring(0, num);
          path = str1.Substring(num + 1);
        }
        else
          folderPath = str1;
      }
      else
        folderPath = str1;
      return fileStore;
    }
  }
}
