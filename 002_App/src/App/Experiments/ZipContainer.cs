/*
 * Packs named streams into a zip archive and reads them back through the IContainer and
 * IArchiveStore interfaces. In write mode, entries from StreamStore and the main XML from
 * OpenMainStream are plain files in a private temporary directory, and Dispose zips that whole
 * directory into the caller's stream. In read mode the input is first copied to a delete-on-close
 * temp file, and each requested entry is decompressed once into a TempFileStream cached by name.
 * Query mode reads straight from the caller's stream without caching. Name lookup falls back from
 * exact to case-insensitive matching, then to names re-encoded under other code pages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using ComponentExtensions;
using Scheduling;
using Steps2;
using Support;
using Xml;

namespace App.Experiments
{
    internal class ZipContainer : IContainer, IDisposable
    {
        public ZipContainer(Stream stream, string baseName, ContainerMode access, ContainerSigning signing)
        {
            // When the current culture's OEM code page is one of the values
            // CodePageSettings.SetCodePage rejects, the shared setting is switched to a fixed code
            // page. The setting is static, so this affects name lookups for every ZipContainer in
            // the process.
            int page = System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.OEMCodePage;
            if (page == 42 || page == 1 || page == 2 || page == 3)
                CodePageSettings.SetCodePage(437);

            zipStream = stream;
            containerAccess = access;
            this.baseName = baseName;
            this.signing = signing;

            string prefix;
            switch (access)
            {
                case ContainerMode.Write:
                    prefix = "filewrite-";
                    break;
                case ContainerMode.Read:
                    prefix = "fileread-";
                    break;
                case ContainerMode.Query:
                    prefix = "filequery-";
                    break;
                default:
                    prefix = "filestuff-";
                    break;
            }
            directoryRoot = TempFolder.Default.CreateUniqueDirectory(prefix);
            // When PlatformInfo.IsUncPath is set, the directory gets the Windows extended-length
            // path prefix.
            if (PlatformInfo.IsUncPath)
                directoryRoot = @"\\?\" + directoryRoot;
            if (containerAccess == ContainerMode.Read)
            {
                // The whole input, from its current position, is copied into a temp file that is
                // deleted when its stream closes, and the archive is read from that copy.
                string tempfile = TempFolder.Default.GetTempFilePath();
                tempFileStream = File.Create(tempfile, 4096, FileOptions.DeleteOnClose);
                zipStream.CopyTo(tempFileStream, 4096);
                try
                {
                    zipReader = new ZipArchive(tempFileStream, ZipArchiveMode.Read);
                }
                catch (InvalidDataException)
                {
                    // An input that is not a valid zip leaves zipReader null, so every later
                    // lookup returns null and Entries returns null instead of throwing.
                    zipReader = null;
                }
            }
            else if (containerAccess == ContainerMode.Query) // Archive but for Query use
            {
                zipReader = new ZipArchive(zipStream, ZipArchiveMode.Read);
            }
        }

        #region Members
        /// <summary>
        /// In write mode this directory holds every file that Dispose packs; it is deleted on
        /// Dispose in every mode.
        /// </summary>
        private readonly string directoryRoot;
        private readonly Stream zipStream;
        private readonly ContainerMode containerAccess;
        private readonly string baseName;
        private readonly ContainerSigning signing;
        private readonly FileStream tempFileStream;
        private readonly ZipArchive zipReader;
        private readonly System.Collections.Generic.HashSet<string> missingFiles = new System.Collections.Generic.HashSet<string>();
        /// <summary>
        /// Cache of decompressed entries keyed by the name the caller passed; dataCI holds the same
        /// objects under a case-insensitive key, so a request for A.xml hits an entry first read as
        /// a.xml.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, TempFileStream> data = new System.Collections.Generic.Dictionary<string, TempFileStream>();
        private readonly System.Collections.Generic.Dictionary<string, TempFileStream> dataCI = new System.Collections.Generic.Dictionary<string, TempFileStream>(StringComparer.OrdinalIgnoreCase);
        private ZipStreamStore streamStoreInstance = null;
        private const char unixDirChar = '/';
        #endregion

        /// <summary>
        /// Returns a new decoded stream, or null when the name is empty, no archive is open,
        /// nothing matches, the match is a directory, or opening fails. In read mode, repeated
        /// reads of one entry decompress it only once.
        /// </summary>
        Stream GetFileStream(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return null;
            if (zipReader == null)
                return null;
            if (data.TryGetValue(fileName, out TempFileStream result))
                return result.OpenDecodedStream();
            if (dataCI.TryGetValue(fileName, out TempFileStream readDataCI))
                return readDataCI.OpenDecodedStream();

            Stream contents = null;
            var search = new
            {
                dataEntry = findFirstMatchingName(fileName)
            };
            if (search.dataEntry != null && !missingFiles.Contains(search.dataEntry.Name))
            {
                if (search.dataEntry.Name == string.Empty && search.dataEntry.FullName.EndsWith("/"))
                {
                    // An entry with an empty name and a trailing slash is a directory
                    return null;
                }
                try
                {
                    // Query mode returns a stream built from an opener delegate for the entry and
                    // caches nothing.
                    if (containerAccess == ContainerMode.Query)
                    {
                        return StreamTransforms.OpenWrapped(() => search.dataEntry.Open());
                    }
                    // Read mode copies the entry into a TempFileStream before this using closes
                    // the entry stream, then caches it in both dictionaries under the caller's
                    // name, so names written with backslashes and with slashes get separate cache
                    // entries.
                    using (Stream stream = search.dataEntry.Open())
                    {
                        TempFileStream sd = new TempFileStream(stream);
                        data[fileName] = sd;
                        dataCI[fileName] = sd;
                        contents = sd.OpenDecodedStream();
                    }
                }
                catch
                {
                    // Any exception while opening or copying, not only a zip format error, is
                    // reported as a missing entry.
                    return null;
                }
            }
            return contents;
        }

        /// <summary>
        /// Returns the entry whose full name matches exactly, else the first entry in archive order
        /// that matches ignoring case, else null; the name must already use forward slashes.
        /// </summary>
        private static ZipArchiveEntry findFirstMatchingName(ZipArchive archive, string fileName)
        {
            ZipArchiveEntry entry = archive.GetEntry(fileName);
            if (entry != null)
                return entry;
            foreach (ZipArchiveEntry archiveEntry in archive.Entries)
            {
                if (string.Equals(archiveEntry.FullName, fileName, StringComparison.OrdinalIgnoreCase))
                    return archiveEntry;
            }
            return null;
        }

        /// <summary>
        /// Backslashes become forward slashes before searching. If nothing matches, the name is
        /// turned into bytes by each of two alternative code pages in turn, those bytes are read
        /// back with the code page from CodePageSettings, and the first variant that matches wins.
        /// Encoding errors are only traced, and the result stays null.
        /// </summary>
        private ZipArchiveEntry findFirstMatchingName(string fileName)
        {
            ZipArchiveEntry entry = findFirstMatchingName(zipReader, fileName.Replace('\\', '/'));
            if (entry == null)
            {
                try
                {
                    int[] codePages = new int[] { 936, 950 };
                    Encoding tryEncodedWith = Encoding.GetEncoding(CodePageSettings.GetCodePage());
                    for (int i = 0; i < codePages.Length; ++i)
                    {
                        Encoding fromEncoding = Encoding.GetEncoding(codePages[i]);
                        var problemName = tryEncodedWith.GetString(fromEncoding.GetBytes(fileName.Replace('\\', '/')));
                        entry = findFirstMatchingName(zipReader, problemName);
                        if (entry != null)
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError($"Error attempting to use a different code page when attempting to load apparently missing '{fileName}' from zip file. Message: {ex.Message}");
                }
            }
            return entry;
        }

        /// <summary>
        /// Lists directory entries as well, with slashes turned into backslashes; it is null rather
        /// than empty when no archive is open.
        /// </summary>
        IEnumerable<string> Entries => (zipReader != null ? zipReader.Entries.Select(x => x.FullName.Replace('/', '\\')) : null);

        /// <summary>
        /// Created on first use and then reused, so all callers share one store.
        /// </summary>
        public IArchiveStore StreamStore
        {
            get
            {
                if (streamStoreInstance == null)
                    streamStoreInstance = new ZipStreamStore(directoryRoot, this);
                return streamStoreInstance;
            }
        }

        /// <summary>
        /// The main document is baseName plus .xml, so the base name model gives model.xml. The
        /// reading modes fetch it through GetFileStream and can return null. Write mode creates or
        /// truncates that file at the root of the temporary directory so that Dispose packs it, and
        /// wraps it unless signing is Unsigned.
        /// </summary>
        public Stream OpenMainStream()
        {
            string mainXmlName = string.Format("{0}.xml", baseName);
            if (containerAccess == ContainerMode.Read || containerAccess == ContainerMode.Query)
            {
                return GetFileStream(mainXmlName);
            }
            FileStream internalStream = new FileStream(Path.Combine(directoryRoot, mainXmlName), FileMode.Create, FileAccess.Write);
            if (signing == ContainerSigning.Unsigned)
                return internalStream;
            return StreamTransforms.Wrap(internalStream);
        }

        #region IDisposable Members
        /// <summary>
        /// Leading separators are skipped, every remaining separator becomes '/', and directories
        /// get a trailing '/'. With root C:\t\r (startIndex 6) and path C:\t\r\sub\a.xml (length
        /// 10), the leading '\' is skipped and the result is sub/a.xml. A span that holds only
        /// separators gives an empty name, or '/' for a directory.
        /// </summary>
        static string AbsolutePathToZipEntryName(string path, int startIndex, int length, bool isDirectory = false)
        {
            for (; length > 0; length--)
            {
                if (path[startIndex] != Path.DirectorySeparatorChar && path[startIndex] != Path.AltDirectorySeparatorChar)
                    break;
                startIndex++;
            }
            if (length == 0)
                return isDirectory ? unixDirChar.ToString() : string.Empty;
            int extra = isDirectory ? length + 1 : length;
            char[] entryName = new char[extra];
            path.CopyTo(startIndex, entryName, 0, length);
            for (int i = 0; i < length; ++i)
            {
                char c = entryName[i];
                if (c == Path.DirectorySeparatorChar || c == Path.AltDirectorySeparatorChar || c == '\\')
                    entryName[i] = unixDirChar;
            }
            if (isDirectory)
                entryName[length] = unixDirChar;
            return new string(entryName, 0, extra);
        }

        public void Dispose()
        {
            if (containerAccess == ContainerMode.Write)
            {
                DirectoryInfo dirInfo = new DirectoryInfo(directoryRoot);
                string directoryRootPath = dirInfo.FullName;
                // Nothing written reaches the caller's stream before this point. Each file under
                // the directory, at any depth, becomes one entry named by its relative path.
                // Disposing the archive writes it out and, since leaveOpen is not set, also closes
                // the caller's stream.
                using (ZipArchive archive = new ZipArchive(zipStream, ZipArchiveMode.Create))
                {
                    foreach (FileInfo fileInfo in dirInfo.EnumerateFiles("*", SearchOption.AllDirectories))
                    {
                        int length = fileInfo.FullName.Length - directoryRootPath.Length;
                        if (fileInfo == null) continue;
                        var entryName = AbsolutePathToZipEntryName(fileInfo.FullName, directoryRootPath.Length, length);
                        archive.CreateEntryFromFile(fileInfo.FullName, entryName);
                    }
                }
            }

            // Disposing the reader also closes the temp file. The temp stream is still disposed
            // directly for an invalid input that has no reader, and DeleteOnClose then removes the
            // file.
            if (containerAccess == ContainerMode.Read)
            {
                zipReader?.Dispose();
                tempFileStream?.Dispose();
            }

            // Try to delete the directory, ignoring failure for the rare case where it is still open by something
            try
            {
                Directory.Delete(directoryRoot, true);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception deleting temp directory '{directoryRoot}' for zip storage. Message: {ex.Message}, Stack trace: {ex.StackTrace}");
            }
        }
        #endregion

        private class ZipStreamStore : IArchiveStore
        {
            public ZipStreamStore(string dirRoot, ZipContainer zipContainer)
            {
                directoryRoot = dirRoot;
                container = zipContainer;
            }

            #region StreamStore
            /// <summary>
            /// Reserves a free name under the temporary directory. If a.bin is taken, a counter
            /// goes before the extension, giving a1.bin and then a2.bin in the same folder. The
            /// empty file and any missing parent folders are created at once, so the next call sees
            /// the name as taken. The returned entry's Name is the name actually used.
            /// </summary>
            public IArchiveEntry CreateEntry(string path)
            {
                path = PathNormalizer.NormalizePath(path);
                var prefix = Path.GetDirectoryName(path);
                var onlyBase = Path.GetFileNameWithoutExtension(path);
                var extension = Path.GetExtension(path);
                var createName = path;
                int idx = 1;
                while (File.Exists(Path.Combine(directoryRoot, createName)))
                {
                    createName = Path.Combine(prefix, onlyBase + idx.ToString() + extension);
                    ++idx;
                }
                string fullFilePath = Path.Combine(directoryRoot, createName);
                Directory.CreateDirectory(Path.GetDirectoryName(fullFilePath));
                using (File.Create(fullFilePath))
                {
                    /* Just create and close right away */
                }
                return new ZipStoreEntry(fullFilePath, createName, container.signing);
            }

            public Stream OpenReadStream(string path)
            {
                return container.GetFileStream(path);
            }

            public IEnumerable<string> AvailableStreams => container.Entries;

            public bool PrepareFromXml(System.Xml.XmlReader reader)
            {
                return false;
            }

            public void WriteToXml(System.Xml.XmlWriter writer)
            { }
            #endregion

            #region Types
            private class ZipStoreEntry : IArchiveEntry
            {
                public ZipStoreEntry(string filePath, string name, ContainerSigning signing)
                {
                    fullFilePath = filePath;
                    entryName = name;
                    this.signing = signing;
                }

                public string Name => entryName;

                /// <summary>
                /// Truncates the reserved file. Only .xml entries, in any case, of a Signed
                /// container are wrapped; every other entry is written raw.
                /// </summary>
                public Stream OpenWriteStream()
                {
                    FileStream internalStream = new FileStream(fullFilePath, FileMode.Create, FileAccess.Write);
                    if (signing == ContainerSigning.Signed && entryName.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase))
                        return StreamTransforms.Wrap(internalStream);
                    return internalStream;
                }

                #region Members / Properties
                readonly string fullFilePath;
                readonly string entryName;
                readonly ContainerSigning signing;
                #endregion
            }
            #endregion

            #region Members / Properties
            private readonly string directoryRoot;
            private readonly ZipContainer container;
            #endregion
        }

        #region Nested types
        public enum ContainerMode
        {
            Write, Read, Query
        }

        /// <summary>
        /// Process-wide code page used when retrying missing names; it starts as UTF-8's code page.
        /// </summary>
        private static class CodePageSettings
        {
            static int codePage = Encoding.UTF8.CodePage;

            public static int GetCodePage()
            {
                return codePage;
            }

            public static void SetCodePage(int value)
            {
                // Accepts 0 through 65535 except 1, 2, 3 and 42, the same values the constructor
                // checks for.
                if (value < 0 || value > ushort.MaxValue || value == 1 || value == 2 || value == 3 || value == 42)
                    throw new ArgumentOutOfRangeException("value");
                codePage = value;
            }
        }
        #endregion
    }
}
