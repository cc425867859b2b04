using System.IO;

namespace Support
{
  internal static class StreamExtensions
  {
    public static void WriteAll(this Stream stream, byte[] buffer)
    {
      stream.Write(buffer, 0, buffer.Length);
    }

    /// <summary>
    /// Throws EndOfStreamException if the stream ends before the buffer is full.
    /// </summary>
    public static void ReadFully(this Stream stream, byte[] buffer)
    {
      stream.ReadExactly(buffer);
    }
  }
}
