/*
 * Scans add-in folders for DLLs, creates every concrete type in them that is assignable to T, and
 * records each instance with an enabled flag for subclasses to expose. The constructor drives the
 * whole load. For each existing path it reads the folder's own DLLs and, in each immediate
 * subfolder, only the DLL named after that subfolder. Each file passes a permission check first.
 * The flag from that check is carried into LoadAssembly and, when still undecided, is filled in
 * from the file's signature. Exceptions while loading types from a file are logged through the
 * optional sink rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GalteZa.Extensions;
using GalteZa;
namespace AddInLoading
{

    internal abstract class AddInLoaderBase<T>
    {
        /// <summary>
        /// Filled during base construction, so it already holds every scanned add-in when a derived
        /// constructor body runs; order follows the order the directory listings return.
        /// </summary>
        protected List<LoadedAddIn<T>> loadedItems = new List<LoadedAddIn<T>>();

        /// <summary>
        /// Paths that do not exist are skipped silently. Example: for path P with subfolder P\Grid,
        /// every DLL directly in P is tried, but in P\Grid only Grid.dll; deeper folders are not
        /// searched.
        /// </summary>
        protected AddInLoaderBase(string[] paths, Scheduling.ILogSink reporter, Constraints.ServiceContainer globalSettings)
        {
            foreach (string directoryPath in paths)
            {
                if (Directory.Exists(directoryPath))
                {
                    LoadFromDirectory(directoryPath, null, reporter, globalSettings);
                    foreach (string directory in Directory.GetDirectories(directoryPath))
                        LoadFromDirectory(directory, Path.GetFileName(directory), reporter, globalSettings);
                }
            }
        }

        private void LoadFromDirectory(string directoryPath, string expectedfileName, Scheduling.ILogSink reporter, Constraints.ServiceContainer globalSettings)
        {
            foreach (string file in Directory.GetFiles(directoryPath))
            {
                // A null expected name means the folder's own level, where any DLL qualifies;
                // otherwise the file name without extension must equal the subfolder name under
                // invariant-culture, case-insensitive comparison.
                if (expectedfileName == null || string.Compare(Path.GetFileNameWithoutExtension(file), expectedfileName, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(Path.GetExtension(file), ".dll"))
                        LoadAssembly(file, reporter, globalSettings);
                }
            }
        }

        private void LoadAssembly(string assemblyFilePath, Scheduling.ILogSink reporter, Constraints.ServiceContainer globalSettings)
        {
            // Null means CheckPermission allowed the load without deciding on signing; the
            // signature is then checked lazily below.
            bool? hasPermission;
            hasPermission = new bool?();
            if (CheckPermission(assemblyFilePath, reporter, globalSettings, out hasPermission))
            {
                try
                {
                    // A null result ends processing of this file with no further logging here.
                    Tuple<System.Reflection.Assembly, Type[]> types = Dorvetec.AssemblyLoadCache.GetAssemblyAndTypesFromFile(assemblyFilePath, reporter);
                    if (types == null)
                        return;
                    System.Reflection.Assembly assembly = types.Item1;
                    foreach (Type type in types.Item2)
                    {
                        // Abstract types and types not assignable to T are ignored; passing true
                        // to CreateInstance also accepts non-public parameterless constructors.
                        if (typeof(T).IsAssignableFrom(type) && !type.IsAbstract)
                        {
                            T instance = (T)Activator.CreateInstance(type, true);
                            // Computed at most once per file, and only when a matching type
                            // exists; a licensed but unsigned assembly still loads, with its
                            // entries disabled.
                            if (!hasPermission.HasValue)
                                hasPermission = new bool?(Dorvetec.AssemblyLoadCache.IsSignedFile(assemblyFilePath, reporter));
                            loadedItems.Add(new LoadedAddIn<T>(instance, hasPermission.HasValue && hasPermission.Value));
                            Xml.AssemblyTracker.Track(assembly);
                            reporter?.LogMessage(string.Format("Loaded type '{0}' from '{1}'", type.Name, assemblyFilePath));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including a throwing add-in constructor, abandons the rest of
                    // this file's types, but entries already added from it stay in the list.
                    reporter?.LogMessage(string.Format("Exception in loading types from '{0}', message: '{1}'", assemblyFilePath, ex.Message));
                    // When the message contains this code, an extra hint about files blocked by
                    // Windows is logged.
                    if (ex.Message != null && ex.Message.Contains("0x80131515"))
                        reporter?.LogMessage(string.Format("Loading '{0}' may have failed because the DLL was copied from another computer and has been blocked by Windows. To unblock it, copy the file to a user writable directory, right click on it and select Properties, on the General tab, click Unblock, then click OK, and then copy it back to your UserExtensions folder if necessary. See http://www.sevenforums.com/tutorials/124367-open-file-security-warning-unblock-file.html for more information.", assemblyFilePath));
                }
            }
        }

        /// <summary>
        /// Returns whether loading may proceed: true for a licence edition with the flag left null,
        /// true for a signed file with the flag true, otherwise false with the flag false and a log
        /// entry.
        /// </summary>
        private bool CheckPermission(string assemblyFilePath, Scheduling.ILogSink reporter, Constraints.ServiceContainer globalSettings, out bool? hasPermission)
        {
            hasPermission = new bool?();
            if (Schedules.LicenseManager.Create(globalSettings).HasEditionOrNotNone())
                return true;
            if (Dorvetec.AssemblyLoadCache.IsSignedFile(assemblyFilePath, reporter))
            {
                hasPermission = new bool?(true);
                return true;
            }
            hasPermission = new bool?(false);
            reporter?.LogMessage(string.Format("Did not have Dorvetec permission to load '{0}'", assemblyFilePath));
            return false;
        }
    }
}
