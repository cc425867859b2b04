using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Xml
{
    /// <summary>
    /// Reads written content back and hashes it the way CapturingTextWriter did when it was
    /// written: the text before a trailing marker comment (written on a new line after the
    /// content by CommentEmbedder) is what was hashed.
    /// </summary>
    internal static class ContentReader
    {
        private const string CommentStart = "<!--";
        private const string CommentEnd = "-->";

        /// <summary>
        /// Reads the rest of the reader into content and returns the hash of the content without
        /// its trailing marker comment.
        /// </summary>
        public static byte[] Read(TextReader reader, out string content)
        {
            content = reader.ReadToEnd();
            return ComputeHash(GetMarkedText(content));
        }

        /// <summary>
        /// SHA-256 of the UTF-8 text.
        /// </summary>
        public static byte[] ComputeHash(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
            }
        }

        /// <summary>
        /// The content before a trailing comment that stands on its own line; the whole content
        /// when it does not end with such a comment.
        /// </summary>
        private static string GetMarkedText(string content)
        {
            string trimmed = content.TrimEnd();
            if (!trimmed.EndsWith(CommentEnd, StringComparison.Ordinal))
            {
                return content;
            }
            int start = trimmed.LastIndexOf(CommentStart, StringComparison.Ordinal);
            if (start < 0)
            {
                return content;
            }
            string before = trimmed.Substring(0, start);
            if (before.EndsWith(Environment.NewLine, StringComparison.Ordinal))
            {
                return before.Substring(0, before.Length - Environment.NewLine.Length);
            }
            if (before.EndsWith("\n", StringComparison.Ordinal))
            {
                return before.Substring(0, before.Length - 1);
            }
            return content;
        }
    }
}
