namespace Recording
{
  using System;
  using System.Drawing;
  using Dorvetec.Containers;

  /// <summary>
  /// What a library lists about one of its object definitions before the definition itself is
  /// resolved: name, description, icon, identity, version and library visibility.
  /// </summary>
  internal class ObjectInfo
  {
    private string name;
    private string description;
    private Image icon;
    private byte[] iconData;
    private Guid uniqueId;
    private int incrementalVersion;
    private LibraryVisibility libraryVisibility;

    public string GetName() { return name; }
    public void SetName(string value) { name = value; }

    public string GetDescription() { return description; }
    public void SetDescription(string value) { description = value; }

    /// <summary>The icon; when none was set it is made from the icon data, if any.</summary>
    public Image GetIcon()
    {
      if (icon == null && iconData != null && iconData.Length > 0)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream(iconData))
        {
          icon = new Bitmap(Image.FromStream(stream));
        }
      }
      return icon;
    }
    public void SetIcon(Image value) { icon = value; }

    public byte[] GetIconData() { return iconData; }
    public void SetIconData(byte[] value) { iconData = value; }

    public Guid GetUniqueId() { return uniqueId; }
    public void SetUniqueId(Guid value) { uniqueId = value; }

    public int GetIncrementalVersion() { return incrementalVersion; }
    public void SetIncrementalVersion(int value) { incrementalVersion = value; }

    public LibraryVisibility GetLibraryVisibility() { return libraryVisibility; }
    public void SetLibraryVisibility(LibraryVisibility value) { libraryVisibility = value; }
  }
}
