using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using GalteZa;
using Xunit;

namespace Tests.Engine
{
    // The service's event file run behind the licence check, on a project read from its file: a dropped
    // event file's rows are imported as work period exceptions of the objects named in the
    // Resources table, then the plan and the risk analysis run and the schedule is exported with
    // each owner's target probability.
    [Collection("Service")]
    public class WorkPeriodExceptionTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "EventFileRun-" + Guid.NewGuid().ToString("N"));
        private readonly Constraints.ServiceContainer services = new Constraints.ServiceContainer();
        private static readonly DateTime Start = new DateTime(2024, 3, 1, 8, 0, 0);

        public WorkPeriodExceptionTests()
        {
            Directory.CreateDirectory(folder);
            Definitions.SingletonStepDefinition<Steps.DelayStepDefinition>.LoadStepList(services);
        }

        public void Dispose() => Directory.Delete(folder, true);

        // Machines Lathe, Mill, Saw and Drill on a work schedule that is on all day, logging their
        // usage; the Resources table lists Lathe and Mill. At run start the model creates the
        // order Order1, seizes Mill, Lathe and Saw, holds them for an hour and releases them; the
        // order takes row 1 of Orders, seizes Drill for half an hour and sets the row's state
        // Finished to Hours times the replication number, which the row's target OnTime bounds
        // by 1.2.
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
            string[] machines = { "Lathe", "Mill", "Saw", "Drill" };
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
            var part = new Nodes.EntityDefinition("Part", null, null, services);
            part.Coordinator = new App.Experiments.ModelSession(part, services);
            document.AddModel(part.Coordinator);
            definition.AddFacilityElement(part, Dorvetec.DorvetecEnums.ElementScope.Public, Schedules.LocationData.Origin, null);
            model.Facility.IntelligentObjects[machines.Length].ObjectName = "Order1";
            var orders = (Tables.BoundTable)model.Tables.Create("Orders");
            orders.GetModel().AddProperty(new Storage.ExpressionProperty("Hours"));
            orders.Rows.Create().Properties["Hours"].Value = "0.5";
            ((ITable)orders).StateColumns.AddRealColumn("Finished");
            ITarget target = orders.GetModel().CreateTarget("OnTime");
            target.ValueExpression = "Orders.Finished";
            target.UpperBoundExpression = "1.2";
            definition.Coordinator.GetRunSettings().SetRiskReplications(3);

            Definitions.ProcessElement process = definition.ReplaceProcess(definition.GetInterfaceProcess(Dorvetec.Containers.ObjectInterfaceProcess.OnRunInitialized));
            Tables.ModelStep create = Step<Steps.CreateStepDefinition>(process, "Create1", process.GetBeginStep());
            Set(create, "EntityType", "Order1");
            Tables.ModelStep seize = Step<App.Reservations.SeizeStep>(process, "Seize1", create);
            Tables.ModelStep delay = Step<Steps.DelayStepDefinition>(process, "Delay1", seize);
            Tables.ModelStep release = Step<Steps.ReleaseStep>(process, "Release1", delay);
            foreach (string name in new[] { "Mill", "Lathe", "Saw" })
            {
                Resource(seize, "ResourceSeizes", name);
                Resource(release, "ResourceReleases", name);
            }
            Set(delay, "DelayTime", "1");
            Tables.ModelStep setRow = Step<App.Reservations.SetRowStep>(process, "SetRow1", create, Dorvetec.Containers.StepExitType.Alternate);
            Set(setRow, "TableName", "Orders");
            Set(setRow, "RowNumber", "1");
            Tables.ModelStep seizeDrill = Step<App.Reservations.SeizeStep>(process, "Seize2", setRow);
            Resource(seizeDrill, "ResourceSeizes", "Drill");
            Tables.ModelStep assign = Step<AddInLoading.AssignStep>(process, "Assign1", seizeDrill);
            Set(assign, "StateVariableName", "Orders.Finished");
            Set(assign, "NewValue", "Orders.Hours * Run.ReplicationNumber");
            Tables.ModelStep delayDrill = Step<Steps.DelayStepDefinition>(process, "Delay2", assign);
            Set(delayDrill, "DelayTime", "0.5");
            Resource(Step<Steps.ReleaseStep>(process, "Release2", delayDrill), "ResourceReleases", "Drill");
            return document;
        }

        // Adds a step to the process after the given one (on its main or alternate exit).
        private static Tables.ModelStep Step<T>(Definitions.ProcessElement process, string name, Tables.ModelStep after, Dorvetec.Containers.StepExitType exit = Dorvetec.Containers.StepExitType.Main) where T : Definitions.SingletonStepDefinition<T>
        {
            Tables.ModelStep step = process.AddElementOfType<T>(name);
            process.ConnectStepExit(step, after, exit);
            return step;
        }

        private static void Set(Tables.ModelStep step, string property, string value) => ((IPropertyObject)step).Properties[property].Value = value;

        private static void Resource(Tables.ModelStep step, string group, string name) =>
            ((IRepeatingProperty)((IPropertyObject)step).Properties[group]).Rows.Create().Properties["ResourceName"].Value = name;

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

                // The plan keeps the state the order set on its row (replication number 1).
                Assert.Equal(0.5, project.Models["Model"].Tables["Orders"].StateRows[0].StateValues["Finished"].PlanValue);

                var exported = new DataSet();
                exported.ReadXml(export);
                var usage = exported.Tables["ResourceUsageLog"].Rows.Cast<DataRow>().ToDictionary(r => (string)r["ResourceName"]);
                Assert.Equal(4, usage.Count);
                Func<string, string> times = name => (string)usage[name]["StartTime"] + " " + (string)usage[name]["EndTime"];
                Assert.Equal("2024-03-01T09:00:00 2024-03-01T11:00:00", times("Mill"));
                Assert.Equal("2024-03-01T10:00:00 2024-03-01T11:00:00", times("Lathe"));
                Assert.Equal("2024-03-01T08:00:00 2024-03-01T11:00:00", times("Saw"));
                Assert.Equal("2024-03-01T08:00:00 2024-03-01T08:30:00", times("Drill"));
                // The model's own seizes reference no row: no probability. The order's row target
                // gives 0.5, 1.0 and 1.5 in the three replications, 2 of 3 within the bound, so
                // the probability is the Wilson center of 2/3 out of 3 at 95%.
                Assert.Equal("", usage["Mill"]["Probability"]);
                string owner = (string)usage["Drill"]["OwnerName"];
                Assert.True(owner.StartsWith("Order1.") && int.TryParse(owner.Substring(7), out _), owner);
                Assert.Equal((2.0 / 3 + 1.96 * 1.96 / 6) / (1 + 1.96 * 1.96 / 3), double.Parse((string)usage["Drill"]["Probability"]), 10);
            }
            finally
            {
                settings["ExportScheduleFile"] = kept[0];
                settings["StatusFile"] = kept[1];
                settings["SaveProject"] = kept[2];
                settings["DeleteStatusBeforeEachRun"] = kept[3];
            }
        }

        // A step's resource rows read before the objects they name resolve once the project is
        // read, and their group carries an error exactly while one of its rows does; validating
        // the step records both.
        [Fact]
        public void AReadStepsResourceRowsResolveAndTheirGroupFollowsTheirErrors()
        {
            var model = (Storage.ObjectDefinition)SaveAndRead(BuildProject()).Models[0];
            Tables.ModelStep seize = model.Processes.SelectMany(p => p.GetSteps()).Single(s => s.InstanceName == "Seize1");
            var group = (Tables.RepeatGroup)((IPropertyObject)seize).Properties["ResourceSeizes"];
            Properties2.PropertyInstance name = group[1].FindProperty("ResourceName", true);
            Assert.Null(group.ErrorText);

            // The model's design errors: the row's and its group's.
            name.StringValue = "NoSuchResource";
            Assert.Equal(Localization.ResourceStrings.ErrorRepeatGroupContainsErrors(), group.ErrorText);
            var errors = model.Coordinator.ObjectErrors();
            errors.ValidateObject(seize);
            Assert.Equal(2, errors.Count);
            name.StringValue = "Lathe";
            Assert.Null(group.ErrorText);
            errors.ValidateObject(seize);
            Assert.Empty(errors.GetItems());
        }

        // Names the expressions and state references of the first commit's own defaults use:
        // keywords, Math constants, the built-in token and its state, String functions.
        [Theory]
        [InlineData("NewValue", "True")]
        [InlineData("NewValue", "Math.Min(Infinity, Math.Pi)")]
        [InlineData("NewValue", "Token.ReturnValue")]
        [InlineData("NewValue", "String.Length(String.Empty)")]
        [InlineData("StateVariableName", "Token.ReturnValue")]
        public void BuiltInNamesCompile(string property, string text)
        {
            var model = (Storage.ObjectDefinition)((IDravoTra)BuildProject()).Models[0];
            Tables.ModelStep assign = model.Processes.SelectMany(p => p.GetSteps()).Single(s => s.InstanceName == "Assign1");

            Set(assign, property, text);

            Assert.Null(((Properties2.PropertyInstance)((IPropertyObject)assign).Properties[property]).ErrorText);
        }

        // A name that Token.SeizedResources does not have is an error, not a restart of the
        // translation at the first token.
        [Fact]
        public void AnUnknownSeizedResourcesMemberIsAnError()
        {
            var model = (Storage.ObjectDefinition)((IDravoTra)BuildProject()).Models[0];
            Tables.ModelStep assign = model.Processes.SelectMany(p => p.GetSteps()).Single(s => s.InstanceName == "Assign1");

            Assert.True(System.Threading.Tasks.Task.Run(() => Set(assign, "NewValue", "Token.SeizedResources.NoSuchMember")).Wait(TimeSpan.FromSeconds(30)));
            Assert.NotNull(((Properties2.PropertyInstance)((IPropertyObject)assign).Properties["NewValue"]).ErrorText);
        }

        // The plan ends its run: the run-ending process runs, and a resource still seized at the
        // end has its usage closed at the run's end time.
        [Fact]
        public void ThePlanEndsItsRun()
        {
            var document = BuildProject();
            var definition = (Textures.FixedObjectDefinition)((IDravoTra)document).Models[0];
            definition.Coordinator.GetRunSettings().EndTime = Start.AddHours(4);
            Definitions.ProcessElement process = definition.GetInterfaceProcess(Dorvetec.Containers.ObjectInterfaceProcess.OnRunInitialized);
            Resource(Step<App.Reservations.SeizeStep>(process, "Seize3", process.GetSteps().Single(s => s.InstanceName == "Release2")), "ResourceSeizes", "Drill");
            Definitions.ProcessElement ending = definition.ReplaceProcess(definition.GetInterfaceProcess(Dorvetec.Containers.ObjectInterfaceProcess.OnRunEnding));
            Tables.ModelStep setRow = Step<App.Reservations.SetRowStep>(ending, "SetRow2", ending.GetBeginStep());
            Set(setRow, "TableName", "Orders");
            Set(setRow, "RowNumber", "1");
            Tables.ModelStep assign = Step<AddInLoading.AssignStep>(ending, "Assign2", setRow);
            Set(assign, "StateVariableName", "Orders.Finished");
            Set(assign, "NewValue", "7");
            IModel model = SaveAndRead(document).Models["Model"];

            model.Plan.RunPlan();

            Assert.Contains(model.Plan.ResourceUsageLog.Cast<IResourceUsageRecord>(), r => r.ResourceName == "Drill" && r.StartTime == Start.AddHours(0.5) && r.EndTime == Start.AddHours(4));
            Assert.Equal(7.0, model.Tables["Orders"].StateRows[0].StateValues["Finished"].PlanValue);
        }

        // A token that executes a process and waits until its token completes goes on only after
        // that token's delay: the order seizes Drill two hours after the run starts.
        [Fact]
        public void AnExecuteStepThatWaitsHoldsTheTokenUntilTheExecutedProcessCompletes()
        {
            var document = BuildProject();
            var definition = (Textures.FixedObjectDefinition)((IDravoTra)document).Models[0];
            Definitions.ProcessElement wait = definition.AddProcess("Wait", Dorvetec.DorvetecEnums.ElementScope.Public);
            Set(Step<Steps.DelayStepDefinition>(wait, "Delay3", wait.GetBeginStep()), "DelayTime", "2");
            Definitions.ProcessElement process = definition.GetInterfaceProcess(Dorvetec.Containers.ObjectInterfaceProcess.OnRunInitialized);
            Tables.ModelStep execute = process.AddElementOfType<Steps.ExecuteStep>("Execute1");
            process.ConnectStepSequence(execute, process.GetSteps().Single(s => s.InstanceName == "Seize2"));
            Set(execute, "ProcessName", "Wait");
            Set(execute, "TokenWaitAction", "WaitUntilCompleted");
            IModel model = SaveAndRead(document).Models["Model"];

            model.Plan.RunPlan();

            IResourceUsageRecord drill = Assert.Single(model.Plan.ResourceUsageLog.Cast<IResourceUsageRecord>(), r => r.ResourceName == "Drill");
            Assert.Equal(Start.AddHours(2), drill.StartTime);
            Assert.Equal(Start.AddHours(2.5), drill.EndTime);
        }

        // A replication that fails is counted as done: the analysis returns, with no probability.
        [Fact]
        public void TheRiskAnalysisReturnsWhenItsReplicationsFail()
        {
            var model = (Storage.ObjectDefinition)((IDravoTra)BuildProject()).Models[0];
            ((IModel)model).Plan.RunPlan();
            // The model's own token references no row of Orders: each replication fails on it.
            Tables.ModelStep delay = model.Processes.SelectMany(p => p.GetSteps()).Single(s => s.InstanceName == "Delay1");
            Set(delay, "DelayTime", "Orders.Hours");

            Assert.True(System.Threading.Tasks.Task.Run(() => ((IModel)model).Plan.RunRiskAnalysis()).Wait(TimeSpan.FromMinutes(1)));
            Assert.True(double.IsNaN(Assert.Single(((IModel)model).Plan.TargetResults).RiskWithinBoundsProbability));
        }

        [Fact]
        public void TheRiskAnalysisNeedsAPlanFirst()
        {
            IModel model = ((IDravoTra)BuildProject()).Models[0];

            Assert.Throws<InvalidOperationException>(() => model.Plan.RunRiskAnalysis());
        }
    }
}
