/*
 * Opens and creates files for the project formats, compressing some of them transparently. A
 * compressed file starts with the header text stored as two bytes per character in machine byte
 * order, followed by gzip data. OpenForRead checks for that header and returns either a
 * decompressing stream or the raw stream rewound to its start. CreateForWrite writes the header
 * and returns a compressing stream. ContainerFormatRegistry chooses a container factory from a
 * file's extension.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.IO.Compression;
using ComponentExtensions;

namespace Steps2
{
    internal class FileStreamOpener
    {
        /// <summary>
        /// Returns null when the file is missing or cannot be opened, without rethrowing the
        /// exception. The handle lets other readers in but no writers.
        /// </summary>
        public static Stream OpenForRead(string path)
        {
            if (File.Exists(path) == false)
            {
                return null;
            }
            Stream stream = null;
            try
            {
                stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch
            {
                return null;
            }
            //check if the path is zipped or unzipped and then determine what to do
            if (StringExtensions.IsSameIgnoreCase(Path.GetExtension(path), ".spf") ||
                StringExtensions.IsSameIgnoreCase(Path.GetExtension(path), ".ssf") ||
                StringExtensions.IsSameIgnoreCase(Path.GetExtension(path), ".spdf") ||
                StringExtensions.IsSameIgnoreCase(Path.GetExtension(path), ".backup")
            )
            {
                //treat the DotSpf, .ssf, .spdf, .backup file as a zipped file and create the unzippedstream
                string extractedFileType = null;
                try
                {
                    // 2 bytes per char, so lengh * 2
                    int bytesLength = EX_HeaderText.Length * 2;
                    // EX_HeaderText is "gzip", so its 4 characters take 8 bytes. On a
                    // little-endian machine 'g' is stored as 0x67 0x00.
                    byte[] headerReadBytes = new byte[bytesLength];
                    // The count returned by Read is not checked. A file shorter than 8 bytes
                    // leaves trailing zeros in the buffer, so the decoded text cannot match and
                    // the file is returned raw.
                    stream.Read(headerReadBytes, 0, bytesLength);
                    char[] header = new char[EX_HeaderText.Length];
                    for (int i = 0; i < EX_HeaderText.Length; i++)
                    {
                        header[i] = BitConverter.ToChar(headerReadBytes, i * 2);
                    }
                    extractedFileType = new string(header);
                }
                catch (Exception e)
                {
                    // An exception here leaves extractedFileType null, which takes the raw path
                    // below.
                    Trace.TraceError("Exception reading header of file read stream. Message: " + e.Message + ", Stack trace: " + e.StackTrace);
                }

                if (extractedFileType != EX_HeaderText)
                {
                    // Rewinding undoes the header read, so an uncompressed file is returned from
                    // its first byte.
                    stream.Position = 0;
                    return stream;
                }
                // Decompression starts right after the 8 header bytes, because the stream position
                // is left there.
                return new GzipReadStream(stream);
            }
            return stream;
        }

        /// <summary>
        /// Same as CreateForWriteWithError, with the message discarded. A null return still means
        /// the file could not be created.
        /// </summary>
        public static Stream CreateForWrite(string path, Scheduling.ILogSink log = null)
        {
            string exceptionMessageIfOpenFails;
            return CreateForWriteWithError(path, out exceptionMessageIfOpenFails, log);
        }

        /// <summary>
        /// FileMode.Create truncates an existing file, and FileShare.None blocks other access while
        /// the stream is open. IOException and UnauthorizedAccessException are caught, turned into
        /// a message plus optional log lines, and reported as a null return. Any other exception
        /// propagates.
        /// </summary>
        public static Stream CreateForWriteWithError(string path, out string exceptionMessageIfOpenFails, Scheduling.ILogSink log = null)
        {
            exceptionMessageIfOpenFails = null;
            try
            {
                Stream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
                //check to see if we need to create the zipped dotspf
                if (
                    StringExtensions.IsSameIgnoreCase(Path.GetExtension(path), ".spf") ||
                    StringExtensions.IsSameIgnoreCase(Path.GetExtension(path), ".ssf") ||
                    StringExtensions.IsSameIgnoreCase(Path.GetExtension(path), ".spdf")
                )
                {
                    // Unlike OpenForRead, this list leaves out .backup, so such files are written
                    // uncompressed. OpenForRead returns them raw because their header does not
                    // match.
                    int bytesLength = EX_HeaderText.Length * 2;
                    byte[] headerWriteBytes = new byte[bytesLength];
                    char[] charArray = EX_HeaderText.ToCharArray();

                    for (int i = 0; i < EX_HeaderText.Length; i++)
                    {
                        Array.Copy(
                            sourceArray: BitConverter.GetBytes(charArray[i]),
                            sourceIndex: 0,
                            destinationArray: headerWriteBytes,
                            destinationIndex: i * 2,
                            length: 2
                        );
                    }
                    stream.Write(headerWriteBytes, 0, bytesLength);
                    // Disposing the GZipStream also disposes the file stream under it and finishes
                    // the compressed data.
                    return new GZipStream(stream, CompressionMode.Compress);
                }
                return stream;
            }
            catch (IOException ex)
            {
                exceptionMessageIfOpenFails = "Exception: " + ex.Message + "\n" +
                    "Stack trace: " + ex.StackTrace;
                if (log != null) log.LogMessage("Exception: " + ex.Message);

                if (log != null) log.LogMessage("Stack trace: " + ex.StackTrace);

            }
            catch (UnauthorizedAccessException ex)
            {
                exceptionMessageIfOpenFails = "Exception: " + ex.Message + "\n" +
                    "Stack trace: " + ex.StackTrace;
                if (log != null) log.LogMessage("Exception: " + ex.Message);

                if (log != null) log.LogMessage("Stack trace: " + ex.StackTrace);

            }
            return null;
        }

        #region Private members

        private static readonly string EX_HeaderText = "gzip";

        #endregion Private members

        #region Nested class for wrapped zip stream

        private class GzipReadStream : GZipStream
        {
            public GzipReadStream(Stream stream)
                : base(stream, CompressionMode.Decompress)
            {
            }

            public override long Length
            {
                get
                {
                    // Reports three times the compressed length, e.g. 1,000 bytes on disk gives
                    // 3,000. The decompressed size is never computed.
                    return BaseStream.Length * 3;
                }
            }
        }

        #endregion Nested class for wrapped zip stream
    }
}

namespace App.Experiments
{
    using System;

    #region Factory based on stream

    internal class ContainerFormatRegistry : Steps2.IContainerFactoryResolver
    {
        #region Private members

        /// <summary>
        /// Only affects file names without an extension in GetFactoryForFileName.
        /// </summary>
        private bool useDefaultExtension = true;

        #endregion Private members

        #region Factory static methods

        public const string XmlExtension = ".xml";
        public const string ZipExtension = ".zip";
        public const string SpfxExtension = ".spfx";
        public const string SsfxExtension = ".ssfx";
        public const string SpdfxExtension = ".spdfx";
        public const string SimprojExtension = ".simproj";
        /// <summary>
        /// Shared instance with the default extension turned on. CreateRegistry returns a new
        /// instance with it turned off.
        /// </summary>
        private static Steps2.IContainerFactoryResolver defaultRegistry = new ContainerFormatRegistry();

        public static Steps2.IContainerFactoryResolver GetDefaultRegistry()
        {
            return defaultRegistry;
        }

        public static Steps2.IContainerFactoryResolver CreateRegistry()
        {
            return new ContainerFormatRegistry { useDefaultExtension = false };
        }
        public static bool IsSupportedFile(string fullyQualifiedPathName)
        {
            // True for every extension except .simproj (compared case-insensitively), including an
            // empty extension.
            return StringExtensions.IsSameIgnoreCase(Path.GetExtension(fullyQualifiedPathName), SimprojExtension) == false;
        }

        #endregion Factory static methods

        #region Factory methods

        public Steps2.IContainerFactory GetFactoryForFileName(string fullyQualifiedPathName)
        {
            Steps2.IContainerFactory factory = null;
            string actualExtension = Path.GetExtension(fullyQualifiedPathName);
            // With no extension, the default registry treats the name as .spfx and returns a zip
            // factory with folder "Project". A registry from CreateRegistry uses an empty
            // extension instead, which matches nothing, so null is returned.
            if (string.IsNullOrEmpty(actualExtension))
            {
                if (useDefaultExtension)
                {
                    actualExtension = ContainerFormatRegistry.SpfxExtension;
                }
                else
                {
                    actualExtension = string.Empty;
                }
            }

            if (StringExtensions.IsSameIgnoreCase(actualExtension, ContainerFormatRegistry.XmlExtension))
            {
                //xml
                factory = new XmlPackageFactory();
            }
            else if (StringExtensions.IsSameIgnoreCase(actualExtension, ContainerFormatRegistry.ZipExtension) || StringExtensions.IsSameIgnoreCase(actualExtension, ContainerFormatRegistry.SpfxExtension)
                      || StringExtensions.IsSameIgnoreCase(actualExtension, ContainerFormatRegistry.SsfxExtension) || StringExtensions.IsSameIgnoreCase(actualExtension, ContainerFormatRegistry.SpdfxExtension))
            {
                //zip
                string foldername = "Project";
                // Folder name passed to the zip factory: .ssfx gives Symbol, .spdfx gives
                // PathDecorator, and .zip and .spfx keep Project. For example, C:\a\b.SSFX gives
                // Symbol.
                if (StringExtensions.IsSameIgnoreCase(actualExtension, ContainerFormatRegistry.SsfxExtension))
                {
                    foldername = "Symbol";
                }
                if (StringExtensions.IsSameIgnoreCase(actualExtension, ContainerFormatRegistry.SpdfxExtension))
                {
                    foldername = "PathDecorator";
                }
                factory = new ZipContainerFactory(foldername);
            }
            else if (StringExtensions.IsSameIgnoreCase(actualExtension, ContainerFormatRegistry.SimprojExtension))
            {
                //project
                factory = new ProjectFileFactory(fullyQualifiedPathName, Steps2.ContainerAccess.ReadOnly);

            }

            // Null for any other extension, such as .spf or .txt, so callers must check for it.
            return factory;
        }

        #endregion Factory methods
    }

    #endregion Factory based on stream
}
