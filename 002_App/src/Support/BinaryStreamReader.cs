/*
 * Reads Int32, double and Boolean values from a stream through one shared 8-byte buffer, decoding
 * with BitConverter in the machine's byte order. It also reports whether the stream position has
 * reached a known length. Each read loops until all of its bytes have arrived.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Support
{
  [SuppressMessage("Design", "CA1033:Interface methods should be callable by child types", Justification = "Not relevant")]
  internal class BinaryStreamReader
  {
    private readonly Stream stream;

    private readonly long length;

    private byte[] buffer = new byte[8];

    /// <summary>
    /// A length of -1 means stream.Length is used instead, which needs a seekable stream.
    /// </summary>
    public BinaryStreamReader(Stream stream, long length = -1)
    {
      this.stream = stream;
      this.length = length;
      if (this.length != -1L)
        return;
      this.length = this.stream.Length;
    }

    public int ReadInt32()
    {
      int index = 0;
      while (index < 4)
      {
        // Read may return fewer bytes than asked, so the loop continues from index; a zero return
        // means the stream ended inside the value.
        int read = this.stream.Read(this.buffer, index, 4 - index);
        if (read == 0)
          throw new EndOfStreamException();
        index += read;
      }
      return BitConverter.ToInt32(this.buffer, 0);
    }

    public double ReadDouble()
    {
      int index = 0;
      while (index < 8)
      {
        int read = this.stream.Read(this.buffer, index, 8 - index);
        if (read == 0)
          throw new EndOfStreamException();
        index += read;
      }
      return BitConverter.ToDouble(this.buffer, 0);
    }

    public bool ReadBoolean()
    {
      int index = 0;
      while (index < 1)
      {
        int read = this.stream.Read(this.buffer, index, 1 - index);
        if (read == 0)
          throw new EndOfStreamException();
        index += read;
      }
      return BitConverter.ToBoolean(this.buffer, 0);
    }

    public bool IsAtEnd => this.stream.Position == this.length;
  }
}
