/*
 * Builds containers whose main stream is a single XML package stream and whose other entries live
 * in a Calendars.MemoryFileArchive. The factory holds two settings, cacheToMemory and a container
 * path, and copies both into each container when it is opened. SetContainerPath must therefore be
 * called before the open call for the path to take effect. On each OpenMainStream call, a
 * container checks whether its stream can still be used and re-reads or reopens it if not. It then
 * wraps the stream for signed writes or unwraps it for reads and queries.
 */
using System;
using System.IO;
using System.Xml;

namespace App.Experiments
{
    #region Class to manage XML package streams

    internal class XmlPackageFactory : Steps2.IContainerFactory
    {
        #region Private members

        private bool cacheToMemory;
        private string containerPath;
        #endregion Private members

        public XmlPackageFactory(bool cacheToMemory)
        {
            this.cacheToMemory = cacheToMemory;
        }

        public XmlPackageFactory()
            : this(true)
        {
        }
        #region Properties

        public string GetContainerPath()
        {
            return containerPath;
        }

        public void SetContainerPath(string value)
        {
            containerPath = value;
        }
        #endregion Properties

        #region Factory methods

        public Steps2.IContainer OpenContainerForRead(Stream stream)
        {
            return new XmlPackageContainer(stream, cacheToMemory, XmlPackageMode.Read, Steps2.ContainerSigning.Unsigned, GetContainerPath());
        }

        public Steps2.IContainer OpenContainerForWrite(Stream stream, Steps2.ContainerSigning signingMode)
        {
            return new XmlPackageContainer(stream, cacheToMemory, XmlPackageMode.Write, signingMode, GetContainerPath());
        }

        public Steps2.IContainer OpenContainerForQuery(Stream stream)
        {
            return new XmlPackageContainer(stream, cacheToMemory, XmlPackageMode.Query, Steps2.ContainerSigning.Unsigned, GetContainerPath());
        }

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

        #region Container class

        private class XmlPackageContainer : Steps2.IContainer, IDisposable
        {
            #region Private members

            private readonly Stream stream;
            private readonly bool cacheToMemory;
            private readonly XmlPackageMode mode;
            private readonly Steps2.ContainerSigning signingMode;
            private readonly string containerPath;
            /// <summary>
            /// Built on first read of StreamStore and reused. It takes the cacheToMemory flag and
            /// path that were captured when the container was opened.
            /// </summary>
            private Calendars.MemoryFileArchive streamStore;
            /// <summary>
            /// Copy of a closed MemoryStream's contents, taken once so each later OpenMainStream
            /// call can hand out a new readable stream over the same bytes.
            /// </summary>
            private byte[] cachedBytes;

            #endregion Private members

            public XmlPackageContainer(Stream stream, bool cacheToMemory, XmlPackageMode fileStreamAccess, Steps2.ContainerSigning signingMode, string containerPath)
            {
                this.stream = stream;
                this.cacheToMemory = cacheToMemory;
                mode = fileStreamAccess;
                this.signingMode = signingMode;
                this.containerPath = containerPath;
            }

            public Xml.IArchiveStore StreamStore
            {
                get
                {
                    if (streamStore == null)
                    {
                        streamStore = new Calendars.MemoryFileArchive(cacheToMemory, containerPath);
                    }
                    return streamStore;
                }
            }

            public Stream OpenMainStream()
            {
                Stream mainStream = stream;

                // A closed MemoryStream can no longer seek, but ToArray still returns its
                // contents. A FileStream in that state is instead reopened by its Name, which
                // reads the file as it currently is on disk.
                if (mainStream is MemoryStream && !mainStream.CanSeek)
                {
                    if (cachedBytes == null)
                    {
                        cachedBytes = ((MemoryStream)mainStream).ToArray();
                    }
                    mainStream = new MemoryStream(cachedBytes);
                }
                else if (mainStream is FileStream && mainStream.CanSeek == false)
                {
                    mainStream = File.OpenRead(((FileStream)mainStream).Name);
                }


                // Write with Signed wraps, and Write with Unsigned returns the stream as it is.
                // Read and Query always unwrap.
                if (mode == XmlPackageMode.Write)
                {
                    if (signingMode == Steps2.ContainerSigning.Signed)
                    {
                        return ComponentExtensions.StreamTransforms.Wrap(mainStream);
                    }

                    return mainStream;
                }
                return ComponentExtensions.StreamTransforms.Unwrap(mainStream);
            }

            public void Dispose()
            {
            }
        }

        #endregion Container class

        #region Private enumeration

        /// <summary>
        /// Read is 0, so Query is 1 and Write is 2. OpenMainStream tests only for Write.
        /// </summary>
        private enum XmlPackageMode
        {
            Read = 0,
            Query,
            Write
        }
        #endregion Private enumeration
    }
    #endregion Class to manage XML package streams
}
