/*
 * Gives one object definition its file access. Each call passes a path through
 * FileReferenceResolver, with FindFileStore as the store lookup and a project file name as the
 * base for relative local paths. Store names are matched against the definition's file connection
 * items. Two reserved names are backed by local-folder items that are built on first use and
 * cached in fields. GetReference calls take the base from the replication context when one is set;
 * the other calls use the project's file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Experiments;
using ComponentExtensions;
using PeriodicStatistics;
using Recording;
using ReplicationRunner;
using GalteZa;
using Storage;

namespace Constraints
{
  internal class FileServices : IFileServices
  {
    private readonly ObjectDefinition parent;
    private readonly ProjectInfo projectInfo;
    private readonly IReplicationContext replicationContext;
    private FileConnectionItem importFolder;
    private string importFolderPath;
    private FileConnectionItem exportFolder;
    private string exportFolderPath;

    public FileServices(
      ObjectDefinition parent,
      IReplicationContext projectConnection = null,
      string importScriptDataFolderPath = null,
      string exportScriptDataFolderPath = null)
    {
      this.parent = parent;
      // Coordinator may be null, which leaves projectInfo null. Relative local paths then fail
      // when they are resolved.
      this.projectInfo = parent.Coordinator?.Project;
      this.importFolderPath = importScriptDataFolderPath;
      this.exportFolderPath = exportScriptDataFolderPath;
      this.replicationContext = projectConnection;
    }

    private ObjectDefinition Definition() => this.parent;

    private ProjectInfo Project => this.projectInfo;

    private IReplicationContext ReplicationContext => this.replicationContext;

    public IFileReference CreateEntry(string path)
    {
      // No location is passed, so a bracketed store prefix inside path itself is honoured.
      return FileReferenceResolver.ResolveOrCreateReference(path, this.Project?.FileName, (string) null, new Func<string, IFileStore>(this.FindFileStore));
    }

    public IFileReference CreateEntry(string pathOnly, string fileName)
    {
      return FileReferenceResolver.ResolveOrCreateReference(fileName, this.Project?.FileName, pathOnly, new Func<string, IFileStore>(this.FindFileStore));
    }

    public IEnumerable<IFileReference> GetAllReferences(
      string pattern,
      bool includeChildDirectories)
    {
      return FileReferenceResolver.ResolveReferences(pattern, this.Project?.FileName, includeChildDirectories, new Func<string, IFileStore>(this.FindFileStore));
    }

    public IFileReference GetReference(string pathOnly)
    {
      string projectFileName = this.Project?.FileName;
      // Example: folder "C:\Run" and name "model.x" give "C:\Run\model.x", whose directory becomes
      // the base for relative paths.
      if (this.ReplicationContext != null)
        projectFileName = System.IO.Path.Combine(this.ReplicationContext.ProjectFolder, this.ReplicationContext.ProjectName);
      return FileReferenceResolver.ResolveReference(pathOnly, projectFileName, (string) null, new Func<string, IFileStore>(this.FindFileStore));
    }

    public IFileReference GetReference(string pathOnly, string fileName)
    {
      string projectFileName = this.Project?.FileName;
      if (this.ReplicationContext != null)
        projectFileName = System.IO.Path.Combine(this.ReplicationContext.ProjectFolder, this.ReplicationContext.ProjectName);
      return FileReferenceResolver.ResolveReference(fileName, projectFileName, pathOnly, new Func<string, IFileStore>(this.FindFileStore));
    }

    private IFileStore FindFileStore(string name)
    {
      // A configured connection with either reserved name takes precedence over the built-in
      // import and export folders.
      FileConnectionItem item = this.Definition().GetCollectionHelper().FirstOrDefault<FileConnectionItem>((Func<FileConnectionItem, bool>) (x => StringExtensions.IsSameIgnoreCaseAlt(x.Name, name)));
      if (item == null && StringExtensions.IsSameIgnoreCaseAlt(name, "ImportScriptDataFolder"))
        item = this.GetOrCreateImportFolder();
      else if (item == null && StringExtensions.IsSameIgnoreCaseAlt(name, "ExportScriptDataFolder"))
        item = this.GetOrCreateExportFolder();
      // Returns null when nothing matches; the resolver then throws for the bracketed name.
      return item?.CreateConnector();
    }

    public FileConnectionItem GetOrCreateImportFolder()
    {
      // The item is built once and later calls return the same item, so the first call fixes the
      // folder path.
      if (this.importFolder == null)
      {
        this.importFolder = new FileConnectionItem(LocalFileStoreDefinition.LocalFileStoreId, this.Definition(), this.Definition().Context);
        this.importFolder.Name = "ImportScriptDataFolder";
        // A path passed to the constructor wins over the definition's own folder.
        if (this.importFolderPath == null)
          this.importFolderPath = this.Definition().GetFolder();
        this.importFolder.GetPropertyValues().GetValues()["Folder"] = (object) this.importFolderPath;
      }
      return this.importFolder;
    }

    public FileConnectionItem GetOrCreateExportFolder()
    {
      if (this.exportFolder == null)
      {
        this.exportFolder = new FileConnectionItem(LocalFileStoreDefinition.LocalFileStoreId, this.Definition(), this.Definition().Context);
        this.exportFolder.Name = "ExportScriptDataFolder";
        if (this.exportFolderPath == null)
          this.exportFolderPath = this.Definition().GetExportFolder();
        this.exportFolder.GetPropertyValues().GetValues()["Folder"] = (object) this.exportFolderPath;
      }
      return this.exportFolder;
    }
  }
}
