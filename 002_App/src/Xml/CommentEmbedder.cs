/*
 * Writes and checks a hash marker kept as a trailing XML comment. To write, the hash is
 * Base64-encoded, encrypted with the key from SigningKeyProvider, and added either onto a string
 * or to a TextWriter. To read, ContentReader supplies the content and its hash. The last comment
 * is then decrypted, decoded and compared byte by byte. Anything but a match yields Flagged or
 * Unmarked, chosen by the license check.
 */
using System;
using System.IO;
using Google.Protobuf;
using Constraints;

namespace Xml
{
    class CommentEmbedder
    {
        public enum EmbedCheckResult
        {
            Matches,
            Flagged,
            Unmarked
        }

        /// <summary>
        /// Nothing is added when WriteDefinitions is false, so such output later reads back without
        /// a matching marker.
        /// </summary>
        public static void AppendMarker(ref string text, byte[] hash, ItemsDocumentWriter writer)
        {
            if (!writer.WriteDefinitions)
            {
                return;
            }
            string marker = Convert.ToBase64String(hash);
            marker = App.Experiments.ModelSession.Encrypt(marker, SigningKeyProvider.GetKey());
            text += Environment.NewLine + string.Format("<!-- {0} -->", marker);
        }

        public static void WriteMarker(TextWriter output, byte[] hash, ItemsDocumentWriter writer)
        {
            if (!writer.WriteDefinitions)
            {
                return;
            }
            string marker = Convert.ToBase64String(hash);
            marker = App.Experiments.ModelSession.Encrypt(marker, SigningKeyProvider.GetKey());
            output.Write(Environment.NewLine + (string.Format("<!-- {0} -->", marker)));
        }

        public static CommentEmbedder.EmbedCheckResult ReadMarker(TextReader reader, ServiceContainer services)
        {
            byte[] storedHash = null;
            byte[] contentHash;
            string content;
            contentHash = ContentReader.Read(reader, out content);
            // Searching from the end takes the last comment. The opener is searched backward from
            // that closer, so both indices belong to the same comment.
            int commentEnd = content.LastIndexOf("-->", StringComparison.OrdinalIgnoreCase);
            if (commentEnd != -1)
            {
                int commentStart = content.LastIndexOf("<!--", commentEnd, StringComparison.OrdinalIgnoreCase);
                if (commentStart != -1)
                {
                    int markerStart = commentStart + "<!--".Length;
                    string marker = content.Substring(markerStart, commentEnd - markerStart).Trim();
                    // Any failure in decrypting or Base64 decoding is swallowed and treated as no
                    // marker.
                    try
                    {
                        marker = App.Experiments.ModelSession.Decrypt(marker, SigningKeyProvider.GetKey());
                        storedHash = Convert.FromBase64String(marker);
                    }
                    catch
                    {
                        storedHash = null;
                    }
                }
            }
            // A null hash on either side, or unequal lengths, skips the comparison and falls
            // through to the license check.
            if (storedHash != null && contentHash != null && contentHash.Length == storedHash.Length)
            {
                bool equal = true;
                for (int i = 0; i < contentHash.Length; ++i)
                {
                    if (contentHash[i] != storedHash[i])
                    {
                        equal = false;
                        break;
                    }
                }
                if (equal)
                {
                    return CommentEmbedder.EmbedCheckResult.Matches;
                }
            }
            // Every non-matching case lands here.
            if (Schedules.LicenseManager.Create(services).CanDisplayBanner())
            {
                return CommentEmbedder.EmbedCheckResult.Flagged;
            }
            return CommentEmbedder.EmbedCheckResult.Unmarked;
        }
    }
}
