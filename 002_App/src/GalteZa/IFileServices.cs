using System.Collections.Generic;

namespace GalteZa
{
    public interface IFileServices
    {
        /// <summary>
        /// The flag decides whether child directories are searched as well.
        /// </summary>
        IEnumerable<IFileReference> GetAllReferences(string pattern, bool includeChildDirectories);
        IFileReference CreateEntry(string path);
        IFileReference GetReference(string pathOnly, string fileName);
    }
}
