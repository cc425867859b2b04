/*
 * Declares contracts for add-in libraries and file connectors. A library collection hands out
 * ILibraryInfo by index, visits external libraries or their identities, and raises events as
 * libraries are added, changed, removed or activated, or report a problem. A file connector
 * definition fills a schema holder and builds an IFileStore from a property holder. The store
 * uploads streams, opens them for reading and lists paths under a location.
 */
namespace PeriodicStatistics;

using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using GalteZa;
using GalteZa.Extensions;

internal interface ILibraryIdentity
{
    System.Guid Id { get; }

    string Name { get; }
    string PathHint { get; }
}

internal interface IPropertyHolder
{
    INamedDorvetecCollection<IAddInPropertyValue> Properties { get; }
}

internal interface ISchemaHolder
{
    IAddInProperties Schema { get; }
}

/// <summary>
/// GetMachineData produces a string that IsForThisMachine takes back, so the two methods must agree
/// on its format.
/// </summary>
internal interface IMachineBinding
{
    string GetMachineData();
    bool IsForThisMachine(string machineData);
}

internal interface ILibraryInfo
{
    string Name { get; }
    Image Icon { get; }
    IList<Dorvetec.Engine.Libraries.IExternalObject> Objects { get; }

    bool IsInternal { get; }
    ILibraryInfo OriginalLibrary { get; }

    bool IsFullyLoaded { get; }

    /// <summary>
    /// A Task, so callers can await it or attach continuations; IsFullyLoaded is a separate
    /// property.
    /// </summary>
    Task LoadTask { get; }
}

internal interface ILibraryCollection
{
    ILibraryInfo this[int index] { get; }
    int NumberOfLibraries { get; }

    void ForEachExternalLibrary(System.Action<ILibraryInfo> action);
    void ForEachExternalLibraryRef(System.Action<ILibraryIdentity> action);

    event System.Action<ILibraryInfo> LibraryAdded;
    event System.Action<ILibraryInfo> LibraryChanged;
    event System.Action<ILibraryInfo> LibraryRemoved;

    event System.Action<ILibraryInfo> LibraryActivated;
    event System.Action<ILibraryInfo, string> LibraryProblem;

    Storage.ObjectDefinition ObjectDefinitionFor(string definitionPath);

    /// <summary>
    /// Both flags default to false, so a call with no arguments leaves both options off; T must be
    /// Storage.ObjectDefinition or derive from it.
    /// </summary>
    IEnumerable<T> ListOfAll<T>(bool includeAllExperimentsForAnyMachine = false, bool includeLibrariesNotForThisMachine = false) where T : Storage.ObjectDefinition;
}

internal interface IFileConnectorCollection
{
    IFileConnectorDefinition this[int index] { get; }
    int Count { get; }

    IFileConnectorDefinition GetFileConnectorFor(System.Guid definitionIdentifier);
}

/// <summary>
/// Icon is returned as a byte array, so callers receive an array they can change.
/// </summary>
internal interface IFileConnectorDefinition
{
    string Name { get; }
    string Description { get; }
    System.Guid UniqueID { get; }
    byte[] Icon { get; }

    void DefineSchema(ISchemaHolder schema);
    IFileStore CreateInstance(IPropertyHolder instanceProperties);
}

internal interface IFileStore
{
    void Upload(Stream source, string relativePath, string name);
    /// <summary>
    /// Returns a Stream, which the caller disposes when done.
    /// </summary>
    Stream OpenRead(string relativePath, string name);
    IEnumerable<string> GetPathsForLocation(string relativePath, bool recursive);
}
