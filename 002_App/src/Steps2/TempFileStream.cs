/*
 * Keeps a private temporary-file copy of a stream so it can be reopened for reading any number of
 * times. The constructor copies the source into a new temp file opened with DeleteOnClose and
 * keeps that handle. Each OpenTempFileStream call opens another read handle on the same path. If
 * the file has vanished or cannot be opened, the copy is rebuilt from the held handle.
 */
using System;
using System.IO;

namespace Steps2
{
    internal class TempFileStream
    {
        private Stream tempStream;
        private string tempPath;

        public TempFileStream(Stream sourceStream)
        {
            var creationResult = Create(sourceStream);
            tempStream = creationResult.Item1;
            tempPath = creationResult.Item2;
        }

        public Stream OpenDecodedStream()
        {
            return ComponentExtensions.StreamTransforms.Unwrap(OpenTempFileStream());
        }

        public Stream OpenTempFileStream()
        {
            if (File.Exists(tempPath) == false)
            {
                var creationResult = Create(tempStream);
                tempStream = creationResult.Item1;
                tempPath = creationResult.Item2;
            }
            try
            {
                // The read handle must share Delete as well as Write to open alongside the
                // DeleteOnClose read-write handle that created the file.
                return new FileStream(tempPath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete, 512, FileOptions.None);
            }
            catch (IOException)
            {
                return OpenWithRecreate();
            }
        }

        private Stream OpenWithRecreate()
        {
            var creationResult = Create(tempStream);
            tempStream = creationResult.Item1;
            tempPath = creationResult.Item2;
            return new FileStream(tempPath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete, 512, FileOptions.None);
        }

        private static Tuple<Stream, string> Create(Stream sourceStream)
        {
            var tempPath = Support.TempFolder.Default.GetTempFilePath();
            //This is a temporary file that is deleted on close
            var tempStream = new FileStream(tempPath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite, 512, FileOptions.DeleteOnClose);
            // Copies from the source's current position to its end, then rewinds the copy so a
            // later rebuild reads all of it.
            sourceStream.CopyTo(tempStream);
            tempStream.Flush();
            tempStream.Position = 0;
            return Tuple.Create<Stream, string>(tempStream, tempPath);
        }
    }
}
