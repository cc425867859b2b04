namespace ComponentExtensions
{
    using System;
    using System.IO;

    /// <summary>
    /// Passes every call through to an inner stream and runs an action once when disposed. The
    /// action runs before the inner stream is closed, so it can still flush or read through it
    /// (for example, upload a temporary file that closing would delete).
    /// </summary>
    internal sealed class DisposeActionStream : Stream
    {
        private readonly Stream inner;
        private Action onDispose;

        public DisposeActionStream(Stream inner, Action onDispose)
        {
            this.inner = inner ?? throw new ArgumentNullException(nameof(inner));
            this.onDispose = onDispose;
        }

        public override bool CanRead => inner.CanRead;

        public override bool CanSeek => inner.CanSeek;

        public override bool CanWrite => inner.CanWrite;

        public override long Length => inner.Length;

        public override long Position
        {
            get { return inner.Position; }
            set { inner.Position = value; }
        }

        public override void Flush()
        {
            inner.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return inner.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return inner.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            inner.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            inner.Write(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Taken first, so a second Dispose does not run the action again.
                Action action = onDispose;
                onDispose = null;
                try
                {
                    action?.Invoke();
                }
                finally
                {
                    inner.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
