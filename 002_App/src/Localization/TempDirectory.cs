/*
 * Creates a uniquely named folder under the virtual environment path and deletes it, with its
 * contents, when the object is disposed.
 */
using Xml;
using System;
using System.IO;

namespace Localization
{
    internal class TempDirectory : IDisposable
    {
        private readonly string folderPath;

        internal TempDirectory(PythonVenv venv, string subfolder)
        {
            // The path combines the given subfolder with a new GUID in hyphenated "D" form, so
            // each instance gets its own folder.
            string directory = venv.GetVenvPath(new string[] { subfolder, Guid.NewGuid().ToString("D") });
            Directory.CreateDirectory(directory);
            this.folderPath = directory;
        }

        internal string GetFolderPath() => this.folderPath;

        public void Dispose()
        {
            // Any failure to delete is swallowed, so Dispose never throws and a folder in use may
            // be left behind.
            try
            {
                Directory.Delete(this.GetFolderPath(), true);
            }
            catch
            {
            }
        }
    }
}
