using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Bindings;
using Calendars;
using Constraints;
using Experimentation;
using Expressions2;
using Localization;
using Properties2;
using Storage;
using Tables;
using Xml;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ExecutionContext = Calendars.ExecutionContext;

namespace App.Experiments
{
    /// <summary>
    /// The session of one model in a project: its definition, run settings, experiments, errors
    /// and run logs, and the runs made on it (the plan, the risk analysis and interactive runs).
    /// </summary>
    internal class ModelSession : Descriptors.IStatisticsSettings, IDisposable
    {
        #region Nested types

        public enum RunMode
        {
            None = 0,
            InteractiveMode = 1,
            ExperimentMode = 2,
            OperationalPlanningMode = 3,
            OperationalPlanningModeWithAnimation = 4,
            GenerateNeuralNetworkTrainingData = 5,
        }

        /// <summary>
        /// What a run of the session is doing, as profiled.
        /// </summary>
        public enum RunRequest
        {
            None = 0,
            InteractiveRunning = 1,
            PlanRunning = 2,
            ReplicationRunning = 3,
        }

        /// <summary>
        /// The dashboard stores of the session: those of the model's own results and those of its
        /// experiments.
        /// </summary>
        public enum ResultsCategory
        {
            ModelDashboards = 0,
            ExperimentDashboards = 1,
        }

        /// <summary>
        /// Thrown when the model is asked for work it cannot do at the moment, such as a run while
        /// another is active.
        /// </summary>
        public class ModelBusyException : InvalidOperationException
        {
            public ModelBusyException(string message)
                : base(message)
            {
            }
        }

        public delegate void TraceCallback(double time, ExecutionContext context, ObjectInstance instance, PropertyInstance property, string message, ElementRunSpace foreignElementRunSpace);

        /// <summary>
        /// Asks the listeners of a session for their own stand-in of a model object; a listener
        /// that answers cancels the request and sets the replacement.
        /// </summary>
        public class ExperimentResolveEventArgs : EventArgs
        {
            private readonly object target;
            private bool cancelled;

            public ExperimentResolveEventArgs(object target)
            {
                this.target = target;
            }

            public object GetTarget()
            {
                return target;
            }

            public bool IsCancelled()
            {
                return cancelled;
            }

            public void SetCancelled(bool value)
            {
                cancelled = value;
            }

            public PropertyGrid2.IGridObject Replacement { get; set; }
        }

        #endregion

        #region Fields

        private static readonly byte[] EncryptionSalt = Encoding.UTF8.GetBytes("SALT_PLACEHOLDER");
        private const string DefaultEncryptionKey = "PROTECTION_PASSWORD_PLACEHOLDER";

        private readonly global::Storage.ObjectDefinition definition;
        private readonly ServiceContainer services;
        private ProjectInfo project;
        private readonly List<object> modelTables = new List<object>();
        private readonly List<Experiment2> experiments = new List<Experiment2>();
        private readonly Support.NestingCounter experimentLoading = new Support.NestingCounter(null);
        private readonly RunSetup3 runSettings;
        private readonly ResourceLogManager statisticsCollector;
        private readonly ResourceLogManager interactiveStatisticsCollector;
        private readonly GridErrorList objectErrors;
        private GalteZa.Extensions.ModelAddInEnvironment addInEnvironment;
        private RunMode lastRunMode;
        private bool traceEnabled;
        private bool riskResultCurrent;
        private bool planResultCurrent;
        private bool disposed;
        public bool isInteractiveRun = true;
        public ModelRun currentRun;
        /// <summary>
        /// Breakpoints of objects that come from another project (a library) also stop runs of
        /// this model.
        /// </summary>
        public bool enableExternalBreakpoints;
        private bool realTimeClockRunning;
        private bool coarseStepping;
        private Properties2.ModelDashboardReports modelDashboards;
        private Properties2.ExperimentDashboardReports experimentDashboards;
        private Descriptors.StatisticsReturnValueStore interactiveResults;
        private Descriptors.StatisticsReturnValueStore results;
        private EventHandler experimentAdded;
        private CancelEventHandler runStarting;
        private EventHandler runEnded;
        private EventHandler runFinished;
        private EventHandler runUpdated;
        private Action<ModelRun> runCreated;
        private Action<Experiment2> experimentRemoved;
        private EventHandler runEnding;
        private EventHandler frameStarted;
        private EventHandler frameEnded;
        private EventHandler<ExperimentResolveEventArgs> experimentResolve;
        private readonly List<BreakpointItem> breakpoints = new List<BreakpointItem>();
        private global::Scheduling.ProfileData profileData;
        private bool profileDisabled;
        private string pendingMessage;
        private bool refreshPending;
        private AllocationDependencyList seizeDependencies;
        private RoutingDependencyList routingDependencies;
        private readonly BindingList<AllocationModel.ResourceListRequirement> resourceListRequirements = new BindingList<AllocationModel.ResourceListRequirement>();
        private readonly BindingList<AllocationModel.NodeListRequirement> nodeListRequirements = new BindingList<AllocationModel.NodeListRequirement>();
        private Guid planResultSetId;
        private DateTime planResultSetTime;
        private Guid resultSetId;
        private DateTime resultSetTime;
        private CallbackSource currencyFilter;
        private readonly HashSet<RuntimeWarning> suppressedWarnings = new HashSet<RuntimeWarning>();
        private bool traceResolveTableRow;
        private bool stepLevelTrace;
        private bool processLevelTrace;
        private Action<double, Definitions.TokenRunSpace2, ScopeKind, string> traceHandlers;
        private EventHandler<WarningEventArgs> warningRaised;
        private TraceCallback runtimeErrorHandlers;

        #endregion

        #region Constructors

        public ModelSession(global::Storage.ObjectDefinition definition, ServiceContainer services)
        {
            this.definition = definition;
            this.services = services;
            objectErrors = new GridErrorList(this);
            // The run settings register themselves in the model tables, so the list exists first.
            runSettings = new RunSetup3(this);
            statisticsCollector = new ResourceLogManager(this);
            interactiveStatisticsCollector = new ResourceLogManager(this);
        }

        #endregion

        #region Properties

        public global::Storage.ObjectDefinition GetObjectDefinition()
        {
            return definition;
        }

        public bool HasNoObjectDefinition()
        {
            return definition == null;
        }

        public bool IsObjectDefinition(global::Storage.ObjectDefinition candidate)
        {
            return candidate != null && candidate == definition;
        }

        public ProjectInfo Project
        {
            get { return project; }
            set { project = value; }
        }

        public string Name => definition?.Name ?? string.Empty;

        /// <summary>
        /// The model's icon, as its definition keeps it (null when it has none).
        /// </summary>
        public System.Drawing.Image Icon => definition?.Icon;

        private bool showOperationalPlan;

        /// <summary>
        /// True when the results of the operational plan are shown; only then do the target
        /// tables show the differences to the compare model.
        /// </summary>
        public bool GetShowOperationalPlan()
        {
            return showOperationalPlan;
        }

        public void SetShowOperationalPlan(bool value)
        {
            showOperationalPlan = value;
        }

        /// <summary>
        /// Another model of the project whose plan results the targets of this model are compared
        /// with (matched by table and target name); null for none.
        /// </summary>
        public ModelSession CompareModel { get; set; }

        public ServiceContainer GetAppContext()
        {
            return services;
        }

        public RunSetup3 GetRunSettings()
        {
            return runSettings;
        }

        /// <summary>
        /// The logs of the plan and risk analysis runs.
        /// </summary>
        public ResourceLogManager GetStatisticsCollector()
        {
            return statisticsCollector;
        }

        /// <summary>
        /// The logs of interactive runs, kept apart from the plan's.
        /// </summary>
        public ResourceLogManager GetInteractiveStatisticsCollector()
        {
            return interactiveStatisticsCollector;
        }

        /// <summary>
        /// The unit the run settings show values of the unit type in; 0 for types without a
        /// setting.
        /// </summary>
        public int GetUnitsFor(Dorvetec.DorvetecEnums.UnitType unitType)
        {
            switch ((int)unitType)
            {
                case 1:
                    return runSettings.GetTimeUnitSubType();
                case 2:
                    return runSettings.GetRateUnitSubType();
                case 3:
                    return runSettings.GetLengthUnitSubType();
                case 4:
                    return runSettings.GetFourthUnitSubType();
                case 5:
                    return runSettings.GetFifthUnitSubType();
                case 6:
                    return runSettings.GetVolumeUnitSubType();
                case 7:
                    return runSettings.GetMassUnitSubType();
                case 8:
                    return runSettings.GetVolumeFlowUnitSubType();
                case 9:
                    return runSettings.GetMassFlowUnitSubType();
                case 10:
                    return runSettings.GetTenthUnitSubType();
                case 11:
                    return runSettings.GetAreaUnitSubType();
                case 12:
                    return runSettings.GetAreaFlowUnitSubType();
                default:
                    return 0;
            }
        }

        public Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType ConfidenceLevel => runSettings.GetConfidenceIntervalType();

        public Calendars.UnitConversions UnitConversions => runSettings.GetUnitsProvider();

        public GridErrorList ObjectErrors()
        {
            return objectErrors;
        }

        public List<object> GetModelTables()
        {
            return modelTables;
        }

        public IList<Experiment2> GetExperiments()
        {
            return experiments;
        }

        public GalteZa.Extensions.ModelAddInEnvironment GetAddInEnvironment()
        {
            return addInEnvironment;
        }

        public RunMode GetLastRunMode()
        {
            return lastRunMode;
        }

        public void NotifyRunMode(RunMode runMode)
        {
            lastRunMode = runMode;
            StartResultSet(runMode);
        }

        public bool IsTraceEnabled()
        {
            return traceEnabled;
        }

        public void SetTraceEnabled(bool value)
        {
            traceEnabled = value;
        }

        public bool HasActiveRun()
        {
            return currentRun != null;
        }

        /// <summary>
        /// True once a risk analysis has run on the current plan and nothing has changed since.
        /// </summary>
        public bool IsRiskResultCurrent()
        {
            return riskResultCurrent && planResultCurrent;
        }

        public bool IsPlanResultCurrent()
        {
            return planResultCurrent;
        }

        /// <summary>
        /// A change to the model makes its plan and risk results stale.
        /// </summary>
        public void MarkResultsStale()
        {
            planResultCurrent = false;
            riskResultCurrent = false;
        }

        /// <summary>
        /// A saved choice shown by the session's views changed (selected dashboard or table
        /// report, comparison title): the views redraw at their next update and clear the mark.
        /// </summary>
        public void MarkRefreshPending()
        {
            refreshPending = true;
        }

        public bool IsRefreshPending()
        {
            return refreshPending;
        }

        public void ClearRefreshPending()
        {
            refreshPending = false;
        }

        private const int DefaultHighRiskThreshold = 50;

        private const int DefaultMediumRiskThreshold = 80;

        private static readonly System.Drawing.Color DefaultHighRiskColor = System.Drawing.Color.Red;

        private static readonly System.Drawing.Color DefaultMediumRiskColor = System.Drawing.Color.Yellow;

        private int highRiskThreshold = DefaultHighRiskThreshold;

        private int mediumRiskThreshold = DefaultMediumRiskThreshold;

        private System.Drawing.Color highRiskColor = DefaultHighRiskColor;

        private System.Drawing.Color mediumRiskColor = DefaultMediumRiskColor;

        /// <summary>
        /// Percentage below which the probability of meeting a target marks a high risk.
        /// </summary>
        public int GetHighRiskThreshold()
        {
            return highRiskThreshold;
        }

        public void SetHighRiskThreshold(int value)
        {
            highRiskThreshold = Math.Max(0, Math.Min(100, value));
        }

        /// <summary>
        /// Percentage below which the probability of meeting a target marks a medium risk (a value
        /// under the high risk threshold too counts as high risk).
        /// </summary>
        public int GetMediumRiskThreshold()
        {
            return mediumRiskThreshold;
        }

        public void SetMediumRiskThreshold(int value)
        {
            mediumRiskThreshold = Math.Max(0, Math.Min(100, value));
        }

        /// <summary>
        /// Color that shows a target at high risk.
        /// </summary>
        public System.Drawing.Color GetHighRiskColor()
        {
            return highRiskColor;
        }

        public void SetHighRiskColor(System.Drawing.Color value)
        {
            highRiskColor = value;
        }

        /// <summary>
        /// Color that shows a target at medium risk.
        /// </summary>
        public System.Drawing.Color GetMediumRiskColor()
        {
            return mediumRiskColor;
        }

        public void SetMediumRiskColor(System.Drawing.Color value)
        {
            mediumRiskColor = value;
        }

        /// <summary>
        /// Writes the risk thresholds and colors when any differs from its default.
        /// </summary>
        private void WriteRiskThresholdsXml(XmlWriter writer)
        {
            if (highRiskThreshold == DefaultHighRiskThreshold && mediumRiskThreshold == DefaultMediumRiskThreshold && highRiskColor.ToArgb() == DefaultHighRiskColor.ToArgb() && mediumRiskColor.ToArgb() == DefaultMediumRiskColor.ToArgb())
            {
                return;
            }
            writer.WriteStartElement("RiskThresholds");
            XmlFormatter.WriteIntAttributeIfChanged(writer, "High", highRiskThreshold, DefaultHighRiskThreshold);
            XmlFormatter.WriteIntAttributeIfChanged(writer, "Medium", mediumRiskThreshold, DefaultMediumRiskThreshold);
            XmlFormatter.WriteIntAttributeIfChanged(writer, "HighColor", highRiskColor.ToArgb(), DefaultHighRiskColor.ToArgb());
            XmlFormatter.WriteIntAttributeIfChanged(writer, "MediumColor", mediumRiskColor.ToArgb(), DefaultMediumRiskColor.ToArgb());
            writer.WriteEndElement();
        }

        private bool ReadRiskThresholdsXml(XmlReader reader)
        {
            return XmlFormatter.ReadSimpleElement(reader, "RiskThresholds", attributes =>
            {
                XmlFormatter.ReadBoolAttribute(attributes, "High", (int value) => SetHighRiskThreshold(value));
                XmlFormatter.ReadBoolAttribute(attributes, "Medium", (int value) => SetMediumRiskThreshold(value));
                XmlFormatter.ReadBoolAttribute(attributes, "HighColor", (int value) => highRiskColor = System.Drawing.Color.FromArgb(value));
                XmlFormatter.ReadBoolAttribute(attributes, "MediumColor", (int value) => mediumRiskColor = System.Drawing.Color.FromArgb(value));
            }, null);
        }

        #endregion

        #region Events

        public void AddExperimentAddedHandler(EventHandler handler)
        {
            experimentAdded += handler;
        }

        public void RemoveExperimentAddedHandler(EventHandler handler)
        {
            experimentAdded -= handler;
        }

        /// <summary>
        /// Called with each experiment that RemoveExperiment takes out of the model.
        /// </summary>
        public void AddExperimentRemovedHandler(Action<Experiment2> handler)
        {
            experimentRemoved += handler;
        }

        public void RemoveExperimentRemovedHandler(Action<Experiment2> handler)
        {
            experimentRemoved -= handler;
        }

        public void AddRunStartingHandler(CancelEventHandler handler)
        {
            runStarting += handler;
        }

        public void AddRunEndedHandler(EventHandler handler)
        {
            runEnded += handler;
        }

        public void AddRunFinishedHandler(EventHandler handler)
        {
            runFinished += handler;
        }

        public void AddRunUpdatedHandler(EventHandler handler)
        {
            runUpdated += handler;
        }

        /// <summary>
        /// Called with each run that CreateRun makes, once it is initialized.
        /// </summary>
        public void AddRunCreatedHandler(Action<ModelRun> handler)
        {
            runCreated += handler;
        }

        public void RemoveRunCreatedHandler(Action<ModelRun> handler)
        {
            runCreated -= handler;
        }

        /// <summary>
        /// Raised by EndRun while the run is still current, before it is disposed.
        /// </summary>
        public void AddRunEndingHandler(EventHandler handler)
        {
            runEnding += handler;
        }

        public void RemoveRunEndingHandler(EventHandler handler)
        {
            runEnding -= handler;
        }

        /// <summary>
        /// A frame is the stretch of a stepped run between two calls of its pump callback.
        /// </summary>
        public void AddFrameStartedHandler(EventHandler handler)
        {
            frameStarted += handler;
        }

        public void RemoveFrameStartedHandler(EventHandler handler)
        {
            frameStarted -= handler;
        }

        public void AddFrameEndedHandler(EventHandler handler)
        {
            frameEnded += handler;
        }

        public void RemoveFrameEndedHandler(EventHandler handler)
        {
            frameEnded -= handler;
        }

        public void AddExperimentResolveHandler(EventHandler<ExperimentResolveEventArgs> handler)
        {
            experimentResolve += handler;
        }

        /// <summary>
        /// The first listener that cancels the request answers it; null when none does.
        /// </summary>
        public PropertyGrid2.IGridObject ResolveForView(object target)
        {
            if (experimentResolve == null)
            {
                return null;
            }
            foreach (EventHandler<ExperimentResolveEventArgs> handler in experimentResolve.GetInvocationList())
            {
                ExperimentResolveEventArgs args = new ExperimentResolveEventArgs(target);
                handler(this, args);
                if (args.IsCancelled())
                {
                    return args.Replacement;
                }
            }
            return null;
        }

        #endregion

        #region Model

        /// <summary>
        /// Makes sure the model has the root instance that runs place in the facility.
        /// </summary>
        public void EnsureRunnableInstance()
        {
            Textures.FixedObjectDefinition fixedDefinition = definition as Textures.FixedObjectDefinition;
            if (fixedDefinition != null && fixedDefinition.RootInstance == null)
            {
                fixedDefinition.RootInstance = new Textures.FixedObjectInstance(fixedDefinition, fixedDefinition.Name, Dorvetec.DorvetecEnums.ElementScope.Public);
            }
        }

        /// <summary>
        /// Active while the session's experiments are being read (Experiment2.ReadExperiment).
        /// </summary>
        public Support.NestingCounter GetLoadingCounter()
        {
            return experimentLoading;
        }

        public Experiment2 AddExperiment()
        {
            // Experiments are named after the experiment keyword and their position, such as
            // "Experiment1"; a name already taken moves on to the next number.
            int number = experiments.Count + 1;
            while (experiments.Any(existing => existing.Name == ResourceStrings.ExperimentName() + number))
            {
                number++;
            }
            Experiment2 experiment = new Experiment2(ResourceStrings.ExperimentName() + number, this);
            experiments.Add(experiment);
            project?.RaiseModelChanged(this);
            experimentAdded?.Invoke(this, EventArgs.Empty);
            return experiment;
        }

        public bool RemoveExperiment(Experiment2 experiment)
        {
            if (!experiments.Remove(experiment))
            {
                return false;
            }
            project?.RaiseModelChanged(this);
            experimentRemoved?.Invoke(experiment);
            return true;
        }

        /// <summary>
        /// The model's add-ins load for the environment; add-ins that cannot be found are
        /// reported as warnings of the reading context.
        /// </summary>
        public void SetAddInEnvironment(GalteZa.Extensions.ModelAddInEnvironment environment, XmlReadContext readingContext = null)
        {
            addInEnvironment = environment;
            definition?.GetAddInManager().CheckAddInsForEnvironment(environment, readingContext ?? new XmlReadContext(services));
        }

        /// <summary>
        /// A setting of the session changed the model: its dependants are told, and results made
        /// with the old settings no longer apply.
        /// </summary>
        public void ApplyDefinitionChange(global::Storage.ObjectDefinition.ChangeFlags flags)
        {
            definition?.ApplyChanges(flags);
            MarkResultsStale();
            project?.RaiseModelChanged(this);
        }

        public void RefreshDisplayUnits()
        {
            statisticsCollector.NotifyAllStatusDisplayUnitsChanged();
            interactiveStatisticsCollector.NotifyAllStatusDisplayUnitsChanged();
        }

        public global::PropertyGrid.ListOperationKind ImportTables(BoundTable.FlagState mode, int replicationNumber = 1, RunMode? runMode = null, bool clearExisting = true, Action<BoundTable> onTableImportStarted = null, Action<BoundTable, global::PropertyGrid.ListOperationKind> onTableImportCompleted = null)
        {
            return definition.ImportTables(mode, replicationNumber, runMode, clearExisting, onTableImportStarted, onTableImportCompleted);
        }

        #endregion

        #region Runs

        private void ThrowIfBusy()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            if (HasActiveRun())
            {
                throw new ModelBusyException(string.Format("The model '{0}' is already running.", Name));
            }
        }

        /// <summary>
        /// Runs the plan: one run without randomness in operational planning mode, whose logs
        /// become the plan's results. Any earlier risk results no longer apply.
        /// </summary>
        public void RunPlan(Action<string> reportWarning, GalteZa.RunPlanOptions runOptions)
        {
            ThrowIfBusy();
            if (runOptions != null && !runOptions.AllowDesignErrors && objectErrors.Count > 0)
            {
                throw new InvalidOperationException(string.Format("The model '{0}' has {1} design errors.", Name, objectErrors.Count));
            }
            CancelEventArgs starting = new CancelEventArgs();
            runStarting?.Invoke(this, starting);
            if (starting.Cancel)
            {
                return;
            }
            MarkResultsStale();
            NotifyRunMode(RunMode.OperationalPlanningMode);
            ImportTables(BoundTable.FlagState.Unset, 1, RunMode.OperationalPlanningMode, true, null, null);
            statisticsCollector.ClearAllLogs();
            project?.RaiseRunStarted(this);
            ModelRun run = new ModelRun(this, runSettings, 1, null, null, 1, RunMode.OperationalPlanningMode);
            currentRun = run;
            try
            {
                run.InitializeRun();
                run.Clock().Run();
                run.SiteObjectsRunSpace().InitiateAllOnRunEndingProcesses();
                StorePlanTargetResults(run);
                StoreRunResults(run);
                run.EndRun();
                runEnded?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                currentRun = null;
                run.Dispose();
            }
            statisticsCollector.ResetAllBindings();
            planResultCurrent = true;
            runUpdated?.Invoke(this, EventArgs.Empty);
            runFinished?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs the replications of the risk analysis against the current plan, with the
        /// replication count and concurrent replication limit of the run settings, and returns
        /// when all of them are done, failed ones included; the plan must have been run first.
        /// </summary>
        public void RunRiskAnalysis(Action<string> reportWarning, Experiment2.ReplicationRunType runType)
        {
            ThrowIfBusy();
            if (!planResultCurrent)
            {
                throw new InvalidOperationException(string.Format("Run the plan of the model '{0}' before its risk analysis.", Name));
            }
            Experiment2 experiment = GetRiskAnalysisExperiment();
            experiment.SetReplicationRunType(runType);
            experiment.SetReplicationCount(runSettings.GetConcurrentReplicationLimit());
            // The analysis runs the risk replications of the run settings as one scenario, anew
            // each time: its earlier results are cleared.
            if (experiment.GetInstances().Count == 0)
            {
                ((IBindingList)experiment).AddNew();
            }
            experiment.Reset();
            ((ScenarioInstance)experiment.GetInstances()[0]).ReplicationsRequired = runSettings.GetRiskReplications();
            NotifyRunMode(RunMode.ExperimentMode);
            // The replications report the table targets row by row, which become the risk
            // results of the model's tables.
            experiment.SetGenerateTableTargetData(true);
            try
            {
                experiment.RunExperiment(reportWarning, true);
            }
            finally
            {
                experiment.SetGenerateTableTargetData(false);
            }
            StoreRiskTargetResults(experiment);
            // Target results read before the analysis hold the results it has replaced.
            statisticsCollector.GetResourceUsageLog().InvalidateTargetResults();
            riskResultCurrent = true;
            runUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stores the value of each table state and target for each row, as the finished plan run
        /// leaves it, as the plan results of the model's tables.
        /// </summary>
        private void StorePlanTargetResults(ModelRun run)
        {
            foreach (BoundTable table in definition.GetScheduleHelper())
            {
                table.GetChangeTracker().ResizeRows(run.SiteObjectsRunSpace().Behaviors[table.GetBuildState()], RunMode.OperationalPlanningMode);
                if (table.GetModel().GetTargets().Count > 0)
                {
                    table.GetBindingHub().UpdateTarget(run.SiteObjectsRunSpace(), global::ModelHelpers.PerformanceRowCache.ResultKind.Within, definition.GetStartedCount());
                }
            }
        }

        /// <summary>
        /// Replaces the risk results of the model's tables with the table target values the
        /// replications of the risk analysis reported: one observation per replication for each
        /// row and target.
        /// </summary>
        private void StoreRiskTargetResults(Experiment2 experiment)
        {
            foreach (BoundTable table in definition.GetScheduleHelper())
            {
                if (table.GetModel().GetTargets().Count == 0)
                {
                    continue;
                }
                global::ModelHelpers.PerformanceRowCache rowResults = table.GetBindingHub();
                rowResults.RefreshBelowRows();
                foreach (ScenarioInstance scenario in experiment.GetInstances().OfType<ScenarioInstance>())
                {
                    for (int replication = 1; replication <= scenario.ReplicationsRequired; replication++)
                    {
                        Dictionary<string, List<global::ModelHelpers.BoundsValue>> targetValues = scenario.GetReplicationResult(replication)?.TableTargetResults?.GetGroup(table.Name);
                        // The replication reports every target for each row it had (at least the
                        // table's rows); one that did not is skipped rather than given made-up
                        // observations.
                        if (targetValues == null || table.GetModel().GetTargets().Any(target => !targetValues.ContainsKey(target.Name) || targetValues[target.Name].Count < table.Rows.Count))
                        {
                            continue;
                        }
                        int reportedRows = table.GetModel().GetTargets().Min(target => targetValues[target.Name].Count);
                        rowResults.UpdateRows(global::ModelHelpers.PerformanceRowCache.ResultKind.Below, definition.GetStoppedCount(), (target, row) => targetValues[target.Name][row], reportedTable => reportedRows);
                    }
                }
            }
        }

        /// <summary>
        /// Makes the session's current run in the given mode and initializes it; the run stays
        /// current, and can be stepped with RunWithFrames, until EndRun. Runs that generate neural
        /// network training data use the replication number of the run settings, so each one
        /// draws different random numbers.
        /// </summary>
        public ModelRun CreateRun(RunMode runMode, bool deferDispatch, bool allowDebugging)
        {
            ThrowIfBusy();
            CancelEventArgs starting = new CancelEventArgs();
            runStarting?.Invoke(this, starting);
            if (starting.Cancel)
            {
                return null;
            }
            NotifyRunMode(runMode);
            int replication = runMode == RunMode.GenerateNeuralNetworkTrainingData ? Math.Max(1, runSettings.GetNeuralNetworkReplicationNumber()) : 1;
            project?.RaiseRunStarted(this);
            ModelRun run = new ModelRun(this, runSettings, 1, null, null, replication, runMode, deferDispatch, allowDebugging);
            currentRun = run;
            // A new run steps at full speed until the run settings switch the real-time clock on
            // (RunSetup3.RealTimeClock, which checks the licence).
            realTimeClockRunning = false;
            try
            {
                run.InitializeRun();
            }
            catch
            {
                currentRun = null;
                run.Dispose();
                throw;
            }
            runCreated?.Invoke(run);
            return run;
        }

        /// <summary>
        /// Steps the current run, made first in the given mode when there is none, for at most
        /// maxSteps events. The pump callback is called between steps, and each call closes one
        /// frame and opens the next. The run stays current when the steps stop, so a later call
        /// continues it; EndRun ends it.
        /// </summary>
        public void RunWithFrames(Calendar.PumpCallback pumpCallback, RunMode runMode, int maxSteps, bool deferDispatch, bool allowDebugging)
        {
            ModelRun run = currentRun ?? CreateRun(runMode, deferDispatch, allowDebugging);
            if (run == null)
            {
                return;
            }
            frameStarted?.Invoke(this, EventArgs.Empty);
            try
            {
                run.Clock().RunWithLimits(() =>
                {
                    frameEnded?.Invoke(this, EventArgs.Empty);
                    pumpCallback?.Invoke();
                    frameStarted?.Invoke(this, EventArgs.Empty);
                }, maxSteps, default(System.Threading.CancellationToken), null, realTimeClockRunning ? TableOption.Option1 : TableOption.Option0);
            }
            finally
            {
                frameEnded?.Invoke(this, EventArgs.Empty);
            }
            runUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Paces the current run to the wall clock: from now on RunWithFrames steps the run's
        /// calendar in real-time state, so simulated time follows elapsed time.
        /// </summary>
        public void StartRealTimeClock()
        {
            realTimeClockRunning = true;
        }

        /// <summary>
        /// Lets the current run step as fast as it can again.
        /// </summary>
        public void StopRealTimeClock()
        {
            realTimeClockRunning = false;
        }

        public bool IsRealTimeClockRunning()
        {
            return realTimeClockRunning;
        }

        /// <summary>
        /// Ends the current run, if any. A completed run first tells its logs that the simulation
        /// has ended, so they close their open records at the current time; a run cut short keeps
        /// only what it has recorded.
        /// </summary>
        public void EndRun(bool completed)
        {
            ModelRun run = currentRun;
            if (run == null)
            {
                return;
            }
            runEnding?.Invoke(this, EventArgs.Empty);
            try
            {
                if (completed)
                {
                    run.EndRun();
                    StoreRunResults(run);
                }
                runEnded?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                currentRun = null;
                realTimeClockRunning = false;
                run.Dispose();
            }
            if (completed)
            {
                runFinished?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Keeps the summary statistics a completed interactive or planning run reports, as the
        /// replications of experiments do: those of an interactive run replace the interactive
        /// results, those of a plan the run results.
        /// </summary>
        private void StoreRunResults(ModelRun run)
        {
            Descriptors.StatisticsReturnValueStore store;
            switch (run.RunMode())
            {
                case RunMode.InteractiveMode:
                    store = GetInteractiveResults();
                    break;
                case RunMode.OperationalPlanningMode:
                case RunMode.OperationalPlanningModeWithAnimation:
                    store = GetResults();
                    break;
                default:
                    return;
            }
            if (run.SiteObjectsRunSpace() == null)
            {
                return;
            }
            Bindings.StatisticsReporter reporter = new Bindings.StatisticsReporter(Name, 1);
            run.SiteObjectsRunSpace().GetReportedStatistics(reporter);
            store.ClearAll();
            BindingList<Dorvetec.Containers.StatisticsReturnValue> records = store.Records();
            foreach (Dorvetec.Containers.StatisticsReturnValue statistic in reporter.Statistics)
            {
                records.Add(statistic);
            }
        }

        /// <summary>
        /// True when the run settings ask for no risk replications: no risk analysis is run and
        /// no risk results (target risk colours) are shown.
        /// </summary>
        public bool IsRiskAnalysisDisabled()
        {
            return runSettings == null || runSettings.GetRiskReplications() <= 0;
        }

        /// <summary>
        /// The risk analysis runs as the model's first experiment, which is added when the model
        /// has none.
        /// </summary>
        private Experiment2 GetRiskAnalysisExperiment()
        {
            if (experiments.Count == 0)
            {
                return AddExperiment();
            }
            return experiments[0];
        }

        #endregion

        #region Xml

        /// <summary>
        /// Writes the content of the session's Model element: the definition, the run settings,
        /// the experiments and, with results, the run logs.
        /// </summary>
        public void WriteXml(XmlWriter writer, ItemsDocumentWriter documentWriter, ProjectInfo.ExperimentWriteDelegate writeExperiment, bool includeResults)
        {
            definition.WriteModelXml(writer, documentWriter);
            runSettings.WriteSettingsXml(writer, documentWriter);
            WriteRiskThresholdsXml(writer);
            foreach (Experiment2 experiment in experiments)
            {
                experiment.WriteXml(writer, documentWriter, writeExperiment);
            }
            modelDashboards?.WriteXml(writer, documentWriter);
            experimentDashboards?.WriteXml(writer, documentWriter);
            if (includeResults)
            {
                writer.WriteStartElement("Results");
                XmlFormatter.WriteBoolAttributeIfTrue(writer, "PlanCurrent", planResultCurrent);
                XmlFormatter.WriteBoolAttributeIfTrue(writer, "RiskCurrent", riskResultCurrent);
                statisticsCollector.WriteLogs(writer, documentWriter, "_v2");
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Reads one element of the Model element after the definition; false for elements the
        /// session does not know.
        /// </summary>
        public bool ReadBodyXml(XmlReader reader, XmlReadContext readingContext, ProjectInfo.ExperimentReadDelegate readExperiment, bool skipResults)
        {
            if (runSettings.ReadSettingsXml(reader, readingContext))
            {
                return true;
            }
            if (ReadRiskThresholdsXml(reader))
            {
                return true;
            }
            if (Experiment2.ReadExperiment(reader, readingContext, this, readExperiment) != null)
            {
                return true;
            }
            if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "DashboardReports" && GetResultSink(ResultsCategory.ModelDashboards).ReadXml(reader, readingContext))
            {
                return true;
            }
            if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "ExperimentDashboardReports" && GetResultSink(ResultsCategory.ExperimentDashboards).ReadXml(reader, readingContext))
            {
                return true;
            }
            if (skipResults)
            {
                return false;
            }
            return XmlFormatter.ReadSimpleElement(reader, "Results", attributes =>
            {
                XmlFormatter.ReadBoolAttribute(attributes, "PlanCurrent", (bool value) => planResultCurrent = value);
                XmlFormatter.ReadBoolAttribute(attributes, "RiskCurrent", (bool value) => riskResultCurrent = value);
            }, logReader => statisticsCollector.ReadLogs(logReader, readingContext));
        }

        #endregion

        #region Encryption

        /// <summary>
        /// Encrypts text with a key derived from the given key, or from the built-in one when it
        /// is null; the result is base 64.
        /// </summary>
        public static string Encrypt(string text, string key)
        {
            if (text == null)
            {
                return null;
            }
            using (Aes aes = Aes.Create())
            {
                using (Rfc2898DeriveBytes derived = new Rfc2898DeriveBytes(key ?? DefaultEncryptionKey, EncryptionSalt, 1000))
                {
                    aes.Key = derived.GetBytes(32);
                    aes.IV = derived.GetBytes(16);
                }
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(text);
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    return Convert.ToBase64String(cipher);
                }
            }
        }

        /// <summary>
        /// Reverses Encrypt with the same key; a wrong key or damaged text throws.
        /// </summary>
        public static string Decrypt(string text, string key)
        {
            if (text == null)
            {
                return null;
            }
            using (Aes aes = Aes.Create())
            {
                using (Rfc2898DeriveBytes derived = new Rfc2898DeriveBytes(key ?? DefaultEncryptionKey, EncryptionSalt, 1000))
                {
                    aes.Key = derived.GetBytes(32);
                    aes.IV = derived.GetBytes(16);
                }
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] cipher = Convert.FromBase64String(text);
                    byte[] plain = decryptor.TransformFinalBlock(cipher, 0, cipher.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        #endregion

        #region Run data

        /// <summary>
        /// The seize dependencies of the model (which entity follows which on a resource); made
        /// on first use. Runs index them and add what they learn.
        /// </summary>
        public AllocationDependencyList GetSeizeDependencies()
        {
            if (seizeDependencies == null)
            {
                seizeDependencies = new AllocationDependencyList(definition);
            }
            return seizeDependencies;
        }

        /// <summary>
        /// The routing dependencies of the model (which entity follows which on a node list); made
        /// on first use.
        /// </summary>
        public RoutingDependencyList GetRoutingDependencies()
        {
            if (routingDependencies == null)
            {
                routingDependencies = new RoutingDependencyList(definition);
            }
            return routingDependencies;
        }

        /// <summary>
        /// The resource list requirements of the model (which resource an entity must seize from a
        /// list); runs index them and add what they learn.
        /// </summary>
        public BindingList<AllocationModel.ResourceListRequirement> GetResourceListRequirements()
        {
            return resourceListRequirements;
        }

        /// <summary>
        /// The node list requirements of the model (which node an entity must be routed to).
        /// </summary>
        public BindingList<AllocationModel.NodeListRequirement> GetNodeListRequirements()
        {
            return nodeListRequirements;
        }

        /// <summary>
        /// Starts a new result set for the run mode being announced: plan modes get a new plan
        /// result set, the other modes a new result set; each is stamped with the UTC time.
        /// </summary>
        private void StartResultSet(RunMode runMode)
        {
            if (runMode == RunMode.OperationalPlanningMode || runMode == RunMode.OperationalPlanningModeWithAnimation)
            {
                planResultSetId = Guid.NewGuid();
                planResultSetTime = DateTime.UtcNow;
            }
            else
            {
                resultSetId = Guid.NewGuid();
                resultSetTime = DateTime.UtcNow;
            }
        }

        public Guid GetPlanResultSetId()
        {
            return planResultSetId;
        }

        public DateTime GetPlanResultSetTime()
        {
            return planResultSetTime;
        }

        public Guid GetResultSetId()
        {
            return resultSetId;
        }

        public DateTime GetResultSetTime()
        {
            return resultSetTime;
        }

        /// <summary>
        /// The currency settings of the model (its currency filter), made on first use.
        /// </summary>
        public CallbackSource GetCurrencyFilter()
        {
            if (currencyFilter == null)
            {
                currencyFilter = new CallbackSource(definition);
            }
            return currencyFilter;
        }

        /// <summary>
        /// Records that the definition changed in a way that is saved with it (settings held by the
        /// model's run setup), so the project counts as changed.
        /// </summary>
        public void SaveDefinition()
        {
            project?.RaiseModelChanged(this);
        }

        /// <summary>
        /// The timings that profiled runs of the model collect (reset when such a run starts).
        /// </summary>
        public global::Scheduling.ProfileData GetProfileData()
        {
            if (profileData == null)
            {
                profileData = new global::Scheduling.ProfileData();
            }
            return profileData;
        }

        private global::Routing.PerformanceRecorder profiler;

        /// <summary>
        /// The simulation-time against wall-clock samples that profiled runs of the model record
        /// (cleared when such a run starts).
        /// </summary>
        internal global::Routing.PerformanceRecorder GetProfiler()
        {
            if (profiler == null)
            {
                profiler = new global::Routing.PerformanceRecorder();
            }
            return profiler;
        }

        /// <summary>
        /// True when profiling is switched off for the model, even where a run asks for a profile
        /// report.
        /// </summary>
        public bool IsProfileDisabled()
        {
            return profileDisabled;
        }

        public void SetProfileDisabled(bool value)
        {
            profileDisabled = value;
        }

        /// <summary>
        /// The dashboards of the given kind, made when first asked for; they are saved with the
        /// model.
        /// </summary>
        public App.Collections.DashboardStoreBase GetResultSink(ResultsCategory category)
        {
            if (category == ResultsCategory.ExperimentDashboards)
            {
                return experimentDashboards ??= new Properties2.ExperimentDashboardReports(this);
            }
            return modelDashboards ??= new Properties2.ModelDashboardReports(this);
        }

        /// <summary>
        /// The summary statistics reported by the model's interactive run, made when first asked
        /// for.
        /// </summary>
        public Descriptors.StatisticsReturnValueStore GetInteractiveResults()
        {
            return interactiveResults ??= new Descriptors.StatisticsReturnValueStore(this);
        }

        /// <summary>
        /// The summary statistics reported by the model's planning runs, made when first asked
        /// for.
        /// </summary>
        public Descriptors.StatisticsReturnValueStore GetResults()
        {
            return results ??= new Descriptors.StatisticsReturnValueStore(this);
        }

        /// <summary>
        /// The breakpoints set on the steps and objects of the model; interactive runs stop at
        /// them.
        /// </summary>
        public List<BreakpointItem> GetBreakpoints()
        {
            return breakpoints;
        }

        /// <summary>
        /// True when no experiment of the model has the name (letter case ignored); otherwise the
        /// reason goes to error.
        /// </summary>
        public bool IsUniqueExperimentName(string name, ref string error)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                error = "The experiment name cannot be empty.";
                return false;
            }
            foreach (Experiment2 experiment in experiments)
            {
                if (string.Equals(experiment.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    error = string.Format("An experiment named '{0}' already exists in the model '{1}'.", name, Name);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when the session holds a model that can run.
        /// </summary>
        public bool IsRunnable()
        {
            return definition != null && !disposed;
        }

        #endregion

        #region Warnings and trace

        /// <summary>
        /// True when a run was told to stop reporting this warning (the same identifier and
        /// location trail).
        /// </summary>
        public bool HasSuppressedWarning(RuntimeWarning warning)
        {
            return warning != null && suppressedWarnings.Contains(warning);
        }

        /// <summary>
        /// Stops reporting the warning: on the placed instance it was raised in when there is one,
        /// otherwise for the whole model.
        /// </summary>
        public void AddSuppressedWarning(RuntimeWarning warning, IExportContext2 instance)
        {
            if (warning == null)
            {
                return;
            }
            if (instance != null)
            {
                instance.SuppressWarning(warning);
                return;
            }
            suppressedWarnings.Add((RuntimeWarning)warning.Clone());
        }

        public void ClearSuppressedWarnings()
        {
            suppressedWarnings.Clear();
        }

        /// <summary>
        /// Trace the resolution of table rows.
        /// </summary>
        public bool IsTraceResolveTableRow()
        {
            return traceResolveTableRow;
        }

        public void SetTraceResolveTableRow(bool value)
        {
            traceResolveTableRow = value;
        }

        /// <summary>
        /// Trace at the level of single steps.
        /// </summary>
        public bool IsStepLevelTrace()
        {
            return stepLevelTrace;
        }

        public void SetStepLevelTrace(bool value)
        {
            stepLevelTrace = value;
        }

        /// <summary>
        /// Trace at the level of processes.
        /// </summary>
        public bool IsProcessLevelTrace()
        {
            return processLevelTrace;
        }

        public void SetProcessLevelTrace(bool value)
        {
            processLevelTrace = value;
        }

        /// <summary>
        /// True while the user steps the model coarsely: each entity transfer is reported as a
        /// message, and the run stops at the next step after it (see <see cref="LogMessage"/>).
        /// </summary>
        public bool IsCoarseStepping()
        {
            return coarseStepping;
        }

        public void SetCoarseStepping(bool value)
        {
            coarseStepping = value;
        }

        /// <summary>
        /// Records a message of the running model for the user (such as where an entity went
        /// while stepping); the run stops at its next step while a message is pending, and the
        /// message is traced there.
        /// </summary>
        public void LogMessage(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                pendingMessage = message;
            }
        }

        /// <summary>
        /// True while a message waits to be shown.
        /// </summary>
        public bool IsMessagePending()
        {
            return pendingMessage != null;
        }

        /// <summary>
        /// The message waiting to be shown; null when there is none.
        /// </summary>
        public string PendingMessage => pendingMessage;

        public void ClearPendingMessage()
        {
            pendingMessage = null;
        }

        public void AddTraceHandler(Action<double, Definitions.TokenRunSpace2, ScopeKind, string> handler)
        {
            traceHandlers += handler;
        }

        public void RemoveTraceHandler(Action<double, Definitions.TokenRunSpace2, ScopeKind, string> handler)
        {
            traceHandlers -= handler;
        }

        /// <summary>
        /// Hands a trace line of a run of this model to the trace handlers of the session.
        /// </summary>
        public void RaiseTrace(double time, Definitions.TokenRunSpace2 token, ScopeKind scope, string message)
        {
            traceHandlers?.Invoke(time, token, scope, message);
        }

        public void AddWarningHandler(EventHandler<WarningEventArgs> handler)
        {
            warningRaised += handler;
        }

        public void RemoveWarningHandler(EventHandler<WarningEventArgs> handler)
        {
            warningRaised -= handler;
        }

        /// <summary>
        /// Hands a runtime warning of a run of this model to the warning handlers of the session;
        /// a handler may mark it handled.
        /// </summary>
        public void RaiseResult(ModelRun run, WarningEventArgs args)
        {
            warningRaised?.Invoke(run, args);
        }

        public void AddRuntimeErrorHandler(TraceCallback handler)
        {
            runtimeErrorHandlers += handler;
        }

        public void RemoveRuntimeErrorHandler(TraceCallback handler)
        {
            runtimeErrorHandlers -= handler;
        }

        /// <summary>
        /// Hands a runtime error of a run of this model to the error handlers of the session.
        /// </summary>
        public void traceCallback(double time, ExecutionContext context, ObjectInstance instance, PropertyInstance property, string message, ElementRunSpace foreignElementRunSpace)
        {
            runtimeErrorHandlers?.Invoke(time, context, instance, property, message, foreignElementRunSpace);
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            currentRun?.Dispose();
            currentRun = null;
            foreach (Experiment2 experiment in experiments.ToArray())
            {
                experiment.Dispose();
            }
            experiments.Clear();
            statisticsCollector.ClearAllLogs();
            interactiveStatisticsCollector.ClearAllLogs();
        }

        #endregion
    }
}
