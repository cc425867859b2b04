namespace Experimentation
{
    using System.IO;
    using Support;

    /// <summary>
    /// A named working folder (for example "PythonScripts") under a base directory; with no base
    /// directory it lies in the engine's default temp folder. The folder is created the first
    /// time its path is asked for.
    /// </summary>
    internal sealed class DirectoryResolver
    {
        private readonly TempFolder root;
        private readonly string name;

        private DirectoryResolver(string name, TempFolder root)
        {
            this.name = name;
            this.root = root;
        }

        public static DirectoryResolver Create(string name, string baseDirectory)
        {
            return new DirectoryResolver(name, baseDirectory != null ? TempFolder.Create(baseDirectory) : TempFolder.Default);
        }

        public string GetPath()
        {
            return root.CreateSubdirectory(name);
        }
    }
}
