using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Constraints;
using Experimentation;
using Storage;
using Xml;

namespace App.Experiments
{
    /// <summary>
    /// A project: the model sessions saved together in one file, and the settings the project
    /// keeps for them. Read and Write drive the container formats: the main stream holds a
    /// "Project" element with the models, and the CommonItems written by ItemsDocumentWriter that
    /// XmlReadContext reads back first.
    /// </summary>
    internal class ProjectInfo : GalteZa.IDravoTra, GalteZa.IModels, GalteZa.INamedDorvetecCollection<GalteZa.IModel>, GalteZa.IDorvetecCollection<GalteZa.IModel>, IEnumerable<GalteZa.IModel>, System.Collections.IEnumerable, IDisposable
    {
        #region Nested types

        /// <summary>
        /// Project-wide update scope for bulk table changes (imports): while a scope is open the
        /// project's change notification is held, and raised once when the outermost scope closes
        /// if anything changed meanwhile. Scopes nest.
        /// </summary>
        public sealed class TableSession
        {
            private readonly ProjectInfo project;
            private int updateDepth;
            private bool changedWhileUpdating;

            internal TableSession(ProjectInfo project)
            {
                this.project = project;
            }

            public bool IsUpdating => updateDepth > 0;

            public IDisposable BeginUpdate()
            {
                updateDepth++;
                return new UpdateScope(this);
            }

            /// <summary>
            /// Records a change raised while updating; false (nothing held) when no scope is open.
            /// </summary>
            internal bool HoldChange()
            {
                if (updateDepth == 0)
                {
                    return false;
                }
                changedWhileUpdating = true;
                return true;
            }

            private void EndUpdate()
            {
                if (updateDepth == 0)
                {
                    return;
                }
                updateDepth--;
                if (updateDepth == 0 && changedWhileUpdating)
                {
                    changedWhileUpdating = false;
                    project.RaiseModified();
                }
            }

            private sealed class UpdateScope : IDisposable
            {
                private TableSession session;

                public UpdateScope(TableSession session)
                {
                    this.session = session;
                }

                public void Dispose()
                {
                    session?.EndUpdate();
                    session = null;
                }
            }
        }

        [Flags]
        public enum BootstrapFlags
        {
            None = 0,
            /// <summary>
            /// Content inherited from the base definition is not copied, as when the model was
            /// read from a file that already holds it.
            /// </summary>
            SkipInheritedContent = 1,
        }

        public enum SaveMode
        {
            /// <summary>
            /// The project takes the written file as its own and is no longer modified.
            /// </summary>
            Default = 0,
            /// <summary>
            /// A copy is written; the modified state of the project is kept.
            /// </summary>
            Copy = 1,
        }

        public enum SaveContent
        {
            Full = 0,
            /// <summary>
            /// Models and settings only; the run logs are left out.
            /// </summary>
            WithoutResults = 1,
        }

        public delegate void ExperimentWriteDelegate(Experiment2 experiment, XmlWriter writer, ItemsDocumentWriter documentWriter);

        public delegate bool ExperimentReadDelegate(Experiment2 experiment, XmlReader reader, XmlReadContext context);

        /// <summary>
        /// Outcome of a read: it succeeds when the document was read and at least one model came
        /// out of it. Errors that did not stop the read are listed along with the warnings.
        /// </summary>
        public class DocumentReadResult
        {
            private readonly bool succeeded;
            private readonly List<string> warnings;
            private readonly List<string> errors;

            public DocumentReadResult(bool succeeded, IEnumerable<string> warnings, IEnumerable<string> errors)
            {
                this.succeeded = succeeded;
                this.warnings = new List<string>(warnings ?? Enumerable.Empty<string>());
                this.errors = new List<string>(errors ?? Enumerable.Empty<string>());
            }

            public bool IsSuccess()
            {
                return succeeded;
            }

            public IEnumerable<string> Warnings => warnings;

            public IEnumerable<string> Errors => errors;
        }

        /// <summary>
        /// Outcome of a write; the warnings are the notes the writers left, such as files that
        /// could not be embedded.
        /// </summary>
        public class DocumentWriteResult
        {
            private readonly List<string> warnings;

            public DocumentWriteResult(IEnumerable<string> warnings)
            {
                this.warnings = new List<string>(warnings ?? Enumerable.Empty<string>());
            }

            public IEnumerable<string> Warnings => warnings;
        }

        /// <summary>
        /// Keeps the caller's stream open when a container disposes what it was given.
        /// </summary>
        private sealed class NonClosingStream : Stream
        {
            private readonly Stream inner;

            public NonClosingStream(Stream inner)
            {
                this.inner = inner;
            }

            public override bool CanRead => inner.CanRead;
            public override bool CanSeek => inner.CanSeek;
            public override bool CanWrite => inner.CanWrite;
            public override long Length => inner.Length;

            public override long Position
            {
                get { return inner.Position; }
                set { inner.Position = value; }
            }

            public override void Flush()
            {
                inner.Flush();
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return inner.Read(buffer, offset, count);
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                return inner.Seek(offset, origin);
            }

            public override void SetLength(long value)
            {
                inner.SetLength(value);
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                inner.Write(buffer, offset, count);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    inner.Flush();
                }
            }
        }

        #endregion

        #region Constants

        public const string ProjectElementName = "Project";
        public const string ModelsElementName = "Models";
        public const string ModelElementName = "Model";
        public const string SettingsElementName = "ProjectSettings";
        public const string CurrentSizeIndexStateName = "CurrentSizeIndexState";
        public const string CustomStateName = "CustomState";
        private const int DefaultUsageLogRowLimit = 1000000;
        private const int DefaultOutputTableRowLimit = 1000000;

        #endregion

        #region Fields

        private readonly ServiceContainer services;
        private readonly List<ModelSession> sessions = new List<ModelSession>();
        private string name;
        private string fileName;
        private Guid projectId = Guid.NewGuid();
        private bool elementsLoaded = true;
        private bool readOnly;
        private bool modified;
        private bool disposed;
        private bool flaggedContent;
        private int usageLogRowLimit = DefaultUsageLogRowLimit;
        private bool warnOnUsageLogLimit = true;
        private bool logUsages = true;
        private bool logResourceStates = true;
        private bool logPeriodicStatistics = true;
        private bool limitOutputTableRows = true;
        private int outputTableRowLimit = DefaultOutputTableRowLimit;
        private TableSession tableSession;
        private global::Nodes.EntityDefinition defaultEntityDefinition;
        private Action<ProjectInfo> projectChanged;
        private Action<ModelSession> modelChanged;
        private Action<ModelSession, string> modelRenamed;
        private Action<ModelSession> runStarted;
        private Action<ModelSession> modelAdded;
        private Action<ModelSession> modelRemoved;
        private EventHandler<global::Localization.RunStartedEventArgs2> runStartedEvent;
        private int runCount;
        private global::Constraints.AddInDataCache addInDataCache;
        private global::Schedules.SearchResultSet searchResults;
        private global::Recording.LibraryCollection objectLibrary;
        private readonly List<global::PeriodicStatistics.ILibraryInfo> registeredLibraries = new List<global::PeriodicStatistics.ILibraryInfo>();
        private bool refreshingModelLimits;
        private global::Expressions2.LicenseDocument licenseDocument;

        #endregion

        #region Constructors

        public ProjectInfo(ServiceContainer services)
        {
            this.services = services;
        }

        /// <summary>
        /// A new, empty project of the same kind, for the same services.
        /// </summary>
        public virtual ProjectInfo CreateNew(ServiceContainer services)
        {
            return new ProjectInfo(services);
        }

        #endregion

        #region Properties

        public ServiceContainer GetServices()
        {
            return services;
        }

        /// <summary>
        /// The name given, or else the file name without its extension.
        /// </summary>
        public string Name
        {
            get
            {
                if (!string.IsNullOrEmpty(name))
                {
                    return name;
                }
                return string.IsNullOrEmpty(fileName) ? string.Empty : Path.GetFileNameWithoutExtension(fileName);
            }
            set { name = value; }
        }

        /// <summary>
        /// Full path of the file the project was read from or last saved to; relative file
        /// references of the models resolve against its folder.
        /// </summary>
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        public Guid? GetProjectId()
        {
            return projectId;
        }

        public List<ModelSession> Sessions => sessions;

        public int GetModelCount()
        {
            return sessions.Count;
        }

        public ModelSession GetModel(int index)
        {
            return sessions[index];
        }

        /// <summary>
        /// Model names are matched without regard to case; null when no model has the name.
        /// </summary>
        public ModelSession GetModel(string modelName)
        {
            if (modelName == null)
            {
                return null;
            }
            return sessions.FirstOrDefault(session => session.GetObjectDefinition() != null && string.Equals(session.GetObjectDefinition().Name, modelName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// False for a project read without its elements; such a project can be saved, but not
        /// run.
        /// </summary>
        public bool AreElementsLoaded()
        {
            return elementsLoaded;
        }

        public bool IsReadOnly()
        {
            return readOnly;
        }

        public void SetReadOnly(bool value)
        {
            readOnly = value;
        }

        /// <summary>
        /// A project can be saved when it is not read-only, has not been disposed, holds at least
        /// one model, and no model is in the middle of a run.
        /// </summary>
        public bool CanSave()
        {
            if (disposed || readOnly || sessions.Count == 0)
            {
                return false;
            }
            return !sessions.Any(session => session.HasActiveRun());
        }

        public bool IsModified()
        {
            return modified;
        }

        public int UsageLogRowLimit()
        {
            return usageLogRowLimit;
        }

        public void SetUsageLogRowLimit(int value)
        {
            usageLogRowLimit = value;
        }

        public bool WarnOnUsageLogLimit()
        {
            return warnOnUsageLogLimit;
        }

        /// <summary>
        /// True when output tables stop taking rows at <see cref="OutputTableRowLimit"/> during a run.
        /// </summary>
        public bool LimitsOutputTableRows()
        {
            return limitOutputTableRows;
        }

        public void SetLimitsOutputTableRows(bool value)
        {
            limitOutputTableRows = value;
        }

        /// <summary>
        /// The most rows a run adds to one output table while <see cref="LimitsOutputTableRows"/> holds.
        /// </summary>
        public int OutputTableRowLimit()
        {
            return outputTableRowLimit;
        }

        public void SetOutputTableRowLimit(int value)
        {
            outputTableRowLimit = value;
        }

        /// <summary>
        /// The project's table update scope (see <see cref="TableSession"/>), made when first asked for.
        /// </summary>
        public TableSession GetTableSession()
        {
            return tableSession ??= new TableSession(this);
        }

        public bool LogUsages()
        {
            return logUsages;
        }

        public bool LogResourceStates()
        {
            return logResourceStates;
        }

        public bool LogPeriodicStatistics()
        {
            return logPeriodicStatistics;
        }

        /// <summary>
        /// True when the models stay within the limits of the current licence.
        /// </summary>
        public bool IsWithinRuntimeLimits()
        {
            string error;
            return !global::Properties.ModelLimitMonitor.ValidateModelLimits(this, out error);
        }

        /// <summary>
        /// The licence the project's models are checked against (that of the project's services).
        /// </summary>
        public global::Schedules.LicenseManager GetLicenseManager()
        {
            return global::Schedules.LicenseManager.Create(services);
        }

        /// <summary>
        /// The licence information the project was last saved under (its DocumentInfo element);
        /// for a project not read from a file that carries one, that of the current licence.
        /// </summary>
        public global::Expressions2.LicenseDocument GetLicenseDocument()
        {
            return licenseDocument ??= new global::Expressions2.LicenseDocument(services);
        }

        /// <summary>
        /// The edition the project was saved under.
        /// </summary>
        public global::Expressions2.SourceKind GetDocumentEdition()
        {
            return (global::Expressions2.SourceKind)GetLicenseDocument().LicenseCodeValue();
        }

        /// <summary>
        /// True when the project was saved under the internal edition.
        /// </summary>
        public bool IsInternalDocument()
        {
            return GetDocumentEdition() == global::Expressions2.SourceKind.Kind6;
        }

        /// <summary>
        /// True when the project was saved under a paid edition and a licence is present now; such
        /// a project keeps its logs and runtime limits under the editions that lack them. Without a
        /// licence (edition unknown) this is always false.
        /// </summary>
        public bool IsSavedUnderPaidLicense()
        {
            return GetLicenseManager().HasAnyEdition() && global::Schedules.LicenseManager.IsPaidSource(GetDocumentEdition());
        }

        /// <summary>
        /// A model's limit counts changed: the limit monitors of the project's other models are
        /// refreshed with the same computation context, since some limits (the number of
        /// definitions) hold for the whole project. Refreshes made meanwhile do not spread again.
        /// </summary>
        public void RefreshModelLimits(ObjectDefinition changed, global::Properties.ModelLimitMonitor.ComputationContext context)
        {
            if (refreshingModelLimits)
            {
                return;
            }
            refreshingModelLimits = true;
            try
            {
                foreach (ModelSession session in sessions.ToArray())
                {
                    ObjectDefinition definition = session.GetObjectDefinition();
                    if (definition != null && definition != changed)
                    {
                        definition.ApplyPropertyChange(context);
                    }
                }
            }
            finally
            {
                refreshingModelLimits = false;
            }
        }

        #endregion

        #region Events

        public void AddProjectChangedHandler(Action<ProjectInfo> handler)
        {
            projectChanged += handler;
        }

        public void RemoveProjectChangedHandler(Action<ProjectInfo> handler)
        {
            projectChanged -= handler;
        }

        public void AddModelChangedHandler(Action<ModelSession> handler)
        {
            modelChanged += handler;
        }

        public void AddModelRenamedHandler(Action<ModelSession, string> handler)
        {
            modelRenamed += handler;
        }

        public void AddRunStartedHandler(Action<ModelSession> handler)
        {
            runStarted += handler;
        }

        public void RemoveModelRenamedHandler(Action<ModelSession, string> handler)
        {
            modelRenamed -= handler;
        }

        public void AddModelAddedHandler(Action<ModelSession> handler)
        {
            modelAdded += handler;
        }

        public void RemoveModelAddedHandler(Action<ModelSession> handler)
        {
            modelAdded -= handler;
        }

        public void AddModelRemovedHandler(Action<ModelSession> handler)
        {
            modelRemoved += handler;
        }

        public void RemoveModelRemovedHandler(Action<ModelSession> handler)
        {
            modelRemoved -= handler;
        }

        /// <summary>
        /// Told of each run started on a model of the project, with the run's number in the
        /// project (counted from 1).
        /// </summary>
        public void AddRunStartedHandler(EventHandler<global::Localization.RunStartedEventArgs2> handler)
        {
            runStartedEvent += handler;
        }

        public void RemoveRunStartedHandler(EventHandler<global::Localization.RunStartedEventArgs2> handler)
        {
            runStartedEvent -= handler;
        }

        /// <summary>
        /// Marks the project modified and tells the project listeners.
        /// </summary>
        public void RaiseModified()
        {
            modified = true;
            if (tableSession != null && tableSession.HoldChange())
            {
                return;
            }
            projectChanged?.Invoke(this);
        }

        internal void RaiseModelChanged(ModelSession session)
        {
            modified = true;
            modelChanged?.Invoke(session);
        }

        internal void RaiseModelRenamed(ModelSession session, string oldName)
        {
            modified = true;
            modelRenamed?.Invoke(session, oldName);
        }

        internal void RaiseRunStarted(ModelSession session)
        {
            runStarted?.Invoke(session);
            runCount++;
            runStartedEvent?.Invoke(this, new global::Localization.RunStartedEventArgs2(session, runCount));
        }

        /// <summary>
        /// A message for the user that does not interrupt; the base project only traces it. A
        /// null message withdraws the one last given for the source.
        /// </summary>
        public virtual void PassivelyNotify(object source, string message, bool isError, Action<object> whenClicked = null)
        {
            if (message == null)
            {
                return;
            }
            if (isError)
            {
                System.Diagnostics.Trace.TraceError(message);
            }
            else
            {
                System.Diagnostics.Trace.TraceWarning(message);
            }
        }

        /// <summary>
        /// Asks the host to open a link; the base project has no host and opens nothing, but
        /// traces the request.
        /// </summary>
        public virtual void OpenLink(string link)
        {
            System.Diagnostics.Trace.TraceInformation("Link requested: " + link);
        }

        /// <summary>
        /// One of the project's libraries changed, so the project is modified.
        /// </summary>
        protected void OnLibraryChanged()
        {
            RaiseModified();
        }

        #endregion

        #region Models

        /// <summary>
        /// Joins a model session to this project. Derived projects add what the model needs from
        /// them, such as content inherited from its base definition.
        /// </summary>
        protected virtual void BootstrapModel(ModelSession session, BootstrapFlags flags)
        {
            if (session.Project != this)
            {
                session.Project = this;
            }
            if (!sessions.Contains(session))
            {
                sessions.Add(session);
            }
        }

        /// <summary>
        /// Sets up the definition that entities of the project's models default to; it is done
        /// once per project.
        /// </summary>
        protected virtual void SetupDefaultEntityDefinition(global::Nodes.EntityDefinition eD)
        {
            defaultEntityDefinition = eD;
        }

        public global::Nodes.EntityDefinition GetDefaultEntityDefinition()
        {
            if (defaultEntityDefinition == null)
            {
                SetupDefaultEntityDefinition(global::Nodes.EntityDefinition.GetOrAddDefinition(services));
            }
            return defaultEntityDefinition;
        }

        public void AddModel(ModelSession session)
        {
            BootstrapModel(session, BootstrapFlags.None);
            modelAdded?.Invoke(session);
            RaiseModelChanged(session);
        }

        public bool RemoveModel(ModelSession session)
        {
            if (!sessions.Remove(session))
            {
                return false;
            }
            modelRemoved?.Invoke(session);
            RaiseModelChanged(session);
            return true;
        }

        /// <summary>
        /// The data add-ins keep for the project while it is open (shared by all its models);
        /// made on first use and released with the project.
        /// </summary>
        public global::Constraints.AddInDataCache GetAddInDataCache()
        {
            if (addInDataCache == null)
            {
                addInDataCache = new global::Constraints.AddInDataCache();
            }
            return addInDataCache;
        }

        /// <summary>
        /// The libraries of object definitions the project's models can use: the project's own
        /// models first, then the library files loaded into it. Made on first use.
        /// </summary>
        public global::Recording.LibraryCollection GetObjectLibrary()
        {
            if (objectLibrary == null)
            {
                objectLibrary = new global::Recording.LibraryCollection(this);
            }
            return objectLibrary;
        }

        /// <summary>
        /// Registers a library added to the project's collection once it has finished loading:
        /// its definitions are from then on among those the models resolve by id. Unless
        /// suppressed (a library listed in the project file being reopened), the project is marked
        /// modified and its listeners told, since the library list is saved with the project.
        /// </summary>
        public async System.Threading.Tasks.Task RegisterLibraryAsync(global::PeriodicStatistics.ILibraryInfo library, bool suppressNotification)
        {
            if (library == null)
            {
                return;
            }
            System.Threading.Tasks.Task loadTask = library.LoadTask;
            if (loadTask != null)
            {
                await loadTask.ConfigureAwait(false);
            }
            lock (registeredLibraries)
            {
                if (disposed || registeredLibraries.Contains(library.OriginalLibrary))
                {
                    return;
                }
                registeredLibraries.Add(library.OriginalLibrary);
            }
            if (!suppressNotification)
            {
                RaiseModified();
            }
        }

        /// <summary>
        /// Whether the library has been registered with the project (it finished loading).
        /// </summary>
        public bool IsLibraryRegistered(global::PeriodicStatistics.ILibraryInfo library)
        {
            if (library == null)
            {
                return false;
            }
            lock (registeredLibraries)
            {
                return registeredLibraries.Contains(library.OriginalLibrary);
            }
        }

        /// <summary>
        /// The project's icon: that of the first of its models that has one, or null.
        /// </summary>
        public System.Drawing.Image GetIcon()
        {
            foreach (ModelSession session in sessions)
            {
                System.Drawing.Image icon = session.Icon;
                if (icon != null)
                {
                    return icon;
                }
            }
            return null;
        }

        /// <summary>
        /// The searchable names and descriptions of the items of the project's models; made on
        /// first use.
        /// </summary>
        public global::Schedules.SearchResultSet GetSearchResults()
        {
            if (searchResults == null)
            {
                searchResults = new global::Schedules.SearchResultSet();
            }
            return searchResults;
        }

        #endregion

        #region GalteZa.IDravoTra

        GalteZa.IModels GalteZa.IDravoTra.Models => this;

        int GalteZa.IDorvetecCollection<GalteZa.IModel>.Count => sessions.Count;

        GalteZa.IModel GalteZa.IDorvetecCollection<GalteZa.IModel>.this[int index]
        {
            get
            {
                if (index < 0 || index >= sessions.Count)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                return sessions[index].GetObjectDefinition();
            }
        }

        GalteZa.IModel GalteZa.INamedDorvetecCollection<GalteZa.IModel>.this[string name]
        {
            get
            {
                if (name == null)
                {
                    throw new ArgumentNullException("name");
                }
                if (name.Length == 0)
                {
                    throw new ArgumentException(NameValidator.EmptyNameMessage, "name");
                }
                return GetModel(name)?.GetObjectDefinition();
            }
        }

        IEnumerator<GalteZa.IModel> IEnumerable<GalteZa.IModel>.GetEnumerator()
        {
            foreach (ModelSession session in sessions.ToArray())
            {
                if (session.GetObjectDefinition() != null)
                {
                    yield return session.GetObjectDefinition();
                }
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<GalteZa.IModel>)this).GetEnumerator();
        }

        #endregion

        #region Reading

        public virtual XmlReadContext CreateReadingContext()
        {
            return new XmlReadContext(services);
        }

        /// <summary>
        /// Reads a project file, choosing the container format from its extension.
        /// </summary>
        public virtual DocumentReadResult ReadFromXml(string fileName)
        {
            Steps2.IContainerFactory factory = ContainerFormatRegistry.GetDefaultRegistry().GetFactoryForFileName(fileName);
            if (factory == null)
            {
                throw new ArgumentException("Unknown file type", fileName);
            }
            using (Stream fileStream = Steps2.FileStreamOpener.OpenForRead(fileName))
            {
                DocumentReadResult result = Read(fileStream, factory, Path.GetDirectoryName(fileName), null, false, false, false, default(GalteZa.Extensions.ModelAddInEnvironment));
                if (result.IsSuccess())
                {
                    FileName = fileName;
                }
                return result;
            }
        }

        /// <summary>
        /// Reads the project from a stream in the container format of the factory.
        /// </summary>
        /// <param name="stream">The stream of the whole file; it is read to its end.</param>
        /// <param name="factory">Opens the container the stream holds.</param>
        /// <param name="folderPath">Folder of the file, when known, for files stored beside it.</param>
        /// <param name="readExperiment">Reads what experiments hold beyond their own content.</param>
        /// <param name="asImport">Read as an import into an existing project rather than a load.</param>
        /// <param name="skipResults">Leave the run logs of the models unread.</param>
        /// <param name="loadElements">Build the runnable elements of the models, so they can run.</param>
        /// <param name="modelAddInEnvironment">The environment the models' add-ins load for.</param>
        public DocumentReadResult Read(Stream stream, Steps2.IContainerFactory factory, string folderPath, ExperimentReadDelegate readExperiment, bool asImport, bool skipResults, bool loadElements, GalteZa.Extensions.ModelAddInEnvironment modelAddInEnvironment)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            if (factory == null)
            {
                throw new ArgumentNullException("factory");
            }
            XmlReadContext readingContext = CreateReadingContext();
            readingContext.SetProject(this);
            if (asImport)
            {
                readingContext.SetImportMode(XmlReadContext.ImportMode.Import);
            }
            int modelsBefore = sessions.Count;
            UseFolder(factory, folderPath);
            using (Steps2.IContainer container = factory.OpenContainerForRead(stream))
            {
                readingContext.AttachStore(container.StreamStore);
                byte[] document;
                using (Stream mainStream = container.OpenMainStream())
                {
                    if (mainStream == null)
                    {
                        readingContext.AddError(string.Format(global::Localization.ResourceStrings.ErrorCannotFindFileToOpenForLoad(), ProjectElementName));
                        return new DocumentReadResult(false, readingContext.Warnings, readingContext.Errors);
                    }
                    // The document is read twice, so it is kept in memory whatever the stream.
                    using (MemoryStream buffer = new MemoryStream())
                    {
                        mainStream.CopyTo(buffer);
                        document = buffer.ToArray();
                    }
                }
                ReadDocument(document, readingContext, readExperiment, skipResults);
            }
            bool succeeded = sessions.Count > modelsBefore;
            if (!succeeded)
            {
                readingContext.AddError(string.Format(CultureInfo.InvariantCulture, "The file holds no model that could be read."));
            }
            else
            {
                elementsLoaded = loadElements;
                if (loadElements)
                {
                    // A project read to run needs the definitions of the library files it lists.
                    // (Libraries themselves are read without their elements, so their own lists
                    // stay references and no library loads another.)
                    objectLibrary?.LoadReferencedLibraries(!string.IsNullOrEmpty(folderPath) ? folderPath : (string.IsNullOrEmpty(fileName) ? null : Path.GetDirectoryName(fileName)));
                    for (int i = modelsBefore; i < sessions.Count; i++)
                    {
                        sessions[i].EnsureRunnableInstance();
                    }
                }
                flaggedContent |= readingContext.HasFlaggedContent();
                FinishedReading(readingContext, modelAddInEnvironment);
                modified = asImport;
            }
            return new DocumentReadResult(succeeded, readingContext.Warnings, readingContext.Errors);
        }

        /// <summary>
        /// Reads a project written by Save; the stream is opened once per pass.
        /// </summary>
        public DocumentReadResult Load(Func<Stream> openStream, bool loadElements, string folderPath, GalteZa.Extensions.ModelAddInEnvironment modelAddInEnvironment)
        {
            using (Stream stream = openStream())
            {
                return Read(stream, new XmlPackageFactory(), folderPath, null, false, false, loadElements, modelAddInEnvironment);
            }
        }

        private void ReadDocument(byte[] document, XmlReadContext readingContext, ExperimentReadDelegate readExperiment, bool skipResults)
        {
            using (XmlReader xmlReader = XmlReader.Create(new MemoryStream(document, false), XmlSettings.ReaderSettings))
            {
                xmlReader.MoveToContent();
                readingContext.Prepare(xmlReader);
            }
            using (XmlReader xmlReader = XmlReader.Create(new MemoryStream(document, false), XmlSettings.ReaderSettings))
            {
                xmlReader.MoveToContent();
                XmlFormatter.ReadSimpleElement(xmlReader, ProjectElementName, reader => XmlFormatter.ReadBoolAttribute(reader, "Name", (string value) => name = value), reader =>
                {
                    if (XmlFormatter.ReadSimpleElement(reader, ModelsElementName, null, modelReader => ReadModel(modelReader, readingContext, readExperiment, skipResults)))
                    {
                        return true;
                    }
                    if (readingContext.TryReadItem(reader))
                    {
                        return true;
                    }
                    return ReadBodyFromXml(reader, readingContext);
                });
            }
            readingContext.ResolvePendingLinkReferences();
            readingContext.RunPostReadActions();
            readingContext.ResolvePendingErrors();
        }

        private void ReadProjectSettings(XmlReader reader)
        {
            XmlFormatter.ReadBoolAttribute(reader, "Id", (Guid value) => projectId = value);
            XmlFormatter.ReadBoolAttribute(reader, "UsageLogRowLimit", (int value) => usageLogRowLimit = value);
            XmlFormatter.ReadBoolAttribute(reader, "WarnOnUsageLogLimit", (bool value) => warnOnUsageLogLimit = value);
            XmlFormatter.ReadBoolAttribute(reader, "LogUsages", (bool value) => logUsages = value);
            XmlFormatter.ReadBoolAttribute(reader, "LogResourceStates", (bool value) => logResourceStates = value);
            XmlFormatter.ReadBoolAttribute(reader, "LogPeriodicStatistics", (bool value) => logPeriodicStatistics = value);
            XmlFormatter.ReadBoolAttribute(reader, "LimitOutputTableRows", (bool value) => limitOutputTableRows = value);
            XmlFormatter.ReadBoolAttribute(reader, "OutputTableRowLimit", (int value) => outputTableRowLimit = value);
        }

        /// <summary>
        /// A Model element holds the model's definition first; reading it creates the session,
        /// which then reads the rest of the element.
        /// </summary>
        private bool ReadModel(XmlReader reader, XmlReadContext readingContext, ExperimentReadDelegate readExperiment, bool skipResults)
        {
            ModelSession session = null;
            return XmlFormatter.ReadSimpleElement(reader, ModelElementName, null, body =>
            {
                if (body.NodeType != XmlNodeType.Element)
                {
                    return false;
                }
                if (session == null)
                {
                    ObjectDefinition definition = ObjectDefinition.CreateFromXml(body, readingContext, this, ObjectDefinition.LoadMode.Exact);
                    if (definition == null)
                    {
                        return false;
                    }
                    session = definition.Coordinator;
                    BootstrapModel(session, BootstrapFlags.SkipInheritedContent);
                    return true;
                }
                return session.ReadBodyXml(body, readingContext, readExperiment, skipResults);
            });
        }

        /// <summary>
        /// Elements of the project body after the models: the project settings and the list of
        /// library files here, and the libraries of derived projects.
        /// </summary>
        protected virtual bool ReadBodyFromXml(XmlReader xmlReader, XmlReadContext readingContext)
        {
            if (XmlFormatter.ReadSimpleElement(xmlReader, SettingsElementName, ReadProjectSettings, null))
            {
                return true;
            }
            if (GetObjectLibrary().ReadLibrariesXml(xmlReader, readingContext))
            {
                return true;
            }
            return ReadLicenseDocument(xmlReader, readingContext);
        }

        /// <summary>
        /// Reads the DocumentInfo element; a document whose signature fails is dropped with a
        /// warning, so the project counts as saved under the current licence.
        /// </summary>
        private bool ReadLicenseDocument(XmlReader xmlReader, XmlReadContext readingContext)
        {
            if (!xmlReader.IsStartElement("DocumentInfo"))
            {
                return false;
            }
            global::Expressions2.LicenseDocument document = new global::Expressions2.LicenseDocument(services);
            try
            {
                if (document.ReadXml(xmlReader, CommentEmbedder.EmbedCheckResult.Unmarked))
                {
                    licenseDocument = document;
                }
            }
            catch (global::Localization.WarningException ex)
            {
                licenseDocument = null;
                readingContext.AddWarning(ex.Message, null);
            }
            return true;
        }

        /// <summary>
        /// Runs once the whole document is read: the models' add-ins load for the environment,
        /// and what they report joins the read warnings.
        /// </summary>
        public virtual void FinishedReading(XmlReadContext readingContext, GalteZa.Extensions.ModelAddInEnvironment modelAddInEnvironment)
        {
            foreach (ModelSession session in sessions)
            {
                session.SetAddInEnvironment(modelAddInEnvironment, readingContext);
            }
        }

        /// <summary>
        /// Checks the marker a licensed build embeds at the end of a fragment it writes: 0 when
        /// the marker matches the content, otherwise the CommentEmbedder result that applies.
        /// </summary>
        public static int CheckContentMarker(Stream stream, ServiceContainer services)
        {
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true))
            {
                return (int)CommentEmbedder.ReadMarker(reader, services);
            }
        }

        /// <summary>
        /// True when the last read met fragments without the marker of a licensed build.
        /// </summary>
        public bool HasFlaggedContent()
        {
            return flaggedContent;
        }

        /// <summary>
        /// A single-stream XML package keeps the files it cannot hold beside the project, in the
        /// given folder.
        /// </summary>
        private static void UseFolder(Steps2.IContainerFactory factory, string folderPath)
        {
            XmlPackageFactory packageFactory = factory as XmlPackageFactory;
            if (packageFactory != null && !string.IsNullOrEmpty(folderPath))
            {
                packageFactory.SetContainerPath(folderPath);
            }
        }

        #endregion

        #region Writing

        protected virtual ItemsDocumentWriter CreateWritingContext(ItemsDocumentWriter.ItemFlags context = ItemsDocumentWriter.ItemFlags.None)
        {
            return new ItemsDocumentWriter(context);
        }

        /// <summary>
        /// Writes the project to a stream in the container format of the factory.
        /// </summary>
        /// <param name="stream">The stream the file is written to.</param>
        /// <param name="factory">Creates the container the stream will hold.</param>
        /// <param name="folderPath">Folder the file goes to, when known; becomes the project folder.</param>
        /// <param name="progress">Told the name of each model as it is written.</param>
        /// <param name="mode">Whether the project takes the file as its own.</param>
        /// <param name="models">The models to write; null writes all of them.</param>
        /// <param name="signWhenPreferred">Sign the container when its format prefers it.</param>
        /// <param name="keepStreamOpen">Leave the stream open after writing.</param>
        /// <param name="writeExperiment">Writes what experiments hold beyond their own content.</param>
        /// <param name="flags">Options of the document writer.</param>
        public DocumentWriteResult Write(Stream stream, Steps2.IContainerFactory factory, string folderPath, Action<string> progress, SaveMode mode, IEnumerable<ModelSession> models, bool signWhenPreferred, bool keepStreamOpen, ExperimentWriteDelegate writeExperiment, ItemsDocumentWriter.ItemFlags flags)
        {
            return WriteCore(stream, factory, folderPath, progress, mode, models, signWhenPreferred, keepStreamOpen, writeExperiment, CreateWritingContext(flags), SaveContent.Full);
        }

        /// <summary>
        /// Writes the project as one XML package, as used for copies handed to other processes.
        /// </summary>
        public void Save(Stream stream, SaveContent content, Func<ItemsDocumentWriter.ItemFlags, ItemsDocumentWriter> createWriter)
        {
            ItemsDocumentWriter writer = createWriter != null ? createWriter(ItemsDocumentWriter.ItemFlags.None) : CreateWritingContext();
            WriteCore(stream, new XmlPackageFactory(), null, null, SaveMode.Copy, null, false, true, null, writer, content);
        }

        private DocumentWriteResult WriteCore(Stream stream, Steps2.IContainerFactory factory, string folderPath, Action<string> progress, SaveMode mode, IEnumerable<ModelSession> models, bool signWhenPreferred, bool keepStreamOpen, ExperimentWriteDelegate writeExperiment, ItemsDocumentWriter writingContext, SaveContent content)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            if (factory == null)
            {
                throw new ArgumentNullException("factory");
            }
            UseFolder(factory, folderPath);
            Stream target = keepStreamOpen ? new NonClosingStream(stream) : stream;
            Steps2.ContainerSigning signing = signWhenPreferred && factory.SigningPreferred ? Steps2.ContainerSigning.Signed : Steps2.ContainerSigning.Unsigned;
            List<ModelSession> toWrite = (models ?? sessions).ToList();
            using (Steps2.IContainer container = factory.OpenContainerForWrite(target, signing))
            {
                writingContext.Archive = container.StreamStore;
                using (Stream mainStream = container.OpenMainStream())
                {
                    using (StreamWriter textWriter = new StreamWriter(mainStream, new UTF8Encoding(false)))
                    {
                        using (XmlWriter xmlWriter = XmlWriter.Create(textWriter, XmlSettings.WriterSettings))
                        {
                            xmlWriter.WriteStartDocument();
                            xmlWriter.WriteStartElement(ProjectElementName);
                            writingContext.WriteFileVersion(xmlWriter);
                            XmlFormatter.WriteAttributeIfNotEmpty(xmlWriter, "Name", name);
                            xmlWriter.WriteStartElement(ModelsElementName);
                            foreach (ModelSession session in toWrite)
                            {
                                progress?.Invoke(session.GetObjectDefinition()?.Name);
                                xmlWriter.WriteStartElement(ModelElementName);
                                session.WriteXml(xmlWriter, writingContext, writeExperiment, content == SaveContent.Full);
                                xmlWriter.WriteEndElement();
                            }
                            xmlWriter.WriteEndElement();
                            WriteBodyToXml(xmlWriter, writingContext);
                            // CommonItems go last: they hold what the models registered while
                            // they were written.
                            writingContext.WriteXml(xmlWriter);
                            xmlWriter.WriteEndElement();
                            xmlWriter.WriteEndDocument();
                        }
                    }
                }
            }
            if (!keepStreamOpen)
            {
                stream.Close();
            }
            if (mode == SaveMode.Default)
            {
                modified = false;
            }
            return new DocumentWriteResult(writingContext.Notes);
        }

        private void WriteProjectSettings(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(SettingsElementName);
            XmlFormatter.WriteGuidAttribute(xmlWriter, "Id", projectId);
            XmlFormatter.WriteIntAttributeIfChanged(xmlWriter, "UsageLogRowLimit", usageLogRowLimit, DefaultUsageLogRowLimit);
            if (!warnOnUsageLogLimit)
            {
                XmlFormatter.WriteBoolAttribute(xmlWriter, "WarnOnUsageLogLimit", warnOnUsageLogLimit);
            }
            if (!logUsages)
            {
                XmlFormatter.WriteBoolAttribute(xmlWriter, "LogUsages", logUsages);
            }
            if (!logResourceStates)
            {
                XmlFormatter.WriteBoolAttribute(xmlWriter, "LogResourceStates", logResourceStates);
            }
            if (!logPeriodicStatistics)
            {
                XmlFormatter.WriteBoolAttribute(xmlWriter, "LogPeriodicStatistics", logPeriodicStatistics);
            }
            if (!limitOutputTableRows)
            {
                XmlFormatter.WriteBoolAttribute(xmlWriter, "LimitOutputTableRows", limitOutputTableRows);
            }
            XmlFormatter.WriteIntAttributeIfChanged(xmlWriter, "OutputTableRowLimit", outputTableRowLimit, DefaultOutputTableRowLimit);
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Elements written after the models: the project settings and the list of library files
        /// here, and the libraries of derived projects.
        /// </summary>
        protected virtual void WriteBodyToXml(XmlWriter xmlWriter, ItemsDocumentWriter writingContext)
        {
            WriteProjectSettings(xmlWriter);
            objectLibrary?.WriteLibrariesXml(xmlWriter, writingContext);
            // The saved document keeps the licence the project was saved under where the current
            // edition allows it (LicenseDocument.CloneLicenseInfo), otherwise the current one.
            GetLicenseManager().CloneRequest(licenseDocument).WriteXml(xmlWriter);
        }

        #endregion

        #region IDisposable

        public virtual void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            foreach (ModelSession session in sessions.ToArray())
            {
                session.Dispose();
            }
            sessions.Clear();
            addInDataCache?.Dispose();
            addInDataCache = null;
            objectLibrary?.Dispose();
            objectLibrary = null;
        }

        #endregion
    }
}
