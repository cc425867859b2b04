namespace Recording
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.IO;
  using System.Linq;
  using System.Threading.Tasks;
  using System.Xml;
  using App.Experiments;
  using Constraints;
  using Scheduling;
  using Steps2;
  using Storage;
  using Xml;

  /// <summary>
  /// A library read from a project file. The file is read in the background as soon as the
  /// library is made (LoadTask); its models are the library's objects. The project saves a
  /// reference to the file (identity, name and path), not its content. When the file changes the
  /// library reads it again, and when it goes away the library leaves the collection.
  /// </summary>
  internal class SerializableLibrary : ProjectLibraryBase, IDisposable
  {
    private const string LibraryElementName = "Library";
    private readonly LibrarySource source;
    private readonly IContainerFactoryResolver resolver;
    private readonly object sync = new object();
    private ProjectInfo project;
    private Task loadTask;
    private bool disposed;

    public SerializableLibrary(LibrarySource source, IContainerFactoryResolver resolver, LibraryCollection collection, ServiceContainer libraryContext)
      : base(collection, libraryContext)
    {
      this.source = source;
      this.resolver = resolver;
      loadTask = Task.Run(new Action(Load));
      source.ResourceChanged += OnSourceChanged;
      source.ResourceRemoved += OnSourceRemoved;
    }

    public LibrarySource GetSource()
    {
      return source;
    }

    public override string Name
    {
      get { return source.Name; }
    }

    /// <summary>The identity of the project read from the file; null until it is read or when it cannot be.</summary>
    public override Guid? ProjectID
    {
      get { return GetProject()?.GetProjectId(); }
    }

    public override Image Icon
    {
      get { return GetProject()?.Sessions.Select(model => model.GetObjectDefinition().Icon).FirstOrDefault(icon => icon != null); }
    }

    public override bool IsFullyLoaded
    {
      get { return loadTask.IsCompleted && GetProject() != null; }
    }

    public override Task LoadTask
    {
      get { lock (sync) return loadTask; }
    }

    private ProjectInfo GetProject()
    {
      lock (sync) return project;
    }

    /// <summary>
    /// Reads the file into a project of its own. A file that cannot be read leaves the library
    /// empty and reports the problem through the collection.
    /// </summary>
    private void Load()
    {
      ProjectInfo loaded = null;
      try
      {
        IContainerFactory factory = resolver.GetFactoryForFileName(source.FullyQualifiedPathName);
        if (factory == null)
        {
          throw new ArgumentException("Unknown file type", source.FullyQualifiedPathName);
        }
        using (Stream stream = source.OpenReadStream())
        {
          if (stream == null)
          {
            throw new FileNotFoundException(null, source.FullyQualifiedPathName);
          }
          ProjectInfo candidate = new ProjectInfo(GetLibraryContext());
          ProjectInfo.DocumentReadResult result = candidate.Read(stream, factory, Path.GetDirectoryName(source.FullyQualifiedPathName), null, false, true, false, default(GalteZa.Extensions.ModelAddInEnvironment));
          if (result.IsSuccess())
          {
            candidate.FileName = source.FullyQualifiedPathName;
            loaded = candidate;
          }
        }
      }
      catch (Exception ex)
      {
        GetCollection().RaiseLibraryProblem(this, ex.Message);
      }
      lock (sync) project = loaded;
    }

    protected override IEnumerable<ObjectInfo> GetObjectInfos()
    {
      ProjectInfo current = GetProject();
      if (current == null) return Enumerable.Empty<ObjectInfo>();
      return current.Sessions.Select(model =>
      {
        ObjectInfo info = new ObjectInfo();
        info.SetName(model.Name);
        info.SetDescription(model.GetObjectDefinition().Description);
        info.SetIcon(model.GetObjectDefinition().Icon);
        info.SetIconData(model.GetObjectDefinition().IconData);
        info.SetUniqueId(model.GetObjectDefinition().GetModelId());
        info.SetIncrementalVersion(model.GetObjectDefinition().GetNestingDepth());
        info.SetLibraryVisibility(model.GetObjectDefinition().GetLibraryVisibility());
        return info;
      }).ToList();
    }

    /// <summary>Waits for the file to be read, then looks the model up.</summary>
    protected internal override ObjectDefinition ResolveToObject(Guid id)
    {
      LoadTask.Wait();
      return TryResolveToObject(id);
    }

    protected internal override ObjectDefinition TryResolveToObject(Guid id)
    {
      ProjectInfo current = GetProject();
      if (current == null) return null;
      foreach (ModelSession model in current.Sessions)
      {
        if (model.GetObjectDefinition().GetModelId() == id)
          return model.GetObjectDefinition();
      }
      return null;
    }

    /// <summary>
    /// Writes the reference to the file: the project's identity, the library name and the path,
    /// relative to the folder it was loaded from when there is one.
    /// </summary>
    public void WriteXml(XmlWriter writer, ItemsDocumentWriter documentWriter)
    {
      WriteReferenceXml(writer, ProjectID, Name, source.RelativePathFromLoadLocation ?? source.FullyQualifiedPathName);
    }

    /// <summary>
    /// Writes one Library element as ReadXml reads it back: identity (when known), name, path.
    /// </summary>
    public static void WriteReferenceXml(XmlWriter writer, Guid? id, string name, string path)
    {
      writer.WriteStartElement(LibraryElementName);
      if (id != null) XmlFormatter.WriteGuidAttribute(writer, "Id", id.Value);
      XmlFormatter.WriteAttribute(writer, "Name", name);
      XmlFormatter.WriteAttribute(writer, "Path", path);
      writer.WriteEndElement();
    }

    /// <summary>
    /// Reads the library references of a Libraries element body, one per Library element, and
    /// hands each to addReference. The libraries themselves are not loaded.
    /// </summary>
    public static bool ReadXml(XmlReader reader, XmlReadContext context, Action<LibraryReference> addReference)
    {
      Guid id = Guid.Empty;
      string name = null;
      string path = null;
      return XmlFormatter.ReadSimpleElement(reader, LibraryElementName,
        attributeReader =>
        {
          XmlFormatter.ReadBoolAttribute(attributeReader, "Id", new Action<Guid>(value => id = value));
          XmlFormatter.ReadBoolAttribute(attributeReader, "Name", new Action<string>(value => name = value));
          XmlFormatter.ReadBoolAttribute(attributeReader, "Path", new Action<string>(value => path = value));
          addReference(new LibraryReference(id, name, path));
        },
        null);
    }

    private void OnSourceChanged(LibrarySource changed)
    {
      if (disposed) return;
      lock (sync)
      {
        loadTask = Task.Run(new Action(Load));
      }
      loadTask.ContinueWith(task => { if (!disposed) GetCollection().RaiseLibraryChanged(this); });
    }

    private void OnSourceRemoved(LibrarySource removed)
    {
      if (disposed) return;
      GetCollection().RemoveLibrary(this);
    }

    public void Dispose()
    {
      if (disposed) return;
      disposed = true;
      source.ResourceChanged -= OnSourceChanged;
      source.ResourceRemoved -= OnSourceRemoved;
      (source as IDisposable)?.Dispose();
    }
  }

  /// <summary>
  /// A library file a saved project refers to: the identity of the project it holds, its name and
  /// its path (relative to the project's folder when saved so).
  /// </summary>
  internal class LibraryReference : PeriodicStatistics.ILibraryIdentity
  {
    private readonly Guid id;
    private readonly string name;
    private readonly string pathHint;

    public LibraryReference(Guid id, string name, string pathHint)
    {
      this.id = id;
      this.name = name;
      this.pathHint = pathHint;
    }

    public Guid Id
    {
      get { return id; }
    }

    public string Name
    {
      get { return name; }
    }

    public string PathHint
    {
      get { return pathHint; }
    }
  }
}
