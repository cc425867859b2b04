/*
 * Tracks the temporary export folders made under the parent's Python environment during one export
 * pass. Each CreateExportFolder call makes a new folder, and the folders last until Dispose
 * disposes all of them.
 */
using System;
using System.Collections.Generic;
using Localization;

namespace Xml
{
    class ExportSession : IDisposable
    {
        public ExportSession(Storage.ObjectDefinition parent)
        {
            _temporaryFiles = new List<TempDirectory>();
            _parent = parent;
        }

        internal string CreateExportFolder()
        {
            TempDirectory folder = new TempDirectory(_parent.GetPythonVenv(), "Exports");
            _temporaryFiles.Add(folder);
            return folder.GetFolderPath();
        }

        public void Dispose()
        {
            foreach (TempDirectory folder in _temporaryFiles)
                folder.Dispose();
        }

        private readonly List<TempDirectory> _temporaryFiles;
        private readonly Storage.ObjectDefinition _parent;
    }
}
