using System;
using System.IO;

namespace Scheduling
{
    /// <summary>
    /// A file a library of object definitions is read from; it tells when the file changes or
    /// goes away, so the library can be read again or dropped.
    /// </summary>
    internal interface LibrarySource
    {
        /// <summary>
        /// The name of the library (the file name without extension).
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The full path of the file.
        /// </summary>
        string FullyQualifiedPathName { get; }

        /// <summary>
        /// The path relative to the folder the library was loaded from; null when there is none.
        /// </summary>
        string RelativePathFromLoadLocation { get; }

        /// <summary>
        /// Opens the file for reading; null when it cannot be opened.
        /// </summary>
        Stream OpenReadStream();

        event Action<LibrarySource> ResourceChanged;

        event Action<LibrarySource> ResourceRemoved;
    }
}
