/*
 * Wraps a texture image held as a CachedFile, and records its file name, whether it counts as
 * solid, and whether its colors are linear. The path and bitmap factories both end in FromStream,
 * which passes the bytes to CachedFile.Create along with an extension taken from the given name. A
 * blank or missing path yields the shared Empty instance. OpenFile and OpenStream reopen the
 * cached file's name for reading.
 */
using ComponentExtensions;
using DorvetecTypes;
using Support;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Decorations
{
  internal class TextureSource : ITextureSource
  {
    private readonly string fileName;
    private readonly CachedFile source;
    private readonly bool isSolid;
    private readonly bool isLinearColorSpace;

    public static readonly TextureSource Empty = new TextureSource((CachedFile) null);

    /// <summary>
    /// Solid is the default. Only a file name whose extension is ".png" in any letter case clears
    /// it, so Empty (null source and name) and a ".jpg" source both stay solid.
    /// </summary>
    private TextureSource(CachedFile source, bool isLinearColorSpace = false)
    {
      this.source = source;
      this.fileName = this.source?.Name;
      this.isSolid = true;
      this.isLinearColorSpace = isLinearColorSpace;
      if (string.IsNullOrWhiteSpace(this.fileName) || Path.GetExtension(this.fileName).ToUpperInvariant() != ".PNG")
        return;
      this.isSolid = false;
    }

    public static TextureSource FromSource(CachedFile source) => new TextureSource(source);

    public static TextureSource FromStream(Stream stream, string fileName, bool isLinearColorSpace = false) => new TextureSource(CachedFile.Create(stream, new ExtensionHolder()
    {
      extension = Path.GetExtension(fileName)
    }.GetExtension), isLinearColorSpace: isLinearColorSpace);

    public static TextureSource FromPath(string path, bool isLinearColorSpace = false)
    {
      if (!string.IsNullOrWhiteSpace(path) && System.IO.File.Exists(path))
      {
        // The stream is disposed as soon as FromStream returns, so the source does not keep this
        // handle.
        using (FileStream stream = OpenFile(path))
          return FromStream((Stream) stream, path, isLinearColorSpace);
      }
      return TextureSource.Empty;
    }

    public static TextureSource FromBitmap(Bitmap bitmap)
    {
      string extension = ".png";
      ImageFormat format = ImageFormat.Png;
      // Only a JPEG raw format stays JPEG; every other format, BMP or GIF included, is saved as
      // PNG to a temporary file and then loaded through FromPath.
      if (bitmap.RawFormat.Guid == ImageFormat.Jpeg.Guid)
      {
        extension = ".jpg";
        format = ImageFormat.Jpeg;
      }
      string path = TempFolder.Default.GetTempFilePathWithExtension(extension);
      bitmap.Save(path, format);
      TextureSource texture = TextureSource.FromPath(path, false);
      // Deleting the temporary file is best effort: any failure is swallowed and leaves the file
      // behind.
      try
      {
        System.IO.File.Delete(path);
      }
      catch
      {
      }
      return texture;
    }

    public string FileName => this.fileName;

    public bool IsSolid => this.isSolid;

    public bool IsLinearColorSpace => this.isLinearColorSpace;

    internal FileStream OpenStream() => TextureSource.OpenFile(this.fileName);

    internal static FileStream OpenFile(string path)
    {
      // The first attempt shares Read, Write and Delete. Only an IOException falls back to
      // ReadWrite sharing, and errors from that second attempt reach the caller.
      try
      {
        return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete, 4096, FileOptions.None);
      }
      catch (IOException)
      {
      }
      return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 4096, FileOptions.None);
    }

    private sealed class ExtensionHolder
    {
      public string extension;

      /// <summary>
      /// Ignores the bytes it is given and returns the extension captured from the file name.
      /// </summary>
      public string GetExtension(byte[] data) => this.extension;

    }
  }
}
