namespace Storage
{
    /// <summary>
    /// Folders of the model on disk: scripts read their data from, and exports write to, the
    /// folder of the project file.
    /// </summary>
    internal partial class ObjectDefinition
    {
        /// <summary>
        /// The folder of the project file holding this model; null while the project has not
        /// been saved or the model belongs to no project.
        /// </summary>
        public string GetFolder()
        {
            string fileName = Coordinator?.Project?.FileName;
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            try
            {
                return System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(fileName));
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The folder exported tables and export scripts write to when the caller names none: the
        /// project folder.
        /// </summary>
        public string GetExportFolder()
        {
            return GetFolder();
        }

        /// <summary>
        /// The folder of the model's Python scripts (one file per scripted object, see
        /// ScriptFilePaths), made when first asked for.
        /// </summary>
        public string GetScriptDirectory()
        {
            return DelegateCache.Instance.GetPythonScriptsResolver(Context).GetPath();
        }
    }
}
