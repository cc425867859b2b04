/*
 * An abstract base for materials shown as an image. It keeps a user-editable name, a cached 32 x
 * 32 icon and the Name XML attribute. Subclasses supply the TextureSource that file-based members
 * such as ObjectType and IsAlreadyDefined read. Renames from Rename and from the property grid
 * both go through SetName, which raises change notifications.
 */
using App.Geometry;
using App.Tools;
using Bindings;
using Buffers;
using Decorations;
using Localization;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Dorvetec;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml;

namespace Visuals
{
  internal abstract class ImageAsset : MaterialBase
  {
    private string name;
    private bool iconCreated;
    private Image icon;

    public ImageAsset(string name) => this.name = name;

    /// <summary>
    /// Returns the bitmap unchanged if it can be saved in its own raw format; otherwise it returns
    /// a new bitmap decoded from a JPEG copy. A null bitmap passes through.
    /// </summary>
    protected Bitmap ReencodeIfNeeded(Bitmap bitmap)
    {
      if (bitmap != null)
      {
        using (MemoryStream memoryStream = new MemoryStream())
        {
          bool flag = true;
          try
          {
            bitmap.Save((Stream) memoryStream, bitmap.RawFormat);
          }
          catch (Exception)
          {
            flag = false;
          }
          if (!flag)
          {
            using (Bitmap copy = new Bitmap((Image) bitmap))
            {
              using (MemoryStream memoryStream2 = new MemoryStream())
              {
                copy.Save((Stream) memoryStream2, ImageFormat.Jpeg);
                // The new bitmap is built on a MemoryStream that is left open, as a GDI+ bitmap
                // created from a stream needs that stream for its lifetime.
                bitmap = new Bitmap((Stream) new MemoryStream(memoryStream2.ToArray()));
              }
            }
          }
        }
      }
      return bitmap;
    }

    public override string Name => name;

    private void SetName(string value)
    {
      name = value;
      // Raises both the "Name" property change and the general change, so grid and model observers
      // both update.
      RaisePropertyChanged("Name");
      RaiseChanged();
    }

    public override string Description => name;

    public void SetGuid(Guid guid) => uniqueId = guid;

    /// <summary>
    /// Shows the default image file's size, for example "2048 bytes". It is an empty string when
    /// there is no image or no file, or when reading the file info fails.
    /// </summary>
    public override string ObjectType
    {
      get
      {
        if (DefaultImage == null)
          return string.Empty;
        if (DefaultImage.FileName != null && System.IO.File.Exists(DefaultImage.FileName))
        {
          try
          {
            FileInfo fileInfo = new FileInfo(DefaultImage.FileName);
            return string.Format("{0} bytes", (object) fileInfo.Length);
          }
          catch (Exception ex)
          {
            Trace.TraceError("Exception getting file info for texture. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
          }
        }
        return string.Empty;
      }
    }

    public override Image Icon
    {
      get
      {
        // The flag makes the icon build only once, so a null thumbnail is kept too and never
        // retried.
        if (!iconCreated)
        {
          icon = GetOrCreateThumbnail((IDisplayLibrary) null, 32, 32);
          iconCreated = true;
        }
        return icon;
      }
    }

    public override void Rename(string newName) => SetName(newName);

    public override bool CanRenameTo(string newName, ref string error)
    {
      return true;
    }

    public override TreeItemList GetGridPropertyItemList(TreeItemList items, ObjectDefinition definition)
    {
      TreeItem category = items.FindOrAdd(ResourceStrings.CategoryName_General);
      // The Name row under the General category reads Name and writes through SetName, so edits
      // raise the same notifications as Rename.
      items.Add(new TreeItem(ResourceStrings.InstanceNamePropertyName(), category, (object) Name, (object) Name, PropertyGridFeel.none, ResourceStrings.InstanceNamePropertyDescription(), (IGridPropertyItem) new DelegatedProperty<string>(() => Name, new Action<string>(SetName), (NameValidatorHandler<string>) null)));
      return items;
    }

    protected internal override bool IsAlreadyDefined
    {
      get
      {
        if (DefaultImage == null)
          return false;
        return !string.IsNullOrWhiteSpace(DefaultImage.FileName);
      }
    }

    protected abstract TextureSource DefaultImage { get; }

    internal override void WriteAttributesToXml(XmlWriter writer)
    {
      base.WriteAttributesToXml(writer);
      Xml.XmlFormatter.WriteAttribute(writer, "Name", Name);
    }

    internal override void ReadAttributesFromXml(XmlReader reader)
    {
      base.ReadAttributesFromXml(reader);
      string attribute = reader.GetAttribute("Name");
      // A missing or empty Name attribute keeps the current name.
      if (string.IsNullOrEmpty(attribute))
        return;
      name = attribute;
    }
  }
}
