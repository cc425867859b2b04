/*
 * Writes a whole byte array to a stream, and fills a whole array by looping on Read, throwing
 * EndOfStreamException if the stream ends first.
 */
using System.IO;

namespace Support
{
  internal static class StreamExtensions
  {
    public static void WriteAll(this Stream stream, byte[] buffer)
    {
      stream.Write(buffer, 0, buffer.Length);
    }

    public static void ReadFully(this Stream stream, byte[] buffer)
    {
      int offset = 0;
      while (offset < buffer.Length)
      {
        int read = stream.Read(buffer, offset, buffer.Length - offset);
        if (read == 0)
          throw new EndOfStreamException();
        offset += read;
      }
    }
  }
}
