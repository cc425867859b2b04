using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using GalteZa;
using Xunit;

namespace Tests.Engine
{
    // Job 2 of the service behind the licence check: the downtime rows are imported as work period
    // exceptions of the objects named in the Resources table, then the plan and the risk analysis
    // run. The model is built in code the way loading a project builds it.
    [Collection("Service")]
    public class WorkPeriodExceptionTests
    {
        private static IModel BuildModel(string resourceName)
        {
            var services = new Constraints.ServiceContainer();
            Definitions.SingletonStepDefinition<Steps.DelayStepDefinition>.LoadStepList(services);
            var document = new Visuals.ModelDocument(services);
            var definition = new Textures.FixedObjectDefinition("Model", null, null, services);
            definition.Coordinator = new App.Experiments.ModelSession(definition, services);
            definition.Coordinator.EnsureRunnableInstance();
            document.AddModel(definition.Coordinator);
            // A class derived from the built-in Fixed one has resource logic (the root class has none).
            var machine = new Textures.FixedObjectDefinition("Machine", null, null, services);
            definition.AddFacilityElement(machine, Dorvetec.DorvetecEnums.ElementScope.Public, Schedules.LocationData.Origin, null);
            IModel model = ((IDravoTra)document).Models[0];
            model.Facility.IntelligentObjects[0].ObjectName = resourceName;
            var table = (Tables.BoundTable)model.Tables.Create("Resources");
            table.GetModel().AddProperty(new ModelElements.ObjectReferenceProperty("ResourceName"));
            table.Rows.Create().Properties["ResourceName"].Value = resourceName;
            return model;
        }

        // Calls a private static method of the service's Program.
        private static object Service(string method, params object[] arguments) =>
            typeof(RunPelmeTor.Program).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, arguments);

        [Fact]
        public void DowntimeRowsReplaceTheResourcesWorkPeriodExceptionsAndThePlanRuns()
        {
            IModel model = BuildModel("Lathe");
            var start = new DateTime(2024, 3, 1, 8, 0, 0);
            var end = new DateTime(2024, 3, 1, 12, 30, 0);

            // The service's own import, with the table as ReadCsvFileIntoDataTable returns it.
            var downtime = new DataTable();
            foreach (string column in new[] { "Object", "Start", "End", "Description" })
                downtime.Columns.Add(column);
            downtime.Rows.Add("Lathe", "2024-03-01 08:00", "2024-03-01 12:30", "Maintenance");
            // A stale exception row, which the import clears.
            IIntelligentObject resource = model.Facility.IntelligentObjects["Lathe"];
            ((IRepeatingProperty)resource.Properties["WorkPeriodExceptions"]).Rows.Create();
            Assert.Equal(1, Service("importDowntime", model, downtime));

            Tables.RepeatGroup group = ((App.Collections.FacilityObjectAdapter)resource).GetTarget().GetWorkPeriodExceptionsProperty();
            IRow stored = Assert.Single(((IRepeatingProperty)group).Rows);
            Assert.Equal(start, Convert.ToDateTime(stored.Properties[0].Value));
            Assert.Equal(end, Convert.ToDateTime(stored.Properties[1].Value));
            Assert.Equal("Closed", stored.Properties[2].Value);
            Assert.Equal("Maintenance", stored.Properties[5].Value);

            // The plan starts inside the downtime; the resource follows a work schedule that is on
            // all day, so its capacity comes from the schedule and the exceptions.
            var definition = (Storage.ObjectDefinition)model;
            definition.Coordinator.GetRunSettings().StartTime = start;
            Calendars.DayPattern2 day = definition.getExperimentSetup().GetDays().AddNew();
            Calendars.WorkPeriod allDay = day.WorkPeriods.AddNew();
            allDay.EndOffset = TimeSpan.Zero;
            allDay.Value = "1";
            Experimentation.WorkSchedule schedule = definition.getExperimentSetup().GetSchedules().AddNew();
            for (int i = 0; i < schedule.Days; i++)
                schedule.DayPatterns[i] = new Schedules.DayPatternReference(definition, day);
            resource.Properties["CapacityType"].Value = "WorkSchedule";
            resource.Properties["InitialWorkSchedule"].Value = schedule.Name;

            // At run start the model seizes the resource, holds it for an hour and releases it;
            // the resource logs its usage.
            resource.Properties["LogResourceUsage"].Value = "True";
            Definitions.ProcessElement process = definition.ReplaceProcess(definition.GetInterfaceProcess(Dorvetec.Containers.ObjectInterfaceProcess.OnRunInitialized));
            Tables.ModelStep seize = process.AddElementOfType<App.Reservations.SeizeStep>("Seize1");
            Tables.ModelStep delay = process.AddElementOfType<Steps.DelayStepDefinition>("Delay1");
            Tables.ModelStep release = process.AddElementOfType<Steps.ReleaseStep>("Release1");
            ((IRepeatingProperty)((IPropertyObject)seize).Properties["ResourceSeizes"]).Rows.Create().Properties["ResourceName"].Value = "Lathe";
            ((IPropertyObject)delay).Properties["DelayTime"].Value = "1";
            ((IRepeatingProperty)((IPropertyObject)release).Properties["ResourceReleases"]).Rows.Create().Properties["ResourceName"].Value = "Lathe";
            process.ConnectStepExit(seize, process.GetBeginStep(), Dorvetec.Containers.StepExitType.Main);
            process.ConnectStepExit(delay, seize, Dorvetec.Containers.StepExitType.Main);
            process.ConnectStepExit(release, delay, Dorvetec.Containers.StepExitType.Main);

            model.Plan.RunPlan();
            model.Plan.RunRiskAnalysis();

            // The service's own export: ResourceUsageLog with each owner's target probability
            // (empty here: the model defines no target).
            var settings = RunPelmeTor.Properties.Settings.Default;
            object exportFile = settings["ExportScheduleFile"];
            string file = Path.Combine(Path.GetTempPath(), "Schedule-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                settings["ExportScheduleFile"] = file;
                Service("exportSchedule", model);
                var exported = new DataSet();
                exported.ReadXml(file);
                DataRow usage = Assert.Single(exported.Tables["ResourceUsageLog"].Rows.Cast<DataRow>(), r => (string)r["ResourceName"] == "Lathe");
                Assert.Equal(end.ToString("s"), usage["StartTime"]);
                Assert.Equal(end.AddHours(1).ToString("s"), usage["EndTime"]);
            }
            finally
            {
                settings["ExportScheduleFile"] = exportFile;
                File.Delete(file);
            }
        }

        [Fact]
        public void TheRiskAnalysisNeedsAPlanFirst()
        {
            IModel model = BuildModel("Lathe");

            Assert.Throws<InvalidOperationException>(() => model.Plan.RunRiskAnalysis());
        }
    }
}
