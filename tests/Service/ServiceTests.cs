using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using RunPelmeTor;
using Xunit;

namespace Tests.Service
{
    // The service as Mono's service host drives it: OnStart, the event file's watcher, OnStop.
    // Opening a project needs a licence, and the licence stand-in always refuses.
    [Collection("Service")]
    public class ServiceTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "RunPelmeTor-" + Guid.NewGuid().ToString("N"));
        private readonly HostedService service = new HostedService();

        /// <summary>
        /// The subclass only exposes the protected OnStart and OnStop.
        /// </summary>
        private class HostedService : Program
        {
            public void Start() => OnStart(new string[0]);
            public void Stop() => OnStop();
        }

        public ServiceTests()
        {
            Directory.CreateDirectory(folder);
            var settings = RunPelmeTor.Properties.Settings.Default;
            settings["DorvetecModel"] = Path.Combine(folder, "Model.spfx");
            settings["EventFile"] = Path.Combine(folder, "Events.csv");
            settings["StatusFile"] = Path.Combine(folder, "Status.txt");
            settings["ExportScheduleFile"] = Path.Combine(folder, "Schedule.xml");
            settings["DeleteStatusBeforeEachRun"] = false;
        }

        public void Dispose()
        {
            // The service is stopped before its folder goes, and Stop must cope with a service
            // some tests never started.
            service.Stop();
            service.Dispose();
            Directory.Delete(folder, true);
        }

        private string[] Status() => File.Exists(Path.Combine(folder, "Status.txt")) ? File.ReadAllLines(Path.Combine(folder, "Status.txt")) : new string[0];

        private void WaitFor(Func<bool> condition)
        {
            // This waits at most 100 × 50 ms = 5 s and never fails by itself; the assert that
            // follows reports a timeout.
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(50);
        }

        [Fact]
        public void StartLogsAMissingProject()
        {
            service.Start();

            // Only the end of the single status line is fixed, since text comes before the dash.
            Assert.EndsWith("-Project Not Found : " + Path.Combine(folder, "Model.spfx"), Status().Single());
        }

        [Fact]
        public void StartStopsAtTheLicenceCheck()
        {
            // An empty file passes the existence check, so start goes on to the licence check.
            File.WriteAllText(Path.Combine(folder, "Model.spfx"), "");

            service.Start();

            Assert.EndsWith("-A valid license for Dorvetec to open files under the API was not found.", Status().Single());
        }

        [Fact]
        public void DroppedEventFileIsReadAndDeleted()
        {
            service.Start();
            // The event file is written after Start so the watcher sees it appear.
            File.WriteAllText(Path.Combine(folder, "Events.csv"), "Object,Start,End,Description\nServer1,2024-03-01 08:00,2024-03-01 10:00,Repair\n");

            WaitFor(() => !File.Exists(Path.Combine(folder, "Events.csv")));

            Assert.False(File.Exists(Path.Combine(folder, "Events.csv")));
            // Start logs the missing project, so more than one line means the event file was
            // handled as well.
            WaitFor(() => Status().Length > 1);
            Assert.True(Status().Length > 1);
        }

        // A row with more values than the header has columns can't be read: the file stays for
        // the next try, and no run starts on an empty table.
        [Fact]
        public void UnreadableEventFileIsKeptAndLogged()
        {
            service.Start();
            // "Repair, urgent" splits at its comma into a fifth value under four header columns.
            File.WriteAllText(Path.Combine(folder, "Events.csv"), "Object,Start,End,Description\nServer1,2024-03-01 08:00,2024-03-01 10:00,Repair, urgent\n");

            WaitFor(() => Status().Any(l => l.Contains("-Exception Reading Event File ")));

            Assert.Contains(Status(), l => l.Contains("-Exception Reading Event File "));
            Assert.True(File.Exists(Path.Combine(folder, "Events.csv")));
        }

        [Theory]
        [InlineData("\n")]
        [InlineData("")]
        public void CsvRowsBecomeATableUnderTheHeader(string end)
        {
            string csv = Path.Combine(folder, "rows.csv");
            // A final newline, or its absence, must not add or lose a row.
            File.WriteAllText(csv, "Object,Start,End,Description\nServer1,2024-03-01 08:00,2024-03-01 10:00,Repair\nServer2,2024-03-02 08:00,2024-03-02 09:00,Clean" + end);

            var table = Program.ReadCsvFileIntoDataTable(csv);

            Assert.Equal(new[] { "Object", "Start", "End", "Description" }, table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("Server2", table.Rows[1][0]);
        }

        [Fact]
        public void InstallerInstallsTheServiceUnderLocalSystem()
        {
            var installer = new ProjectInstaller();

            Assert.Equal(ServiceAccount.LocalSystem, installer.Installers.OfType<ServiceProcessInstaller>().Single().Account);
            Assert.Equal("RunPelmeTor", installer.Installers.OfType<ServiceInstaller>().Single().ServiceName);
        }
    }
}
