using System;
using System.IO;
using Xunit;

namespace Tests.Engine
{
    // A local file store keeps every location and path inside its folder, so a location that is
    // still rooted after its slashes are trimmed neither reads nor lists files elsewhere on disk.
    public class LocalFileStoreTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "LocalFileStore-" + Guid.NewGuid().ToString("N"));
        private readonly string outside = Path.Combine(Path.GetTempPath(), "LocalFileStoreOutside-" + Guid.NewGuid().ToString("N"));

        public LocalFileStoreTests()
        {
            Directory.CreateDirectory(folder);
            Directory.CreateDirectory(outside);
            File.WriteAllText(Path.Combine(outside, "secret.txt"), "secret");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
            Directory.Delete(outside, true);
        }

        [Fact]
        public void RootedLocationIsRejected()
        {
            var store = new Recording.LocalFileStoreInstance(folder);
            // "/\" is trimmed to "/" only, which leaves the location rooted.
            string location = "/\\" + outside;
            Assert.Throws<InvalidOperationException>(() => store.OpenRead("secret.txt", location).Dispose());
            Assert.Throws<InvalidOperationException>(() => store.GetPathsForLocation(location, false));
        }
    }
}
