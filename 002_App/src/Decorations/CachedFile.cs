using System;
using System.IO;
using System.Security.Cryptography;
using Support;

namespace Decorations
{
    /// <summary>
    /// A copy of a file's bytes kept in the temporary folder under a name made from its content, so
    /// equal content is stored once. Name is the path of the copy.
    /// </summary>
    internal sealed class CachedFile
    {
        private const string CacheFolderName = "FileCache";

        private CachedFile(string path)
        {
            this.Name = path;
        }

        public string Name { get; }

        /// <summary>
        /// Reads the stream to its end and stores the bytes; getExtension gives the copy's extension
        /// (with the dot) from the bytes.
        /// </summary>
        public static CachedFile Create(Stream stream, Func<byte[], string> getExtension)
        {
            byte[] data;
            using (MemoryStream buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                data = buffer.ToArray();
            }
            string hash;
            using (SHA256 sha = SHA256.Create())
            {
                hash = BitConverter.ToString(sha.ComputeHash(data)).Replace("-", string.Empty);
            }
            string path = Path.Combine(TempFolder.Default.CreateSubdirectory(CacheFolderName), hash + (getExtension?.Invoke(data) ?? string.Empty));
            if (!File.Exists(path))
            {
                File.WriteAllBytes(path, data);
            }
            return new CachedFile(path);
        }
    }
}
