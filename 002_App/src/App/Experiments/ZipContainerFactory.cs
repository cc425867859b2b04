/*
 * Builds one ZipContainer per stream with this factory's base name; only write mode uses the
 * requested signing, and the reading modes always pass Unsigned.
 */
using System.IO;
using System.IO.Compression;
using Steps2;

namespace App.Experiments
{
    internal class ZipContainerFactory : IContainerFactory
    {
        readonly string baseName;

        public ZipContainerFactory(string name)
        {
            baseName = name;
        }

        public IContainer OpenContainerForRead(Stream stream)
        {
            return new ZipContainer(stream, baseName, ZipContainer.ContainerMode.Read, ContainerSigning.Unsigned);
        }

        public IContainer OpenContainerForWrite(Stream stream, ContainerSigning signing)
        {
            return new ZipContainer(stream, baseName, ZipContainer.ContainerMode.Write, signing);
        }

        public IContainer OpenContainerForQuery(Stream stream)
        {
            return new ZipContainer(stream, baseName, ZipContainer.ContainerMode.Query, ContainerSigning.Unsigned);
        }

        /// <summary>
        /// Succeeds only when the stream opens as a zip with at least one entry. A corrupt zip
        /// returns false with the reader's message, while other exceptions propagate. Disposing the
        /// archive also closes the stream, so the stream cannot be reused after this check.
        /// </summary>
        public bool VerifyContainer(Stream stream, out string failureReason)
        {
            try
            {
                using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Read))
                {
                    if (archive.Entries.Count <= 0)
                    {
                        failureReason = "No entries found in zip";
                        return false;
                    }
                    else
                    {
                        failureReason = null;
                        return true;
                    }
                }
            }
            catch (InvalidDataException ex)
            {
                failureReason = "Problem reading zip file. Message: " + ex.Message;
                return false;
            }
        }

        public bool SigningPreferred => true;
    }
}
