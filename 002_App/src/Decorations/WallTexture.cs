/*
 * Holds a named set of material assignments for a symbol, each keyed by a subpart path and surface
 * id, plus a per-size thumbnail cache and a revision counter that SetMaterial bumps. Thumbnails
 * come either from scaling the widest cached image or from rendering the symbol through a
 * throwaway SymbolPresenter that shows it with this look. WriteXml and ReadSymbolLook store the
 * look as a SymbolLook element holding a Materials list and an optional Thumbnail image. Small
 * state objects carry the reader, owner and context into the XML callbacks. SymbolPresenter is a
 * change tracker holding an instance of a symbol that cannot be moved, resized or deleted.
 */
using App.Geometry;
using App.Tools;
using Constraints;
using Decorations;
using Experimentation;
using PropertyGrid2;
using DorvetecTypes;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using Visuals;

namespace Decorations
{
  internal class SymbolLook
  {
    private readonly Symbol symbol;
    private string name;
    private readonly List<SurfacePathDecoration> materials = new List<SurfacePathDecoration>();
    private Dictionary<Size, Image> thumbnails;
    private const string ElementName = "SymbolLook";
    /// <summary>
    /// Starts at 1 and rises by one on each SetMaterial call; reading XML never changes it.
    /// </summary>
    private int revision = 1;

    public SymbolLook(Symbol symbol, string name)
    {
      this.symbol = symbol;
      this.name = name;
    }

    public string Name() => name;

    public int Revision() => revision;

    private const string MaterialsElementName = "Materials";

    public MaterialBase SetMaterial(SurfacePathDecoration material)
    {
      MaterialMatcher matcher = new MaterialMatcher();
      matcher.Candidate = material;
      MaterialBase replaced = (MaterialBase) null;
      // An entry matches when both its subpart sequence and its surface id equal the new
      // material's. Each surface and path pair therefore keeps at most one entry.
      int index = materials.FindIndex(new Predicate<SurfacePathDecoration>(matcher.MatchesMaterial));
      if (index == -1)
      {
        materials.Add(matcher.Candidate);
      }
      else
      {
        // On a match only the nested decoration is swapped, and the entry keeps its own subparts
        // and surface id. The previous nested decoration is returned, while a new entry returns
        // null. Writing the entry back into its slot keeps the change even if the list holds
        // copies.
        SurfacePathDecoration existing = materials[index];
        replaced = existing.nestedDecoration;
        existing.nestedDecoration = matcher.Candidate.nestedDecoration;
        materials[index] = existing;
      }
      // Every cached thumbnail shows the old materials, so the cache is emptied before observers
      // are told of the change.
      Dictionary<Size, Image> thumbnails = this.thumbnails;
      if (thumbnails != null)
        thumbnails.Clear();
      Symbol symbol = this.symbol;
      if (symbol != null)
        symbol.RaiseChanged();
      this.revision = this.revision + 1;
      return replaced;
    }

    public List<SurfacePathDecoration> Materials() => materials;

    public Image GetThumbnail(IDisplayLibrary library, int width, int height)
    {
      if (thumbnails == null)
        thumbnails = new Dictionary<Size, Image>();
      Image thumbnailImage = (Image) null;
      Size key = new Size(width, height);
      if (!thumbnails.TryGetValue(key, out thumbnailImage))
      {
        // On a cache miss, a cached image at least as wide as requested is scaled down; for
        // example, a 64x64 request is served from a cached 256x256. A 512x512 request on that
        // cache renders instead. Height is never compared, and scaled results are cached too.
        Image image = LargestThumbnail();
        if (image != null && image.Width >= width)
        {
          thumbnailImage = image.GetThumbnailImage(width, height, null, IntPtr.Zero);
          thumbnails[key] = thumbnailImage;
        }
        else
        {
          // A temporary presenter on the symbol's context shows the symbol with this look.
          // SetSymbol must come before SetSymbolLook for the look to reach the rendered instance.
          // A null render is not cached, so the next call tries again.
          SymbolPresenter presenter = new SymbolPresenter(symbol.GetContext());
          presenter.SetSymbol(symbol);
          presenter.SetSymbolLook(this);
          thumbnailImage = presenter.Visual().RenderImage(library, width, height);
          if (thumbnailImage != null)
            thumbnails[key] = thumbnailImage;
        }
      }
      return thumbnailImage;
    }

    public Image LargestThumbnail()
    {
      Image image = (Image) null;
      if (thumbnails != null)
      {
        // Picks by width alone. With equal widths the first one enumerated wins, and null is
        // returned when there is no cache or it is empty.
        int num = -1;
        using (Dictionary<Size, Image>.Enumerator enumerator = thumbnails.GetEnumerator())
        {
          while (enumerator.MoveNext())
          {
            KeyValuePair<Size, Image> current = enumerator.Current;
            if (current.Key.Width > num)
            {
              image = current.Value;
              num = current.Key.Width;
            }
          }
        }
      }
      return image;
    }

    public void WriteXml(XmlWriter writer, SymbolExportWriter exportWriter)
    {
      // A look with no materials writes nothing at all, not even its name.
      if (materials.Count <= 0)
        return;
      writer.WriteStartElement(ElementName);
      Xml.XmlFormatter.WriteAttributeIfNotEmpty(writer, "Name", this.Name());
      writer.WriteStartElement(MaterialsElementName);
      using (List<SurfacePathDecoration>.Enumerator enumerator = materials.GetEnumerator())
      {
        while (enumerator.MoveNext())
          enumerator.Current.WriteXml(writer, exportWriter, (ChangeTracker) symbol.GetModel());
      }
      writer.WriteEndElement();
      if (thumbnails != null && thumbnails.Count > 0)
      {
        Image image = LargestThumbnail();
        writer.WriteStartElement("Thumbnail");
        // The thumbnail reference is named from the symbol and look names: symbol "Door" with look
        // "Oak" gives "Thumbnails\Door_Oak" with a ".png" extension.
        Xml.XmlFormatter.WriteImageReferenceWithExtension(writer, (Xml.ItemsDocumentWriter) exportWriter, (string) null, image, "Thumbnails\\" + string.Format("{0}_{1}", (object) symbol.Name, (object) this.Name()), ".png");
        writer.WriteEndElement();
      }
      writer.WriteEndElement();
    }

    private bool ReadXml(XmlReader reader, Xml.XmlReadContext context)
    {
      LookLoadState state = new LookLoadState();
      state.Reader = reader;
      state.Owner = this;
      state.ReadContext = context;
      state.Thumbnail = (Image) null;
      bool flag = Xml.XmlFormatter.ReadSimpleElement(state.Reader, ElementName, new Xml.XmlFormatter.ReadAttributesHandler(state.ReadName), new Xml.XmlFormatter.ReadBodyHandler(state.ReadMaterials));
      // A thumbnail read from XML seeds a new cache keyed by its own size, so later GetThumbnail
      // calls can scale from it instead of rendering.
      if (state.Thumbnail != null)
      {
        thumbnails = new Dictionary<Size, Image>();
        thumbnails[state.Thumbnail.Size] = state.Thumbnail;
      }
      return flag;
    }

    public static SymbolLook ReadSymbolLook(XmlReader reader, Xml.XmlReadContext context, Symbol symbol)
    {
      // Returns null without reading unless the reader sits on a SymbolLook element. The look
      // starts unnamed and takes its name from the element's attribute.
      if (reader.Name == ElementName)
      {
        SymbolLook look = new SymbolLook(symbol, (string) null);
        look.ReadXml(reader, context);
        return look;
      }
      return (SymbolLook) null;
    }

    /// <summary>
    /// Each handler delegate is created on first use and kept in a field, so repeated callbacks
    /// during one load reuse it.
    /// </summary>
    private sealed class LookLoadState
    {
      public XmlReader Reader;
      public SymbolLook Owner;
      public Xml.XmlReadContext ReadContext;
      public Image Thumbnail;
      public Action<string> NameSetter;
      public Func<ChangeTracker> HostProvider;
      public Xml.XmlFormatter.ReadBodyHandler MaterialsHandler;
      public Action<Image> ThumbnailSetter;
      public Xml.XmlFormatter.ReadBodyHandler ThumbnailHandler;

      public void ReadName(XmlReader reader) => Xml.XmlFormatter.ReadBoolAttribute(Reader, "Name", NameSetter ?? (NameSetter = new Action<string>(SetName)));

      private void SetName(string value) => Owner.name = value;

      public bool ReadMaterials(XmlReader reader)
      {
        // Every body child is tried as the Materials element first, and then as a Thumbnail
        // element.
        if (Xml.XmlFormatter.ReadSimpleElement(Reader, MaterialsElementName, (Xml.XmlFormatter.ReadAttributesHandler) null, MaterialsHandler ?? (MaterialsHandler = new Xml.XmlFormatter.ReadBodyHandler(ReadMaterial))))
          return true;
        return Xml.XmlFormatter.ReadSimpleElement(reader, "Thumbnail", (Xml.XmlFormatter.ReadAttributesHandler) null, ThumbnailHandler ?? (ThumbnailHandler = new Xml.XmlFormatter.ReadBodyHandler(ReadThumbnail)));
      }

      public bool ReadMaterial(XmlReader reader)
      {
        LookMaterialHolder holder = new LookMaterialHolder();
        holder.Material = SurfacePathDecoration.Empty;
        if (SurfacePathDecoration.ReadXml(Reader, ReadContext, HostProvider ?? (HostProvider = new Func<ChangeTracker>(GetHost)), new Action<SurfacePathDecoration>(holder.SetMaterial)))
        {
          // Materials read from XML are appended directly instead of going through SetMaterial. No
          // matching, revision bump, cache clearing or change event happens during load.
          Owner.materials.Add(holder.Material);
          return true;
        }
        return false;
      }

      public ChangeTracker GetHost() => Owner.symbol.GetModel();

      /// <summary>
      /// Only the decoded image is kept; the raw bytes are discarded.
      /// </summary>
      public bool ReadThumbnail(XmlReader reader) => Xml.XmlFormatter.ReadImageBytes(reader, (Xml.XmlReadContext) ReadContext, out byte[] _, ThumbnailSetter ?? (ThumbnailSetter = new Action<Image>(SetThumbnail)));

      private void SetThumbnail(Image image) => Thumbnail = image;

    }

    private sealed class LookMaterialHolder
    {
      public SurfacePathDecoration Material;

      public void SetMaterial(SurfacePathDecoration material) => Material = material;

    }

    private sealed class MaterialMatcher
    {
      public SurfacePathDecoration Candidate;

      /// <summary>
      /// SequenceEqual compares the subparts pairwise with default equality, so order matters and
      /// two empty lists match.
      /// </summary>
      public bool MatchesMaterial(SurfacePathDecoration material) => Enumerable.SequenceEqual<IDisplayContainer>((IEnumerable<IDisplayContainer>) material.subparts, (IEnumerable<IDisplayContainer>) Candidate.subparts) && material.surfaceId == Candidate.surfaceId;

    }
  }
}

namespace Experimentation
{
  internal class SymbolPresenter : ChangeTracker
  {
    private Symbol symbol;
    private SymbolInstance visual;
    private SymbolLook look;

    public SymbolPresenter(ServiceContainer services)
      : base(null, services)
    {
    }

    public SymbolInstance Visual() => visual;

    public void SetSymbol(Symbol symbol)
    {
      this.symbol = symbol;
      // Each call adds another instance to this tracker through AddItem and points visual at the
      // newest one.
      visual = AddItem<SymbolInstance>(new SymbolInstance(Vector3.ZERO, this.symbol, this, base.GetServices()), false);
    }

    public Symbol Symbol() => symbol;

    protected override IGridObject DefaultSelectedObject => (IGridObject) null;

    public override bool SelectedObjectsCanBeMoved => false;

    public override bool SelectedObjectsCanBeResized => false;

    public override bool SelectedObjectsCanBeDeleted => false;

    public SymbolLook SymbolLook() => look;

    public void SetSymbolLook(SymbolLook look)
    {
      this.look = look;
      SymbolInstance visual = this.visual;
      // Without an instance yet, the look is only stored; a later SetSymbol does not apply it.
      if (visual == null)
        return;
      visual.SetSymbolLook(look, true);
    }
  }
}
