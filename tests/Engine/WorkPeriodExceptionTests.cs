using System;
using System.Linq;
using GalteZa;
using Xunit;

namespace Tests.Engine
{
    // Job 2 of the service behind the licence check: the downtime rows are imported as work period
    // exceptions of the objects named in the Resources table, then the plan and the risk analysis
    // run. The model is built in code the way loading a project builds it.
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

        [Fact]
        public void DowntimeRowsReplaceTheResourcesWorkPeriodExceptionsAndThePlanRuns()
        {
            IModel model = BuildModel("Lathe");
            var start = new DateTime(2024, 3, 1, 8, 0, 0);
            var end = new DateTime(2024, 3, 1, 12, 30, 0);

            // As importDowntime: the Resources table names the object, its WorkPeriodExceptions
            // rows are cleared and one row is added per downtime line.
            IRow resourceRow = model.Tables["Resources"].Rows.Single();
            IIntelligentObject resource = model.Facility.IntelligentObjects[resourceRow.Properties["ResourceName"].Value];
            var exceptions = resource.Properties.Cast<IProperty>().Single(p => p.Name == "WorkPeriodExceptions") as IRepeatingProperty;
            Assert.NotNull(exceptions);
            exceptions.Rows.Create();
            exceptions.Rows.Clear();
            IRow row = exceptions.Rows.Create();
            row.Properties[0].Value = start.ToString();
            row.Properties[1].Value = end.ToString();
            row.Properties[5].Value = "Maintenance";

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
            IResourceUsageRecord usage = Assert.Single(model.Plan.ResourceUsageLog.Cast<IResourceUsageRecord>(), record => record.ResourceName == "Lathe");
            Assert.Equal(end, usage.StartTime);
            Assert.Equal(end.AddHours(1), usage.EndTime);
        }

        [Fact]
        public void TheRiskAnalysisNeedsAPlanFirst()
        {
            IModel model = BuildModel("Lathe");

            Assert.Throws<InvalidOperationException>(() => model.Plan.RunRiskAnalysis());
        }
    }
}
