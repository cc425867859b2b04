/*
 * Wraps paths from a file store as temporary-copy file references, either for one given path or
 * for each path listed under a location. Enumeration is lazy, so the store is queried only when
 * iterated.
 */
using System.Collections.Generic;
using GalteZa;
using PeriodicStatistics;

namespace ReplicationRunner
{
    internal static class FileReferenceFactory
    {
        public static IFileReference CreateReference(IFileStore repository, string scheme, string path, string repositoryPath)
        {
            return new TempCopyFileReference(repository, scheme, path, repositoryPath);
        }

        public static IEnumerable<IFileReference> EnumerateReferences(IFileStore repository, string scheme, string repositoryPath, bool recursive)
        {
            foreach (string itemPath in repository.GetPathsForLocation(repositoryPath, recursive))
            {
                // When not recursive, any listed path containing a forward or back slash counts as
                // nested and is skipped.
                if (recursive == false && (itemPath.Contains("/") || itemPath.Contains("\\")))
                {
                    continue;
                }

                yield return new TempCopyFileReference(repository, scheme, itemPath, repositoryPath);
            }
        }
    }
}
