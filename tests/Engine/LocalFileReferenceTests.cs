using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests.Engine
{
    // Local file references found or created for a saved project keep paths relative to the
    // project folder and open the files in it, or in the fully qualified folder given.
    public class LocalFileReferenceTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "LocalFileReference-" + Guid.NewGuid().ToString("N"));
        private readonly string projectFile;

        public LocalFileReferenceTests()
        {
            projectFile = Path.Combine(folder, "Project", "Model.proj");
            Directory.CreateDirectory(Path.Combine(folder, "Project", "Data"));
            Directory.CreateDirectory(Path.Combine(folder, "Other"));
            Directory.CreateDirectory(Path.Combine(folder, "ProjectOld"));
            File.WriteAllText(Path.Combine(folder, "Project", "Data", "a.csv"), "a");
            File.WriteAllText(Path.Combine(folder, "Project", "Data", "b.csv"), "b");
            File.WriteAllText(Path.Combine(folder, "Other", "c.csv"), "c");
            File.WriteAllText(Path.Combine(folder, "ProjectOld", "d.csv"), "d");
        }

        public void Dispose() => Directory.Delete(folder, true);

        private static string Read(object reference)
        {
            using (var reader = new StreamReader(((Constraints.LocalFileReference)reference).OpenRead()))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void FilesInsideProjectFolderOpen()
        {
            var found = Constraints.LocalFileReference.FindFiles("Data", projectFile, false).OrderBy(r => ((Constraints.LocalFileReference)r).Name).ToList();
            Assert.Equal(new[] { "a", "b" }, found.Select(Read));
            Assert.Equal("b", Read(Constraints.LocalFileReference.CreateInDirectory("Data", "b.csv", projectFile)));
        }

        [Fact]
        public void FilesOutsideProjectFolderOpen()
        {
            // "ProjectOld" begins with the project folder's name but lies outside it; "Other" is
            // given as a fully qualified folder.
            var found = Constraints.LocalFileReference.FindFiles(Path.Combine(folder, "ProjectOld"), projectFile, false);
            Assert.Equal(new[] { "d" }, found.Select(Read));
            Assert.Equal("c", Read(Constraints.LocalFileReference.CreateInDirectory(Path.Combine(folder, "Other"), "c.csv", projectFile)));
        }
    }
}
