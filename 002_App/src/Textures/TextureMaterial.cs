/*
 * An image-backed material whose pixels live in a TextureSource, created from a file path, a
 * bitmap, or a stream read from an archive during XML load. Loading can check the image size and
 * produce a user warning for images above 2048 x 2048 pixels, and TryGetImageSize runs a similar
 * check on a path. Thumbnails decode the source file, using DdsImage for DDS files and GDI+ for
 * everything else. The material is written to XML as an Image element that references the source
 * file.
 */
using App.Geometry;
using App.Tools;
using Buffers;
using Decorations;
using ModelHelpers;
using DorvetecTypes;
using Support;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml;
using Visuals;

namespace Textures
{
  internal class TextureMaterial : ImageAsset
  {
    private TextureSource source;
    public const int LargeFileThreshold = 500000;
    public const int TargetWidth = 2048;
    public const int TargetHeight = 2048;
    /// <summary>
    /// Equals TargetWidth times TargetHeight (2048 x 2048). The size checks compare width times
    /// height against it.
    /// </summary>
    public const int MaxPixelCount = 4194304;
    internal const string ElementName = "TextureMaterial";

    public TextureMaterial(string path, string name)
      : base(name)
    {
      // A blank or missing path leaves the Empty source.
      source = TextureSource.FromPath(path);
    }

    public static TextureMaterial FromBitmap(Bitmap bitmap, string name)
    {
      // Unlike TextureSource.FromBitmap, the bitmap is always written as PNG. The temporary file
      // is then deleted on a best-effort basis.
      string path = TempFolder.Default.GetTempFilePathWithExtension(".png");
      bitmap.Save(path, ImageFormat.Png);
      TextureMaterial material = new TextureMaterial(path, name);
      try
      {
        System.IO.File.Delete(path);
      }
      catch
      {
      }
      return material;
    }

    public static bool TryGetImageSize(string path, out int width, out int height, out string warning)
    {
      width = 0;
      height = 0;
      warning = (string) null;
      // Returns false only for a missing file. A file that fails to decode still returns true with
      // zero sizes, and the failure is logged through Trace.
      if (!System.IO.File.Exists(path))
        return false;
      // DDS files are detected by extension in any letter case, and only their header is read for
      // the size.
      bool flag = string.Compare(Path.GetExtension(path), ".dds", true) == 0;
      try
      {
        if (!flag)
        {
          using (Image image = Image.FromFile(path))
          {
            width = image.Width;
            height = image.Height;
          }
        }
        else
        {
          using (FileStream fileStream = System.IO.File.OpenRead(path))
          {
            DdsImage dds = new DdsImage((Stream) fileStream, true, true);
            width = dds.Header.Width;
            height = dds.Header.Height;
          }
        }
      }
      catch (Exception ex)
      {
        Trace.TraceError("Exception getting image size for texture. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
      }
      // Only non-DDS images warn, and only when strictly above the limit: 4096 x 2048 gives
      // 8388608 and warns, while exactly 2048 x 2048 does not.
      if (width * height > MaxPixelCount && !flag)
        warning = string.Format(global::Localization.ResourceStrings.TextureSizeWarning(), (object) width, (object) height, (object) 2048, (object) 2048);
      return true;
    }

    private void LoadFromStream(Stream stream, string fileName, out string warning, bool checkSize = true)
    {
      warning = (string) null;
      this.source = TextureSource.FromStream(stream, fileName);
      if (!checkSize)
        return;
      try
      {
        string sourceFileName = this.source.FileName;
        // The size is checked on the source's file name, not on the stream that was passed in.
        using (FileStream fileStream = TextureSource.OpenFile(sourceFileName))
        {
          // The image is decoded only in 32-bit processes and only for files above 500000 bytes.
          // For example, a 3 MB file of 3000 x 2000 gives 6000000 pixels and warns, naming the
          // file name supplied by the caller.
          if (!Environment.Is64BitProcess && fileStream.Length > 500000L)
          {
            using (FileStream imageStream = new FileStream(sourceFileName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete, 512, FileOptions.None))
            {
              using (Image image = Image.FromStream((Stream) imageStream))
              {
                if (image != null && image.Width * image.Height > MaxPixelCount)
                  warning = string.Format(global::Localization.ResourceStrings.TextureLoadSizeWarning(), (object) fileName);
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // On any failure the warning stays null, and the texture keeps its new source.
        Trace.TraceError("Exception loading from stream for texture. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
      }
    }

    internal override IMaterial CreateMaterial(IMaterialFactory factory) => (IMaterial) factory.CreateMaterial((ITextureSource) this.source);

    public override Image GetOrCreateThumbnail(IDisplayLibrary host, int width, int height)
    {
      if (this.source?.FileName != null)
      {
        try
        {
          // The DDS test is a case-insensitive "dds" suffix on the file name. That path returns
          // the first image scaled, or null when the file holds no images.
          if (this.source.FileName.EndsWith("dds", StringComparison.InvariantCultureIgnoreCase))
          {
            using (FileStream stream = this.source.OpenStream())
            {
              stream.Position = 0L;
              DdsImage dds = new DdsImage((Stream) stream, true, false);
              stream.Position = 0L;
              if (dds.Images.Length != 0)
                return dds.Images[0].GetThumbnailImage(width, height, (Image.GetThumbnailImageAbort) null, IntPtr.Zero);
            }
          }
          else
          {
            using (FileStream fileStream = this.source.OpenStream())
            {
              using (Bitmap bitmap = new Bitmap((Stream) fileStream))
                return bitmap.GetThumbnailImage(width, height, (Image.GetThumbnailImageAbort) null, IntPtr.Zero);
            }
          }
        }
        catch (Exception ex)
        {
          // Decoding errors are logged and give a null thumbnail instead of throwing.
          Trace.TraceError("Exception creating thumbnail for texture from source file. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
        }
      }
      return (Image) null;
    }

    protected override TextureSource DefaultImage => this.source;

    internal override string XmlElementName => "TextureMaterial";

    internal override void WriteBodyToXml(XmlWriter writer, SymbolExportWriter exportWriter)
    {
      base.WriteBodyToXml(writer, exportWriter);
      writer.WriteStartElement("Image");
      Xml.XmlFormatter.WriteImageReference(writer, (Xml.ItemsDocumentWriter) exportWriter, this.source.FileName, (Image) null, "Textures\\" + this.Name);
      writer.WriteEndElement();
    }

    internal override bool ReadBodyFromXml(XmlReader reader, Xml.XmlReadContext context)
    {
      BodyReadState state = new BodyReadState();
      state.Context = context;
      state.Owner = this;
      // The base class handles the body first. Only a child it does not consume is tried as the
      // Image element.
      if (base.ReadBodyFromXml(reader, state.Context))
        return true;
      return Xml.XmlFormatter.ReadSimpleElement(reader, "Image", (Xml.XmlFormatter.ReadAttributesHandler) null, new Xml.XmlFormatter.ReadBodyHandler(state.ReadStream));
    }

    public override int ByteCount
    {
      get
      {
        if (this.source != null && this.source.FileName != null && System.IO.File.Exists(this.source.FileName))
        {
          FileInfo fileInfo = new FileInfo(this.source.FileName);
          // The file length is cast to int. Without an existing source file, the base count is
          // used instead.
          return (int) fileInfo.Length;
        }
        return base.ByteCount;
      }
    }

    private sealed class BodyReadState
    {
      public Xml.XmlReadContext Context;
      public TextureMaterial Owner;
      public Action<Tuple<Stream, string>> StreamHandler;

      public bool ReadStream(XmlReader reader) => Xml.XmlFormatter.ReadStreamEntry(reader, ((Xml.XmlReadContext) this.Context).Archive(), false, this.StreamHandler ?? (this.StreamHandler = new Action<Tuple<Stream, string>>(ApplyStream)));

      /// <summary>
      /// A stream entry from the archive replaces the source and runs the size check. Any warning
      /// goes to the read context rather than failing the load.
      /// </summary>
      private void ApplyStream(Tuple<Stream, string> entry)
      {
        string warning;
        this.Owner.LoadFromStream(entry.Item1, entry.Item2, out warning);
        if (string.IsNullOrWhiteSpace(warning))
          return;
        this.Context.AddWarning(warning, (string) null);
      }
    }
  }
}
