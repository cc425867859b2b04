using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Xml
{
    /// <summary>
    /// Passes text on to another writer and keeps a copy, so that the hash of what was written can
    /// be embedded after it (CommentEmbedder). Disposing does not close the inner writer.
    /// </summary>
    internal class CapturingTextWriter : TextWriter
    {
        private readonly TextWriter inner;
        private readonly StringBuilder captured = new StringBuilder();

        public CapturingTextWriter(TextWriter inner)
        {
            this.inner = inner ?? throw new ArgumentNullException("inner");
        }

        public override Encoding Encoding
        {
            get { return inner.Encoding; }
        }

        public override void Write(char value)
        {
            captured.Append(value);
            inner.Write(value);
        }

        public override void Write(char[] buffer, int index, int count)
        {
            captured.Append(buffer, index, count);
            inner.Write(buffer, index, count);
        }

        public override void Write(string value)
        {
            captured.Append(value);
            inner.Write(value);
        }

        public override void Flush()
        {
            inner.Flush();
        }

        /// <summary>
        /// The text written so far.
        /// </summary>
        public string CapturedText
        {
            get { return captured.ToString(); }
        }

        /// <summary>
        /// The hash of the text written so far (ContentReader hashes the same way); null when
        /// nothing was written.
        /// </summary>
        public byte[] ContentHash
        {
            get { return captured.Length == 0 ? null : ContentReader.ComputeHash(captured.ToString()); }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                inner.Flush();
            }
            base.Dispose(disposing);
        }
    }
}
