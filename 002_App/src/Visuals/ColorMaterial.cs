using App.Geometry;
using App.Tools;
using Bindings;
using Constraints;
using Localization;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Dorvetec;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Xml;

namespace Visuals
{
  /// <summary>
  /// A material of one plain color. Its name is the color's HTML text (a known color by its
  /// name, "#RRGGBB" otherwise), and renaming it to another color text changes the color. In XML
  /// it is a ColorMaterial element with the color in its Color attribute as ARGB hex.
  /// </summary>
  internal class ColorMaterial : MaterialBase
  {
    /// <summary>
    /// The materials FromColor has handed out, one per color for each service container, so that
    /// items of one color share their render material.
    /// </summary>
    private static readonly ConditionalWeakTable<ServiceContainer, Dictionary<int, ColorMaterial>> sharedMaterials =
      new ConditionalWeakTable<ServiceContainer, Dictionary<int, ColorMaterial>>();

    private Color color;
    private Image icon;

    public ColorMaterial(Color color) => this.color = color;

    /// <summary>
    /// The shared material of the color for the given services; without services a new material
    /// is made each time.
    /// </summary>
    public static ColorMaterial FromColor(Color color, ServiceContainer services)
    {
      if (services == null)
        return new ColorMaterial(color);
      Dictionary<int, ColorMaterial> materials = sharedMaterials.GetOrCreateValue(services);
      lock (materials)
      {
        ColorMaterial material;
        if (!materials.TryGetValue(color.ToArgb(), out material))
        {
          material = new ColorMaterial(color);
          materials.Add(color.ToArgb(), material);
        }
        return material;
      }
    }

    public Color Color => color;

    private void SetColor(Color value)
    {
      if (value.ToArgb() == color.ToArgb())
        return;
      color = value;
      // The render materials and the icon show the old color, so they are made again on demand.
      ReleaseMaterials(true);
      icon?.Dispose();
      icon = null;
      RaisePropertyChanged("Name");
      RaiseChanged();
    }

    internal override DorvetecTypes.IMaterial CreateMaterial(IMaterialFactory factory) => factory.CreateMaterial(color);

    public override string Name => color.IsEmpty ? string.Empty : ColorTranslator.ToHtml(color);

    public override string Description => Name;

    /// <summary>The color as ARGB hex, for example "FF00FF00" for opaque green.</summary>
    public override string ObjectType => color.ToArgb().ToString("X8");

    public override Image GetOrCreateThumbnail(IDisplayLibrary host, int width, int height)
    {
      if (width <= 0 || height <= 0)
        return null;
      Bitmap bitmap = new Bitmap(width, height);
      using (Graphics graphics = Graphics.FromImage(bitmap))
      {
        using (SolidBrush brush = new SolidBrush(color))
          graphics.FillRectangle(brush, 0, 0, width, height);
      }
      return bitmap;
    }

    public override Image Icon
    {
      get
      {
        if (icon == null)
          icon = GetOrCreateThumbnail((IDisplayLibrary) null, 32, 32);
        return icon;
      }
    }

    /// <summary>The name is the color, so a new name that reads as a color sets that color.</summary>
    public override void Rename(string newName)
    {
      Color value;
      if (TryParseColor(newName, out value))
        SetColor(value);
    }

    public override bool CanRenameTo(string newName, ref string error)
    {
      Color value;
      return TryParseColor(newName, out value);
    }

    private static bool TryParseColor(string text, out Color value)
    {
      value = Color.Empty;
      if (string.IsNullOrWhiteSpace(text))
        return false;
      try
      {
        value = ColorTranslator.FromHtml(text.Trim());
      }
      catch (Exception)
      {
        return false;
      }
      return !value.IsEmpty;
    }

    public override TreeItemList GetGridPropertyItemList(TreeItemList items, ObjectDefinition definition)
    {
      TreeItem category = items.FindOrAdd(ResourceStrings.CategoryName_General);
      items.Add(new TreeItem(ResourceStrings.InstanceNamePropertyName(), category, (object) Name, (object) Name, PropertyGridFeel.none, ResourceStrings.InstanceNamePropertyDescription(), (IGridPropertyItem) new DelegatedProperty<string>(() => Name, new Action<string>(Rename), (NameValidatorHandler<string>) null)));
      return items;
    }

    /// <summary>
    /// A material read from XML starts with the empty color, so it counts as defined once it has
    /// a color.
    /// </summary>
    protected internal override bool IsAlreadyDefined => !color.IsEmpty;

    internal override string XmlElementName => "ColorMaterial";

    internal override void WriteAttributesToXml(XmlWriter writer)
    {
      base.WriteAttributesToXml(writer);
      Xml.XmlFormatter.WriteAttribute(writer, "Color", color.ToArgb().ToString("X8"));
    }

    internal override void ReadAttributesFromXml(XmlReader reader)
    {
      base.ReadAttributesFromXml(reader);
      string attribute = reader.GetAttribute("Color");
      int argb;
      // A missing or unreadable Color attribute keeps the color already set.
      if (!string.IsNullOrEmpty(attribute) && int.TryParse(attribute, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out argb))
        color = Color.FromArgb(argb);
    }
  }
}
