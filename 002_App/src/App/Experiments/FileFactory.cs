/*
 * Maps a container onto a plain folder on disk. The main stream is the stream handed in, unwrapped
 * for reads or wrapped for signed writes through ComponentExtensions.StreamTransforms, and every
 * other entry is a separate file in a folder beside it. ProjectFileFactory builds StreamContainer
 * instances, setting the read flag and signing mode per call. StreamContainer builds a
 * DirectoryStreamStore the first time StreamStore is read. Entries created through the store get
 * unique names and write straight to files. A read copies the file once into a TempFileStream, and
 * later reads of that name come from the copy.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Collections.Generic;

#region Factory used for desktop

namespace App.Experiments
{
    internal class StreamContainer : Steps2.IContainer, IDisposable
    {
        #region Private members

        private readonly Stream stream;
        private readonly bool forRead;
        private readonly Steps2.ContainerSigning signingMode;
        private readonly string fullyQualifiedPathName;
        private readonly Steps2.ContainerAccess externalStreamSource;
        /// <summary>
        /// Created on first read of StreamStore and kept for the container's life, so the folder is
        /// chosen only once.
        /// </summary>
        private DirectoryStreamStore streamStore;

        #endregion Private members

        public StreamContainer(Stream stream, string fullyQualifiedPathName, Steps2.ContainerAccess externalStreamSource, bool forRead, Steps2.ContainerSigning signingMode)
        {
            this.stream = stream;
            this.forRead = forRead;
            this.fullyQualifiedPathName = fullyQualifiedPathName;
            this.externalStreamSource = externalStreamSource;
            this.signingMode = signingMode;
        }

        public Xml.IArchiveStore StreamStore
        {
            get
            {
                if (streamStore == null)
                {
                    // The folder depends on the access value. With ContainerAccess.ReadOnly,
                    // entries live in a sibling folder named after the file, e.g.
                    // C:\p\Plan.simproj gives C:\p\Plan.Files. With any other value they sit
                    // directly in the folder that holds the file.
                    string directory = Path.GetDirectoryName(fullyQualifiedPathName);
                    if (externalStreamSource == Steps2.ContainerAccess.ReadOnly)
                    {
                        string directoryName = Path.GetFileNameWithoutExtension(fullyQualifiedPathName) + ".Files";
                        directory = Path.Combine(Path.GetDirectoryName(fullyQualifiedPathName), directoryName);
                        // Only a write container creates the sibling folder. A read container
                        // leaves it absent, and the store then lists no streams and returns null
                        // for reads.
                        if (forRead == false)
                        {
                            if (Directory.Exists(directory) == false)
                            {
                                Directory.CreateDirectory(directory);
                            }
                        }
                    }
                    streamStore = new DirectoryStreamStore(directory, signingMode);
                }

                return streamStore;
            }
        }

        public Stream OpenMainStream()
        {
            FileStream fileStream = stream as FileStream;
            // A FileStream that cannot be read, such as a closed or write-only one, is replaced on
            // read by a fresh handle opened from the path.
            if (fileStream != null && !fileStream.CanRead && forRead == true)
            {
                return ComponentExtensions.StreamTransforms.Unwrap(File.OpenRead(fullyQualifiedPathName));
            }
            // Writes are wrapped only when signing is requested, and an unsigned write returns the
            // caller's stream unchanged. Every read path goes through Unwrap.
            if (forRead == false && signingMode == Steps2.ContainerSigning.Signed)
            {
                return ComponentExtensions.StreamTransforms.Wrap(stream);
            }
            if (forRead == true)
            {
                return ComponentExtensions.StreamTransforms.Unwrap(stream);
            }
            return stream;
        }

        public void Dispose()
        {
        }
        #region Private class

        private class DirectoryStreamStore : Xml.IArchiveStore
        {
            #region Private members

            private string directory;
            private Steps2.ContainerSigning signingMode;
            /// <summary>
            /// Names handed out by CreateEntry during this store's lifetime. They are compared
            /// case-sensitively and are not seeded from files already in the folder.
            /// </summary>
            private List<string> entryNames = new List<string>();
            /// <summary>
            /// Keyed by the name passed to OpenReadStream. Once a name is cached, later changes to
            /// that file on disk are not seen.
            /// </summary>
            private readonly Dictionary<string, Steps2.TempFileStream> cachedStreams = new Dictionary<string, Steps2.TempFileStream>();

            #endregion Private members

            public DirectoryStreamStore(string directory, Steps2.ContainerSigning verifySigning)
            {
                this.directory = directory;
                signingMode = verifySigning;
            }

            public Xml.IArchiveEntry CreateEntry(string name)
            {
                //first convert to make it valid
                name = Steps2.PathNormalizer.NormalizePath(name);
                // A taken name gets a counter before its extension, starting at 1, e.g.
                // Data\a.xml, then Data\a1.xml, then Data\a2.xml. For a name with no folder,
                // GetDirectoryName gives an empty string and Combine leaves just the file name.
                string directory = Path.GetDirectoryName(name);
                string justFilename = Path.GetFileNameWithoutExtension(name);
                string justExtension = Path.GetExtension(name);
                string validName = name;
                int i = 1;
                while (entryNames.Contains(validName))
                {
                    validName = Path.Combine(directory, justFilename + i.ToString() + justExtension);
                    i++;
                }
                entryNames.Add(validName);
                // The entry gets the store's root folder from the field, not the local variable
                // above that holds the entry's own subfolder.
                return new DirectoryStreamEntry(this.directory, validName, signingMode);
            }

            public Stream OpenReadStream(string name)
            {
                Steps2.TempFileStream fileWrapperStream = null;
                // Each call returns a new decoded stream over the cached copy, so callers can
                // dispose theirs without affecting other readers.
                if (cachedStreams.TryGetValue(name, out fileWrapperStream))
                    return fileWrapperStream.OpenDecodedStream();

                Stream fileStream = null;
                string fullyQualifiedName = Steps2.PathNormalizer.ToPlatformPath(Path.Combine(directory, name));
                if (File.Exists(fullyQualifiedName))
                {
                    // The file handle is closed right after the copy into the temporary file, so
                    // the original is not held open. A missing file returns null and caches
                    // nothing.
                    using (FileStream internalStream = File.OpenRead(fullyQualifiedName))
                    {
                        fileWrapperStream = new Steps2.TempFileStream(internalStream);
                        cachedStreams[name] = fileWrapperStream;
                        fileStream = fileWrapperStream.OpenDecodedStream();
                    }
                }
                return fileStream;
            }
            public IEnumerable<string> AvailableStreams
            {
                // Lists file names from the top folder only, so files that entries with folder
                // parts wrote into subfolders are not included.
                get { return System.IO.Directory.Exists(directory) ? System.IO.Directory.EnumerateFiles(directory).Select(x => Path.GetFileName(x)) : Enumerable.Empty<string>(); }
            }

            public bool PrepareFromXml(XmlReader xmlReader)
            {
                return false;
            }

            public void WriteToXml(XmlWriter xmlWriter)
            {
            }

            #region Nested class for the file stream entry

            private class DirectoryStreamEntry : Xml.IArchiveEntry
            {
                #region Private members

                private string directory;
                private Steps2.ContainerSigning signingMode;
                private string name;

                #endregion Private members

                public DirectoryStreamEntry(string directory, string name, Steps2.ContainerSigning signingMode)
                {
                    this.name = name;
                    this.directory = directory;
                    this.signingMode = signingMode;
                }

                public string Name
                {
                    get { return name; }
                }

                public Stream OpenWriteStream()
                {
                    // Stored names use backslashes, and ToPlatformPath converts them before the
                    // full path is built. Missing subfolders are created, and FileMode.Create
                    // replaces any existing file.
                    string fullPath = Steps2.PathNormalizer.ToPlatformPath(Path.Combine(directory, name));
                    string targetDirectory = Path.GetDirectoryName(fullPath);
                    if (!Directory.Exists(targetDirectory))
                    {
                        Directory.CreateDirectory(targetDirectory);
                    }
                    FileStream fileWriteStream = File.Open(fullPath, FileMode.Create, FileAccess.Write, FileShare.None);

                    // When signed, only entries ending in .xml (case-insensitive) are wrapped.
                    // Every other entry is written raw.
                    if (signingMode == Steps2.ContainerSigning.Signed && name.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return ComponentExtensions.StreamTransforms.Wrap(fileWriteStream);
                    }
                    return fileWriteStream;
                }
            }

            #endregion Nested class for the file stream entry
        }

        #endregion Private class
    }
}

namespace App.Experiments
{
    using System;

    #region Factory Used for desktop only

    internal class ProjectFileFactory : Steps2.IContainerFactory
    {
        #region Private members

        private readonly string fullyQualifiedPathName;
        private readonly Steps2.ContainerAccess externalStreamSource;

        #endregion Private members

        /// <summary>
        /// ReadOnly is the default and is also the value ContainerFormatRegistry passes, which puts
        /// entries in the sibling .Files folder.
        /// </summary>
        public ProjectFileFactory(string fullyQualifiedPathName, Steps2.ContainerAccess externalStreamSource = Steps2.ContainerAccess.ReadOnly)
        {
            this.fullyQualifiedPathName = fullyQualifiedPathName;
            this.externalStreamSource = externalStreamSource;
        }

        #region Factory methods

        public Steps2.IContainer OpenContainerForRead(Stream stream)
        {
            return new StreamContainer(stream, fullyQualifiedPathName, externalStreamSource, true, Steps2.ContainerSigning.Unsigned);
        }

        public Steps2.IContainer OpenContainerForWrite(Stream stream, Steps2.ContainerSigning signingMode)
        {
            return new StreamContainer(stream, fullyQualifiedPathName, externalStreamSource, false, signingMode);
        }

        public Steps2.IContainer OpenContainerForQuery(Stream stream)
        {
            // A query container is built exactly like a read container: read flag set, unsigned,
            // main stream unwrapped.
            return new StreamContainer(stream, fullyQualifiedPathName, externalStreamSource, true, Steps2.ContainerSigning.Unsigned);
        }

        /// <summary>
        /// Only a null stream fails. The stream's content is not examined.
        /// </summary>
        public bool VerifyContainer(Stream sourceStream, out string failureReason)
        {
            failureReason = null;
            if (sourceStream == null)
            {
                failureReason = "No valid stream given";
                return false;
            }
            return true;
        }

        public bool SigningPreferred
        {
            get { return false; }
        }

        #endregion Factory methods
    }

    #endregion Factory Used for desktop only
}
#endregion
