/*
 * Keeps the libraries a project uses, loads further library files into it, and reads and writes
 * the project's library list as XML. The constructor adds the project's own library first, at list
 * slot 0; the GalteZa collection views (Count, both indexers, enumeration) skip that slot.
 * ReadLibrariesXml collects file references, LoadReferencedLibraries then loads the ones not yet
 * held, and WriteLibrariesXml writes the loaded libraries plus every reference still not loaded.
 * ProjectLibrary exposes the project's sessions as library objects and raises LibraryChanged
 * whenever the project runs or changes. LibraryObject wraps one object entry and resolves its
 * definition through its library on first use, and FileConnectorCollection is one shared instance
 * holding three file store definitions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using App.Experiments;
using ComponentExtensions;
using Localization;
using LogExpressions;
using PeriodicStatistics;
using Scheduling;
using Dorvetec.Containers;
using Dorvetec.Engine.Libraries;
using Steps2;
using Storage;
using Xml;

namespace Recording
{
  /// <summary>
  /// Serves two views of one list: the ILibraryCollection members see every entry, including the
  /// project library, while the GalteZa interface members leave out slot 0.
  /// </summary>
  internal class LibraryCollection : ILibraryCollection, GalteZa.ILibraries, GalteZa.INamedDorvetecCollection<GalteZa.ILibrary>, GalteZa.IDorvetecCollection<GalteZa.ILibrary>, IEnumerable<GalteZa.ILibrary>, IDisposable
  {
    
        private const string LibrariesElementName = "Libraries";
        private readonly ProjectInfo project;
        /// <summary>
        /// Loaded libraries in load order; LoadLibraryCoreAsync appends a new library only when no
        /// entry already has the same project id.
        /// </summary>
        private readonly List<ILibraryInfo> libraries = new List<ILibraryInfo>();
        /// <summary>
        /// References read from project XML; they stay in this list after their files load, so
        /// IsReferenceLoaded can match them and WriteLibrariesXml can skip them.
        /// </summary>
        private readonly List<LibraryReference> libraryRefs = new List<LibraryReference>();

          public LibraryCollection(ProjectInfo project)
          {
            this.project = project;
            // Added first so it sits at index 0, the slot that Count, the GalteZa indexers and the
            // enumerator all skip.
            libraries.Add(new ProjectLibrary(project, this));
          }
          public ProjectInfo GetProject()
          {
            return project;
          }
          public async Task<LoadResult> LoadLibraryAsync(LibrarySource source, IContainerFactoryResolver resolver, bool awaitLoad = true, bool suppressNotification = false)
          {
            Task<LoadResult> loadTask = LoadLibraryCoreAsync(source, resolver, awaitLoad, suppressNotification);
            // With awaitLoad false the core method reaches no await, so its task is already
            // complete here and Result returns its outcome directly.
            if (!awaitLoad) return loadTask.Result;
            return await loadTask;
          }

          /// <summary>
          /// Builds a SerializableLibrary, waits for it to load, rejects it when its project id is
          /// already held, and otherwise appends it, registers it with the project and raises
          /// LibraryAdded.
          /// </summary>
          private async Task<LoadResult> LoadLibraryCoreAsync(LibrarySource source, IContainerFactoryResolver resolver, bool awaitLoad, bool suppressNotification)
          {
            SerializableLibrary library = new SerializableLibrary(source, resolver, this, project.GetServices());
            if (!awaitLoad) library.LoadTask.Wait();
            else await library.LoadTask;
            
            Guid? projectId = library.ProjectID;
            if (projectId != null)
            {
              // Duplicates are detected by ProjectID alone; for example, loading the same file
              // twice yields the same id, so the second load disposes its source and returns a
              // message naming both libraries. The project library's id is the project's own id,
              // so a file carrying that id is rejected too.
              ILibraryInfo existing = libraries.Find(other => ((ProjectLibraryBase)other).ProjectID == library.ProjectID);
              if (existing == null)
              {
                libraries.Add(library);
                if (awaitLoad)
                {
                  await project.RegisterLibraryAsync(library, suppressNotification);
                }
                else
                {
                  // On the blocking path registration is started without awaiting it, so
                  // LibraryAdded can be raised before registration has finished.
                  project.RegisterLibraryAsync(library, suppressNotification);
                }
                LibraryAdded?.Invoke(library);
                return new LoadResult(library);
              }
              (source as IDisposable)?.Dispose();
              return new LoadResult(string.Format(ResourceStrings.FailedToLoadLibraryWithSameId(), source.Name, existing.Name));
            }
            else return new LoadResult((ILibraryInfo)null);
          }

          public void RemoveLibrary(ILibraryInfo library)
          {
            // Maps a wrapper to its underlying library first. That library is disposed even when
            // the list does not hold it, but LibraryRemoved fires only when it was held.
            library = library.OriginalLibrary;
            (library as IDisposable)?.Dispose();
            if (libraries.Contains(library))
            {
              libraries.Remove(library);
              LibraryRemoved?.Invoke(library);
            }
          }
          public void ActivateLibrary(ILibraryInfo library)
          {
            library = library.OriginalLibrary;
            // Changes no state; it only raises LibraryActivated, and only for a held library.
            if (!libraries.Contains(library)) return;
            LibraryActivated?.Invoke(library);
          }
          
          public ILibraryInfo this[int index]
          {
            get { return libraries[index]; }
          }

          public int NumberOfLibraries { get { return libraries.Count; } }

          /// <summary>
          /// The action also receives the project library at slot 0.
          /// </summary>
          public void ForEachExternalLibrary(Action<ILibraryInfo> action)
          {
            libraries.ForEach(action);
          }

          public void ForEachExternalLibraryRef(Action<ILibraryIdentity> action)
          {
            libraryRefs.ForEach(action);
          }
          
        
          public event Action<ILibraryInfo> LibraryAdded;

          public event Action<ILibraryInfo> LibraryChanged;

          public event Action<ILibraryInfo> LibraryRemoved;
          
          public event Action<ILibraryInfo> LibraryActivated;

          public event Action<ILibraryInfo, string> LibraryProblem;
          
          public void RaiseLibraryChanged(ILibraryInfo library)
          {
            LibraryChanged?.Invoke(library);
          }

          internal void RaiseLibraryProblem(ILibraryInfo library, string message)
          {
            LibraryProblem?.Invoke(library, message);
          }
          
          public ObjectDefinition ObjectDefinitionFor(string dragDropId)
          {
            // Searches in list order, so the project library is searched first and the first match
            // wins; reading ObjectDefinition may resolve and cache the definition. Returns null
            // when nothing matches.
            foreach (ILibraryInfo library in libraries) foreach (IExternalObject item in library.Objects) if (item.DragDropID == dragDropId) return item.ObjectDefinition;
            return null;
          }

          public ObjectDefinition FindObjectDefinitionByName(string name)
          {
            foreach (ILibraryInfo library in libraries) foreach (IExternalObject item in library.Objects) if (item.Name == name) return item.ObjectDefinition;
            return null;
          }
          
          public IEnumerable<T> ListOfAll<T>(bool excludeInternal, bool includePartiallyLoaded) where T : ObjectDefinition
          {
            List<T> result = new List<T>();
            // An internal library is skipped only when excludeInternal is true, so excluding drops
            // the project library. Items whose definition is not a T are skipped, and a new list
            // is returned on each call.
            foreach (ILibraryInfo library in libraries) if (library.IsFullyLoaded || includePartiallyLoaded) if (!(library.IsInternal & excludeInternal)) foreach (IExternalObject item in library.Objects) if (item.ObjectDefinition is T) result.Add(item.ObjectDefinition as T);
            return result;
          }
          
          internal void WriteLibrariesXml(XmlWriter writer, ItemsDocumentWriter documentWriter)
          {
            bool hasWrittenRoot = false;
            if (libraries != null && libraries.Count > 0)
            {
              libraries.ForEach(library =>
              {
                // Internal libraries and the two built-in names, compared case-insensitively, are
                // left out. The Libraries element is opened only for the first entry actually
                // written, so no element appears when nothing qualifies.
                if (!library.IsInternal && string.Compare(library.Name, "Standard Library", true) != 0 && string.Compare(library.Name, "Flow Library", true) != 0)
                {
                  if (!hasWrittenRoot)
                  {
                    writer.WriteStartElement(LibrariesElementName);
                    hasWrittenRoot = true;
                  }
                  (library as SerializableLibrary).WriteXml(writer, documentWriter);
                }
              });
            }
            // Files the project listed that are not loaded (missing, unreadable, or not loaded
            // by this read) are written back as they were read, so the list survives a save.
            foreach (LibraryReference reference in libraryRefs)
            {
              if (IsReferenceLoaded(reference)) continue;
              if (!hasWrittenRoot)
              {
                writer.WriteStartElement(LibrariesElementName);
                hasWrittenRoot = true;
              }
              // An empty Guid is written as no id.
              SerializableLibrary.WriteReferenceXml(writer, reference.Id == Guid.Empty ? (Guid?)null : reference.Id, reference.Name, reference.PathHint);
            }
            if (hasWrittenRoot) writer.WriteEndElement();
          }

          /// <summary>
          /// True when a library of the collection holds the project the reference names, or was
          /// loaded from the file it names.
          /// </summary>
          private bool IsReferenceLoaded(LibraryReference reference)
          {
            // A reference matches a held library on the same non-empty project id, or on a path
            // hint equal, ignoring case, to the library file's full path or to its path relative
            // to the load location. For example, hint "libs\a.lib" matches a file whose relative
            // path is "LIBS\A.LIB".
            return libraries.Exists(library =>
              (reference.Id != Guid.Empty && (library as ProjectLibraryBase)?.ProjectID == reference.Id)
              || (library is SerializableLibrary file && reference.PathHint != null
                  && (string.Equals(file.GetSource().FullyQualifiedPathName, reference.PathHint, StringComparison.OrdinalIgnoreCase)
                      || string.Equals(file.GetSource().RelativePathFromLoadLocation, reference.PathHint, StringComparison.OrdinalIgnoreCase))));
          }

          /// <summary>
          /// Loads the library files the project file listed (see ReadLibrariesXml) that the
          /// collection does not hold yet, without marking the project modified. Relative paths
          /// resolve against folderPath. A file that is missing or cannot be read is reported
          /// through LibraryProblem and stays a reference only, so a later save still lists it.
          /// </summary>
          internal void LoadReferencedLibraries(string folderPath)
          {
            foreach (LibraryReference reference in libraryRefs.ToArray())
            {
              // A reference without a path hint cannot be loaded and stays a reference only.
              if (IsReferenceLoaded(reference) || string.IsNullOrEmpty(reference.PathHint)) continue;
              string path = reference.PathHint;
              // For example, hint "a.lib" with folderPath "C:\p" becomes "C:\p\a.lib"; a rooted
              // hint is used as it is.
              if (!System.IO.Path.IsPathRooted(path) && !string.IsNullOrEmpty(folderPath))
              {
                path = System.IO.Path.Combine(folderPath, path);
              }
              if (!System.IO.File.Exists(path))
              {
                RaiseLibraryProblem(null, string.Format("The library file '{0}' listed by the project was not found.", path));
                continue;
              }
              // Loads with blocking (awaitLoad false) and with notification suppressed.
              LoadLibraryAsync(new LoadFromFileRequest(System.IO.Path.GetFullPath(path), SynchronizationContext.Current), ContainerFormatRegistry.GetDefaultRegistry(), false, true);
            }
          }

          internal bool ReadLibrariesXml(XmlReader reader, XmlReadContext context)
          {
            // Each reference found inside the Libraries element is appended to libraryRefs; the
            // files themselves are loaded later, by LoadReferencedLibraries.
            return XmlFormatter.ReadSimpleElement(reader, LibrariesElementName, null, bodyReader => SerializableLibrary.ReadXml(reader, context, reference => libraryRefs.Add(reference)));
          }

          /// <summary>
          /// Leaves out the project library at slot 0, so an empty project reports 0.
          /// </summary>
          public int Count { get { return libraries.Count - 1; } }

          GalteZa.ILibrary GalteZa.IDorvetecCollection<GalteZa.ILibrary>.this[int index]
          {
            get
            {
              // The project library sits at slot 0 and is hidden from the API view, so API index 0
              // maps to list index 1; a slot holding no GalteZa.ILibrary is reported as out of
              // range rather than returned as null.
              GalteZa.ILibrary library = libraries[index + 1] as GalteZa.ILibrary;
              if (library == null) throw new ArgumentOutOfRangeException();
              return library;
            }
          }

          public GalteZa.ILibrary this[string name]
          {
            get
            {
              if (name == null) throw new ArgumentNullException();
              if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException();
              // Null throws ArgumentNullException and a blank name throws ArgumentException.
              // Otherwise returns the first entry after slot 0 whose name matches under
              // IsSameIgnoreCaseAlt, or null when none matches or the match is not a
              // GalteZa.ILibrary.
              return libraries.Skip(1).FirstOrDefault(x => StringExtensions.IsSameIgnoreCaseAlt(x.Name, name)) as GalteZa.ILibrary;
            }
          }
          
          public GalteZa.ILibrary LoadFromFile(string path, GalteZa.LoadLibraryOptions options)
          {
            options = options ?? GalteZa.LoadLibraryOptions.Default;
            // Blocks until every SerializableLibrary already in the list has finished loading
            // before this load starts.
            WaitForLoadTasks();
            // Null options fall back to Default. Returns null when the load is rejected or the
            // library has no project id.
            return (LoadLibraryAsync(new LoadFromFileRequest(path, SynchronizationContext.Current), ContainerFormatRegistry.GetDefaultRegistry(), false, options.SuppressUserUpdateNotification).Result.Library) as GalteZa.ILibrary;
          }
          
          internal void WaitForLoadTasks()
          {
            // Task.WaitAll throws an AggregateException if any of the load tasks faulted.
            Task.WaitAll(libraries.OfType<SerializableLibrary>().Select(x => x.LoadTask).ToArray());
          }

          public void Unload(GalteZa.ILibrary library)
          {
            // Accepts only objects that are also ILibraryInfo; anything else, null included,
            // throws ArgumentException.
            ILibraryInfo libraryInfo = library as ILibraryInfo;
            if (libraryInfo != null) { RemoveLibrary(libraryInfo); return; }
            throw new ArgumentException("Invalid library reference", "library");
          }

          public IEnumerator<GalteZa.ILibrary> GetEnumerator()
          {
            // Skips slot 0 and any entry that is not a GalteZa.ILibrary, so fewer items than Count
            // can be enumerated.
            return libraries.Skip(1).OfType<GalteZa.ILibrary>().GetEnumerator();
          }

          System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
          {
            return GetEnumerator();
          }
          
          public void Dispose()
          {
            // Disposes every entry that is disposable, the project library included, then empties
            // the list; references and event subscribers are left in place.
            foreach (ILibraryInfo library in libraries) (library as IDisposable)?.Dispose();
            libraries.Clear();
          }

          /// <summary>
          /// Adds nothing to ObservableFileResource; it gives file loads their own source type.
          /// </summary>
          private class LoadFromFileRequest : ObservableFileResource
          {
            public LoadFromFileRequest(string path, SynchronizationContext context)
              : base(path, context)
            {
            }
          }
  }
}

namespace LogExpressions
{
/// <summary>
/// Presents the open project's sessions as an internal library that is always fully loaded.
/// </summary>
internal class ProjectLibrary : Recording.ProjectLibraryBase
{
  private readonly ProjectInfo project;

  public ProjectLibrary(ProjectInfo project, Recording.LibraryCollection collection)
    : base(collection, project.GetServices())
  {
    this.project = project;
    // A run starting, a model change, a model rename or a project change each make the collection
    // raise LibraryChanged for this library.
    this.project.AddRunStartedHandler(OnRunStarted);
    this.project.AddModelChangedHandler(OnModelChanged);
    this.project.AddModelRenamedHandler(OnModelRenamed);
    this.project.AddProjectChangedHandler(OnProjectChanged);
  }

  public override string Name { get { return ResourceStrings.ProjectLibraryTitle(); } }
  /// <summary>
  /// Null when there is no project; this is the id that LoadLibraryCoreAsync compares against when
  /// it checks for duplicates.
  /// </summary>
  public override Guid? ProjectID { get { return project?.GetProjectId(); } }
  public override Image Icon { get { return project.GetIcon(); } }

  public override bool IsInternal
  {
    get
    {
      return true;
    }
  }
  
  protected override IEnumerable<Recording.ObjectInfo> GetObjectInfos()
  {
    // Select is lazy, so the sessions are read only when the result is enumerated. The
    // definition's nesting depth is stored as the incremental version.
    return project.Sessions.Select(model =>
    {
      Recording.ObjectInfo info = new Recording.ObjectInfo();
      info.SetName(model.Name);
      info.SetDescription(model.GetObjectDefinition().Description);
      info.SetIcon(model.GetObjectDefinition().Icon);
      info.SetIconData(model.GetObjectDefinition().IconData);
      info.SetUniqueId(model.GetObjectDefinition().GetModelId());
      info.SetIncrementalVersion(model.GetObjectDefinition().GetNestingDepth());
      info.SetLibraryVisibility(model.GetObjectDefinition().GetLibraryVisibility());
      return info;
    });
  }

  protected internal override ObjectDefinition ResolveToObject(Guid id)
  {
    // Linear search over the sessions by model id; returns null when no session matches.
    foreach (ModelSession model in project.Sessions)
    {
      if (model.GetObjectDefinition().GetModelId() == id)
        return model.GetObjectDefinition();
    }
    return (ObjectDefinition) null;
  }

  protected internal override ObjectDefinition TryResolveToObject(Guid id)
  {
    // Behaves exactly like ResolveToObject here.
    return this.ResolveToObject(id);
  }

  public override bool IsFullyLoaded
  {
    get
    {
      return true;
    }
  }

  public override Task LoadTask
  {
    get
    {
      return Task.CompletedTask;
    }
  }

  private void OnRunStarted(object sender, RunStartedEventArgs2 e)
  {
    GetCollection().RaiseLibraryChanged(this);
  }

  private void OnModelChanged(ModelSession model)
  {
    GetCollection().RaiseLibraryChanged(this);
  }

  private void OnModelRenamed(ModelSession model, string oldname)
  {
    GetCollection().RaiseLibraryChanged(this);
  }

  private void OnProjectChanged(ProjectInfo changedProject)
  {
    GetCollection().RaiseLibraryChanged(this);
  }
}
}
namespace Recording
{
  /// <summary>
  /// Exposes one ObjectInfo entry and gets its full definition through the owning library when
  /// first asked.
  /// </summary>
  internal class LibraryObject : IExternalObject
  {
    private readonly ObjectInfo info;
    private readonly ProjectLibraryBase library;
    /// <summary>
    /// Cached definition. It stays null until a resolve returns a value, so a resolve that returned
    /// null is tried again on the next read.
    /// </summary>
    private ObjectDefinition objectDefinition;

    public LibraryObject(ObjectInfo info, ProjectLibraryBase library)
    {
      this.info = info;
      this.library = library;
    }

    public string Name
    {
      get
      {
        return info.GetName();
      }
    }

    public string Description
    {
      get
      {
        return info.GetDescription();
      }
    }

    public Image Icon
    {
      get
      {
        return info.GetIcon();
      }
    }

    public ObjectDefinition ObjectDefinition
    {
      get
      {
        if (objectDefinition == null)
          objectDefinition = library.ResolveToObject(ObjectDefinitionUniqueID);
        return objectDefinition;
      }
    }

    private ObjectDefinition TryGetObjectDefinition()
    {
      if (objectDefinition == null)
        objectDefinition = library.TryResolveToObject(ObjectDefinitionUniqueID);
      return objectDefinition;
    }

    public Guid ObjectDefinitionUniqueID
    {
      get
      {
        return info.GetUniqueId();
      }
    }

    public int ObjectDefinitionIncrementalVersion
    {
      get
      {
        // Prefers the resolved definition's nesting depth and falls back to the stored version
        // when TryResolveToObject gives null. For example, stored 3 with resolved depth 4 gives 4.
        return TryGetObjectDefinition()?.GetNestingDepth() ?? info.GetIncrementalVersion();
      }
    }

    public LibraryVisibility ObjectDefinitionLibraryVisibility
    {
      get
      {
        return info.GetLibraryVisibility();
      }
    }

    public string DragDropID
    {
      get
      {
        // This string form of the unique id is the key that ObjectDefinitionFor compares against.
        return ObjectDefinitionUniqueID.ToString();
      }
    }

    public bool Available
    {
      get
      {
        return true;
      }
    }
  }
}

namespace Recording
{
  /// <summary>
  /// Holds three file store definitions shared through Instance; the protected constructor allows
  /// creation only from this class and its subclasses.
  /// </summary>
  internal class FileConnectorCollection : IFileConnectorCollection
  {
    public static readonly IFileConnectorCollection Instance = new FileConnectorCollection();
    private readonly IFileConnectorDefinition[] connectors;

    protected FileConnectorCollection() { connectors = new IFileConnectorDefinition[] { new S3FileStoreDefinition(), new AzureBlobFileStore(), new LocalFileStoreDefinition() }; }
    
    public int Count { get { return connectors.Length; } }
    
    public IFileConnectorDefinition this[int index]
    {
      get { return connectors[index]; }
    }
    
    public IFileConnectorDefinition GetFileConnectorFor(Guid id)
    {
      // Returns the first connector whose UniqueID equals id, or null when none does.
      foreach (IFileConnectorDefinition connector in connectors) if (connector.UniqueID == id) return connector;
      return null;
    }
  }
}
