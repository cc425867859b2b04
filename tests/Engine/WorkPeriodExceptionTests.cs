using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using GalteZa;
using Xunit;

namespace Tests.Engine
{
    // Job 2 of the service behind the licence check, on a project read from its file: a dropped
    // event file's rows are imported as work period exceptions of the objects named in the
    // Resources table, then the plan and the risk analysis run and the schedule is exported.
    [Collection("Service")]
    public class WorkPeriodExceptionTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "Job2-" + Guid.NewGuid().ToString("N"));
        private readonly Constraints.ServiceContainer services = new Constraints.ServiceContainer();
        private static readonly DateTime Start = new DateTime(2024, 3, 1, 8, 0, 0);

        public WorkPeriodExceptionTests()
        {
            Directory.CreateDirectory(folder);
            Definitions.SingletonStepDefinition<Steps.DelayStepDefinition>.LoadStepList(services);
        }

        public void Dispose() => Directory.Delete(folder, true);

        // Machines Lathe, Mill and Saw on a work schedule that is on all day, logging their usage;
        // the Resources table lists Lathe and Mill. At run start the model seizes all three, holds
        // them for an hour and releases them.
        private Visuals.ModelDocument BuildProject()
        {
            var document = new Visuals.ModelDocument(services);
            var definition = new Textures.FixedObjectDefinition("Model", null, null, services);
            definition.Coordinator = new App.Experiments.ModelSession(definition, services);
            definition.Coordinator.EnsureRunnableInstance();
            document.AddModel(definition.Coordinator);
            definition.Coordinator.GetRunSettings().StartTime = Start;
            Calendars.DayPattern2 day = definition.getExperimentSetup().GetDays().AddNew();
            Calendars.WorkPeriod allDay = day.WorkPeriods.AddNew();
            allDay.EndOffset = TimeSpan.Zero;
            allDay.Value = "1";
            Experimentation.WorkSchedule schedule = definition.getExperimentSetup().GetSchedules().AddNew();
            for (int i = 0; i < schedule.Days; i++)
                schedule.DayPatterns[i] = new Schedules.DayPatternReference(definition, day);
            // A class derived from the built-in Fixed one has resource logic (the root class has none).
            var machine = new Textures.FixedObjectDefinition("Machine", null, null, services);
            IModel model = ((IDravoTra)document).Models[0];
            string[] machines = { "Lathe", "Mill", "Saw" };
            for (int i = 0; i < machines.Length; i++)
            {
                definition.AddFacilityElement(machine, Dorvetec.DorvetecEnums.ElementScope.Public, Schedules.LocationData.Origin, null);
                IIntelligentObject resource = model.Facility.IntelligentObjects[i];
                resource.ObjectName = machines[i];
                resource.Properties["CapacityType"].Value = "WorkSchedule";
                resource.Properties["InitialWorkSchedule"].Value = schedule.Name;
                resource.Properties["LogResourceUsage"].Value = "True";
            }
            var table = (Tables.BoundTable)model.Tables.Create("Resources");
            table.GetModel().AddProperty(new ModelElements.ObjectReferenceProperty("ResourceName"));
            foreach (string name in new[] { "Lathe", "Mill" })
                table.Rows.Create().Properties["ResourceName"].Value = name;

            Definitions.ProcessElement process = definition.ReplaceProcess(definition.GetInterfaceProcess(Dorvetec.Containers.ObjectInterfaceProcess.OnRunInitialized));
            Tables.ModelStep seize = process.AddElementOfType<App.Reservations.SeizeStep>("Seize1");
            Tables.ModelStep delay = process.AddElementOfType<Steps.DelayStepDefinition>("Delay1");
            Tables.ModelStep release = process.AddElementOfType<Steps.ReleaseStep>("Release1");
            foreach (string name in new[] { "Mill", "Lathe", "Saw" })
            {
                ((IRepeatingProperty)((IPropertyObject)seize).Properties["ResourceSeizes"]).Rows.Create().Properties["ResourceName"].Value = name;
                ((IRepeatingProperty)((IPropertyObject)release).Properties["ResourceReleases"]).Rows.Create().Properties["ResourceName"].Value = name;
            }
            ((IPropertyObject)delay).Properties["DelayTime"].Value = "1";
            process.ConnectStepExit(seize, process.GetBeginStep(), Dorvetec.Containers.StepExitType.Main);
            process.ConnectStepExit(delay, seize, Dorvetec.Containers.StepExitType.Main);
            process.ConnectStepExit(release, delay, Dorvetec.Containers.StepExitType.Main);
            return document;
        }

        // Saves the project as SaveProject does and reads it back as LoadProject does, behind
        // their licence checks.
        private IDravoTra SaveAndRead(App.Experiments.ProjectInfo project)
        {
            string file = Path.Combine(folder, "Model.spfx");
            var registry = App.Experiments.ContainerFormatRegistry.GetDefaultRegistry();
            using (var stream = Steps2.FileStreamOpener.CreateForWrite(file, null))
            {
                project.FileName = file;
                Assert.Empty(project.Write(stream, registry.GetFactoryForFileName(file), null, null, App.Experiments.ProjectInfo.SaveMode.Default, null, true, false, null, Xml.ItemsDocumentWriter.ItemFlags.None).Warnings);
            }
            var read = new Visuals.ModelDocument(services);
            using (var stream = Steps2.FileStreamOpener.OpenForRead(file))
            {
                var result = read.Read(stream, registry.GetFactoryForFileName(file), null, null, false, false, true, (GalteZa.Extensions.ModelAddInEnvironment)2);
                Assert.True(result.IsSuccess());
                Assert.Empty(result.Warnings.Concat(result.Errors));
            }
            read.FileName = file;
            return read;
        }

        private static readonly Type Service = typeof(RunPelmeTor.Program);

        private static void SetField(string name, object value) =>
            Service.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);

        [Fact]
        public void DroppedEventFileOnAReadProjectImportsDowntimeRunsThePlanAndExportsTheSchedule()
        {
            IDravoTra project = SaveAndRead(BuildProject());
            var settings = RunPelmeTor.Properties.Settings.Default;
            string events = Path.Combine(folder, "Events.csv");
            string export = Path.Combine(folder, "Schedule.xml");
            object[] kept = { settings["ExportScheduleFile"], settings["StatusFile"], settings["SaveProject"], settings["DeleteStatusBeforeEachRun"] };
            try
            {
                settings["ExportScheduleFile"] = export;
                settings["StatusFile"] = Path.Combine(folder, "Status.txt");
                settings["SaveProject"] = false;
                settings["DeleteStatusBeforeEachRun"] = false;
                SetField("_dravoTra", project);
                SetField("_eventPathAndFile", events);
                File.WriteAllText(events, "Object,Start,End,Description\nLathe,2024-03-01 08:00,2024-03-01 10:00,Repair\nMill,2024-03-01 08:00,2024-03-01 09:00,Clean\nSaw,2024-03-01 08:00,2024-03-01 12:00,Blade\nDrill,2024-03-01 08:00,2024-03-01 09:00,Oil\n");

                Service.GetMethod("runScheduleExportResultsAndSaveProject", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

                Assert.False(File.Exists(events));
                IIntelligentObject lathe = project.Models["Model"].Facility.IntelligentObjects["Lathe"];
                IRow stored = Assert.Single(((IRepeatingProperty)lathe.Properties["WorkPeriodExceptions"]).Rows);
                Assert.Equal(Start, Convert.ToDateTime(stored.Properties[0].Value));
                Assert.Equal(Start.AddHours(2), Convert.ToDateTime(stored.Properties[1].Value));
                Assert.Equal("Repair", stored.Properties[5].Value);
                // Saw is not in the Resources table: its downtime is not imported.
                Assert.Empty(((IRepeatingProperty)project.Models["Model"].Facility.IntelligentObjects["Saw"].Properties["WorkPeriodExceptions"]).Rows);

                var exported = new DataSet();
                exported.ReadXml(export);
                var usage = exported.Tables["ResourceUsageLog"].Rows.Cast<DataRow>().ToDictionary(r => (string)r["ResourceName"], r => (string)r["StartTime"] + " " + (string)r["EndTime"]);
                Assert.Equal("2024-03-01T09:00:00 2024-03-01T11:00:00", usage["Mill"]);
                Assert.Equal("2024-03-01T10:00:00 2024-03-01T11:00:00", usage["Lathe"]);
                Assert.Equal("2024-03-01T08:00:00 2024-03-01T11:00:00", usage["Saw"]);
            }
            finally
            {
                settings["ExportScheduleFile"] = kept[0];
                settings["StatusFile"] = kept[1];
                settings["SaveProject"] = kept[2];
                settings["DeleteStatusBeforeEachRun"] = kept[3];
            }
        }

        [Fact]
        public void TheRiskAnalysisNeedsAPlanFirst()
        {
            IModel model = ((IDravoTra)BuildProject()).Models[0];

            Assert.Throws<InvalidOperationException>(() => model.Plan.RunRiskAnalysis());
        }
    }
}
