namespace Recording
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Threading.Tasks;
  using Constraints;
  using Dorvetec.Engine.Libraries;
  using PeriodicStatistics;
  using Storage;

  /// <summary>
  /// A library of object definitions held by a project's library collection: the project's own
  /// models or a project read from a library file. Subclasses list what they hold as ObjectInfo
  /// and resolve an object's unique ID to its definition; the objects are wrapped as
  /// LibraryObject, one per unique ID, so a definition once resolved stays cached.
  /// </summary>
  internal abstract class ProjectLibraryBase : ILibraryInfo, GalteZa.ILibrary
  {
    private readonly LibraryCollection collection;
    private readonly ServiceContainer libraryContext;
    private readonly Dictionary<Guid, LibraryObject> objectsById = new Dictionary<Guid, LibraryObject>();

    protected ProjectLibraryBase(LibraryCollection collection, ServiceContainer libraryContext)
    {
      this.collection = collection;
      this.libraryContext = libraryContext;
    }

    public abstract string Name { get; }

    /// <summary>The identity of the project the library holds; null when it has none.</summary>
    public abstract Guid? ProjectID { get; }

    public abstract Image Icon { get; }

    public virtual bool IsInternal
    {
      get { return false; }
    }

    public ILibraryInfo OriginalLibrary
    {
      get { return this; }
    }

    public abstract bool IsFullyLoaded { get; }

    public abstract Task LoadTask { get; }

    /// <summary>
    /// The objects the library holds now, in the order GetObjectInfos lists them. Objects that
    /// are gone since the last read are dropped.
    /// </summary>
    public IList<IExternalObject> Objects
    {
      get
      {
        List<IExternalObject> result = new List<IExternalObject>();
        HashSet<Guid> seen = new HashSet<Guid>();
        foreach (ObjectInfo info in GetObjectInfos())
        {
          LibraryObject item;
          if (!objectsById.TryGetValue(info.GetUniqueId(), out item))
          {
            item = new LibraryObject(info, this);
            objectsById.Add(info.GetUniqueId(), item);
          }
          seen.Add(info.GetUniqueId());
          result.Add(item);
        }
        List<Guid> gone = new List<Guid>();
        foreach (Guid id in objectsById.Keys) if (!seen.Contains(id)) gone.Add(id);
        foreach (Guid id in gone) objectsById.Remove(id);
        return result;
      }
    }

    public LibraryCollection GetCollection()
    {
      return collection;
    }

    /// <summary>The services the library's models are read and resolved with.</summary>
    public ServiceContainer GetLibraryContext()
    {
      return libraryContext;
    }

    protected abstract IEnumerable<ObjectInfo> GetObjectInfos();

    /// <summary>The definition with the unique ID, or null when the library holds none.</summary>
    protected internal abstract ObjectDefinition ResolveToObject(Guid id);

    /// <summary>As ResolveToObject, but never waits for a library that is still loading.</summary>
    protected internal abstract ObjectDefinition TryResolveToObject(Guid id);
  }
}
