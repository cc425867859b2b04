using System;
using System.IO;
using GalteZa;
using Xunit;

namespace Tests.Engine
{
    // The project API that the service calls. The licence library is a stand-in that always
    // refuses, so loading and saving stop at the licence check, after the argument checks.
    public class ProjectApiTests
    {
        [Fact]
        public void LoadAndSaveCheckArgumentsThenTheLicence()
        {
            // GetTempFileName creates an empty file, so the load gets past the path checks to the
            // licence.
            string file = Path.GetTempFileName();
            string[] warnings;
            try
            {
                Assert.False(DravoTraFactory.IsLicensed);
                Assert.Throws<ArgumentNullException>(() => DravoTraFactory.LoadProject(null, out warnings));
                Assert.Throws<ArgumentException>(() => DravoTraFactory.LoadProject("  ", out warnings));
                var load = Assert.Throws<InvalidOperationException>(() => DravoTraFactory.LoadProject(file, out warnings));
                Assert.Contains("valid license", load.Message);
                Assert.Throws<ArgumentNullException>(() => DravoTraFactory.SaveProject(null, null, out warnings));
                // A null project with a file name still reaches the licence check: only the file
                // name is checked before it.
                var save = Assert.Throws<InvalidOperationException>(() => DravoTraFactory.SaveProject(null, file, out warnings));
                Assert.Contains("valid license", save.Message);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AfterShutdownEveryCallThrows()
        {
            var service = new Licensing.ProjectFactoryService();
            string[] warnings;

            // After one shutdown every call throws, a second Shutdown2 included.
            service.Shutdown2();

            Assert.Throws<InvalidOperationException>(() => service.HasLicense());
            Assert.Throws<InvalidOperationException>(() => service.SetExtensionsPath("x"));
            Assert.Throws<InvalidOperationException>(() => service.LoadProject2("x.spfx", out warnings));
            Assert.Throws<InvalidOperationException>(() => service.SaveProject(null, "x.spfx", out warnings));
            Assert.Throws<InvalidOperationException>(() => service.Shutdown2());
        }
    }
}
