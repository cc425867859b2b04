/*
 * Exposes static project load, save, licence query, extension-path and shutdown calls through
 * DravoTraFactory, which forwards each one to a single ProjectFactoryService that is created once
 * per process. That service owns a shared service container, the licence state, a flag set by
 * shutdown and a flag for extensions loaded on demand. Loading checks the arguments and the
 * licence, registers extensions once, opens the file, picks a reader from the file name and
 * gathers the reader's warnings and errors. Saving follows the same checks, then writes through
 * the project itself, and every failure reaches the caller as an InvalidOperationException.
 */
using System.Linq;

namespace GalteZa
{
    public class DravoTraFactory
    {
        /// <summary>
        /// Every public member goes through this accessor to the one static instance, so a Shutdown
        /// call disables the whole factory for the rest of the process.
        /// </summary>
        private static Licensing.ProjectFactoryService GetService()
        {
            return service;
        }

        [System.Obsolete("Use LoadProject(fileName, out warnings) instead to capture any load warnings when loading the file")]
        public static IDravoTra LoadProject(string fileName)
        {
            // Passes no warning list, so any warnings or errors the reader reports are dropped.
            return GetService().LoadProject3(fileName);
        }

        public static IDravoTra LoadProject(string fileName, out string[] warnings)
        {
            return GetService().LoadProject2(fileName, out warnings);
        }

        public static void SetExtensionsPath(string path)
        {
            GetService().SetExtensionsPath(path);
        }

        public static bool SaveProject(IDravoTra project, string fileName, out string[] warnings)
        {
            return GetService().SaveProject(project, fileName, out warnings);
        }

        public static bool IsLicensed
        {
            // Uses GetEdition rather than HasEdition, the check that loading relies on.
            get { return GetService().HasLicense(); }
        }

        public static void Shutdown()
        {
            GetService().Shutdown2();
        }

        /// <summary>
        /// Built during type initialization with initializeLicense at its default of true, so the
        /// licence is set before the first factory call returns.
        /// </summary>
        private static readonly Licensing.ProjectFactoryService service = new Licensing.ProjectFactoryService();
    }
}

namespace Licensing
{
    /// <summary>
    /// Enumerating an instance yields exactly two items: the shared container and a delegate that
    /// sets extensionsLoaded.
    /// </summary>
    internal class ProjectFactoryService : System.Collections.IEnumerable
    {
        /// <summary>
        /// Set once by Shutdown2 and never cleared; each public method except GetEnumerator checks
        /// it first.
        /// </summary>
        private bool isShutdown;
        /// <summary>
        /// Shared by the licence manager, step loading, extension registration and every document
        /// this service reads.
        /// </summary>
        private readonly Constraints.ServiceContainer services = new Constraints.ServiceContainer();
        private const string TestingPrefix = "__FOR_TESTING_548285__::";

        private string extensionsPath;

        /// <summary>
        /// Guarded by extensionsLock on write; once true, later calls to SetExtensionsPath no
        /// longer change which extensions are registered.
        /// </summary>
        private bool extensionsLoaded = false;
        private readonly object extensionsLock = new object();
        

        public ProjectFactoryService(bool initializeLicense = true)
        {
            
            // string.Compare with ignoreCase true returns a non-zero value for an unset variable,
            // so tracing is enabled only when the variable equals "true" in any letter case.
            var traceSetting = System.Environment.GetEnvironmentVariable("DORVETEC_TYPE_LOAD_DEBUG_TRACE");

            if (string.Compare(traceSetting, "true", true) == 0)
            {
                Xml.AssemblyTracker.SetTraceDiscovery(true);
            }


           

            // Both SqlClient provider names resolve to the same Microsoft.Data.SqlClient factory
            // instance.
            System.Data.Common.DbProviderFactories.RegisterFactory("System.Data.SqlClient", Microsoft.Data.SqlClient.SqlClientFactory.Instance);
            System.Data.Common.DbProviderFactories.RegisterFactory("Microsoft.Data.SqlClient", Microsoft.Data.SqlClient.SqlClientFactory.Instance);
            System.Data.Common.DbProviderFactories.RegisterFactory("System.Data.Odbc", System.Data.Odbc.OdbcFactory.Instance);



            if (initializeLicense)
            {
                // The licence source is tied to the file path of the running process's main
                // module.
                var licenseSource = new Support.LicenseSource("Dorvetec", null, null, null, null, null, System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                
                Schedules.LicenseManager.Create(services).SetLicense(licenseSource);
            }
        }

        public void Shutdown2()
        {
            // A second call throws, so shutdown runs only once per instance.
            ThrowIfShutdown();

            isShutdown = true;
            // ShutdownLicensing is called only when EnsureLicense returns a non-null object.
            Schedules.LicenseManager.Create(services).EnsureLicense()?.ShutdownLicensing();
        }

        private void ThrowIfShutdown()
        {
            if (isShutdown == true)
            {
                throw new System.InvalidOperationException(
                    "DravoTraFactory has already been shutdown due to a call to Shutdown()");
            }
        }

        [System.Obsolete("Use LoadProject(fileName, out warnings) instead to capture any load warnings when loading the file")]
        public GalteZa.IDravoTra LoadProject3(string fileName)
        {
            ThrowIfShutdown();

            return LoadProjectCore(fileName, null, false);
        }

        public bool HasLicense()
        {
            ThrowIfShutdown();

            return (Schedules.LicenseManager.Create(services).GetEdition() != Expressions2.SourceKind.Unknown);
        }

        public GalteZa.IDravoTra LoadProject2(string fileName, out string[] warnings)
        {
            ThrowIfShutdown();

            bool rethrowOriginal = false;

            // For example, the prefix followed by "model.ext" turns on rethrowOriginal and
            // continues with "model.ext" as the file name.
            if (fileName != null && fileName.StartsWith(TestingPrefix))
            {
                rethrowOriginal = true;
                fileName = fileName.Substring(TestingPrefix.Length);
            }

            var warningList = new System.Collections.Generic.List<string>();

            var project = LoadProjectCore(fileName, warningList, rethrowOriginal);

            // The array is always non-null, and it is empty when the reader reported nothing.
            warnings = warningList.ToArray();

            return project;
        }

        private GalteZa.IDravoTra LoadProjectCore(string fileName, System.Collections.Generic.List<string> warnings, bool rethrowOriginal)
        {
            if (fileName == null)
            {
                throw new System.ArgumentNullException("fileName");
            }

            if (fileName.Trim().Length == 0)
            {
                throw new System.ArgumentException("File name not provided", "fileName");
            }

            // The licence is checked before any step list, extension or file is touched.
            if (!Schedules.LicenseManager.Create(services).HasEdition())
            {
                throw new System.InvalidOperationException("A valid license for Dorvetec to open files under the API was not found.");
            }

            // Steps and extensions must be registered into services before the document reads the
            // stream.
            Definitions.SingletonStepDefinition<Steps.DelayStepDefinition>.LoadStepList(services);

            EnsureExtensionsLoaded();

            using (var stream = Steps2.FileStreamOpener.OpenForRead(fileName))
            {
                // The reader is picked from the file name, not from the stream's contents.
                var factory = App.Experiments.ContainerFormatRegistry.GetDefaultRegistry().GetFactoryForFileName(fileName);
                if (factory == null)
                {
                    throw new System.ArgumentException("Unknown file type", fileName);
                }

                var document = new Visuals.ModelDocument(services);

                try
                {
                    // Any exception thrown in this block is also handled by the catch below,
                    // including the "Unable to load file" exception.
                    var result = document.Read(stream, factory, null, null, false, false, true, GalteZa.Extensions.ModelAddInEnvironment.Simulator);

                    if (!result.IsSuccess())
                    {
                        throw new System.InvalidOperationException("Unable to load file");
                    }

                    if (result.Warnings != null && result.Warnings.Any())
                    {
                        if (warnings != null)
                        {
                            warnings.AddRange(result.Warnings);
                        }
                    }

                    // Reader errors from a successful read are appended after its warnings to the
                    // same list, so callers receive them as warnings.
                    if (result.Errors != null && result.Errors.Any())
                    {
                        if (warnings != null)
                        {
                            warnings.AddRange(result.Errors);
                        }
                    }


                }
                catch (System.Exception ex)
                {

                    if (rethrowOriginal)
                    {
                        throw;
                    }
                    else
                    {
                        // Only the message is kept; the original exception type and stack trace
                        // are lost.
                        throw new System.InvalidOperationException(ex.Message);
                    }
                }
                

                // Set only after a successful read; the stream is disposed once the document is
                // returned.
                document.FileName = fileName;

                return document;
            }
        }

        public void SetExtensionsPath(string path)
        {
            ThrowIfShutdown();

            // Not validated here; a null or empty value makes EnsureExtensionsLoaded use its
            // default folder.
            extensionsPath = path;
        }

        private void EnsureExtensionsLoaded()
        {
            // This unlocked check lets calls after the first load skip the lock.
            if (extensionsLoaded)
            {
                return;
            }

            lock (extensionsLock)
            {
                // Checked again inside the lock so two threads that both passed the first check do
                // not register extensions twice.
                if (extensionsLoaded)
                {
                    return;
                }

                string path = extensionsPath;

                // A null or empty path falls back to a "UserExtensions" folder beside the assembly
                // that defines DravoTraFactory.
                if (string.IsNullOrEmpty(path))
                {
                    path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(GalteZa.DravoTraFactory).Assembly.Location), "UserExtensions");
                }

                AddInLoading.AddInRegistrar.RegisterAll(new[] { path }, ExtensionTraceLogger.Instance, services, new Support.ExperimentationAddInDefinition(services));

                // Set only after RegisterAll returns, so if registration throws, the next load
                // tries again.
                extensionsLoaded = true;
            }
        }

        public bool SaveProject(GalteZa.IDravoTra project, string fileName, out string[] warnings)
        {
            ThrowIfShutdown();

            var warningList = new System.Collections.Generic.List<string>();

            SaveProjectCore(project, fileName, warningList);

            warnings = warningList.ToArray();

            // Returns true only when the write reported no warnings; failures throw instead of
            // returning false.
            return warningList.Count == 0;
        }

        private void SaveProjectCore(GalteZa.IDravoTra project, string fileName, System.Collections.Generic.List<string> warnings)
        {
            if (fileName == null)
            {
                throw new System.ArgumentNullException("fileName");
            }

            if (fileName.Trim().Length == 0)
            {
                throw new System.ArgumentException("File name not provided", "fileName");
            }

            // Saving checks the edition with GetEdition, unlike the HasEdition check used when
            // loading.
            if (Schedules.LicenseManager.Create(services).GetEdition() == Expressions2.SourceKind.Unknown)
            {
                throw new System.InvalidOperationException("A valid license for Dorvetec was not found.");
            }

            var projectInfo = project as App.Experiments.ProjectInfo;

            if (!projectInfo.CanSave())
            {
                throw new System.InvalidOperationException("The project cannot be saved in its current state.");
            }

            var factory = App.Experiments.ContainerFormatRegistry.GetDefaultRegistry().GetFactoryForFileName(fileName);
            if (factory == null)
            {
                throw new System.InvalidOperationException($"Cannot determine file type from extension for file name '{fileName}'");
            }

            try
            {
                using var stream = Steps2.FileStreamOpener.CreateForWrite(fileName, null);

                // Assigned before Write runs, so the project keeps the new name even if the write
                // then fails.
                projectInfo.FileName = fileName;


                var result = projectInfo.Write(stream, factory, null, null, App.Experiments.ProjectInfo.SaveMode.Default, null, true, false, null, Xml.ItemsDocumentWriter.ItemFlags.None);

                if (result.Warnings != null)
                {
                    warnings.AddRange(result.Warnings);
                }

                stream.Close();
            }
            catch (System.UnauthorizedAccessException ex)
            {
                throw new System.InvalidOperationException($"Unauthorized Access Exception while saving to location: '{fileName}'. Exception message: '{ex.Message}'");
            }
            catch (System.IO.IOException ex2)
            {
                throw new System.InvalidOperationException($"I/O Exception while saving to location: '{fileName}'. Exception message: '{ex2.Message}'");
            }
            catch (System.Exception ex3)
            {
                throw new System.InvalidOperationException($"There was an exception while attempting to save '{fileName}'. The file (if it exists), still holds its old contents. Exception message: '{ex3.Message}'");
            }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            yield return services;
            // Exposes the private setter as an Action<bool>, so any code that holds this object
            // can set extensionsLoaded from outside without the lock.
            yield return new System.Action<bool>(SetExtensionsLoaded);
        }

        private void SetExtensionsLoaded(bool loaded)
        {
            extensionsLoaded = loaded;
        }

        private class ExtensionTraceLogger : Experimentation.LoggerBase
        {
            /// <summary>
            /// One shared instance that extension registration uses for all of its messages.
            /// </summary>
            public static readonly ExtensionTraceLogger Instance = new ExtensionTraceLogger();

            private ExtensionTraceLogger()
            {
            }

            public override void LogMessage(string message)
            {
                // Sends each message to the configured System.Diagnostics trace listeners.
                System.Diagnostics.Trace.WriteLine(message);
            }
        }
    }
}
