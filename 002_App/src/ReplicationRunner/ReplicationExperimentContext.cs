/*
 * Drives distributed replications of one experiment. For each request it gathers scenario control
 * values, response expressions and per-scenario imported table data, packs them with run settings
 * from the experiment session, and hands the request to the replication runner. The runner's
 * callback pushes every returned message into a blocking queue, and WaitForResults drains that
 * queue, forwarding start, progress and completion messages to the session until a
 * ReplicationResult arrives. Imported table data goes into delete-on-close temporary files, cached
 * by table, binding, configuration, scenario and import folder, so scenarios needing the same data
 * share one file. The cached streams, the proxy experiment and the import and export helpers stay
 * alive until Dispose releases them and the temporary files go away.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;

using Dorvetec.DorvetecEnums;

using GalteZa;
using GalteZa.Extensions;

using DorvetecReplicationRunnerContracts;

using AddInLoading;
using AllocationModel;
using App.Collections;
using App.Experiments;
using Bindings;
using ComponentExtensions;
using Constraints;
using Descriptors;
using Experimentation;
using Localization;
using ModelElements;
using Properties2;
using Support;
using Tables;
using Xml;
using StringExtensions = ComponentExtensions.StringExtensions;

namespace ReplicationRunner
{
    /// <summary>
    /// Callers submit replications and then call WaitForResults, which returns one result per call
    /// in the order the runner delivers them.
    /// </summary>
    internal class ReplicationExperimentContext : IExperimentationContext, IDisposable
    {
        /// <summary>
        /// Session that supplies run settings and output locations for each request and receives
        /// every report, event and log message this context produces.
        /// </summary>
        private readonly ExperimentSession replicationRunnerEngine;
        /// <summary>
        /// Proxy around the caller's experiment, bound to the UI synchronization context.
        /// Experiment exposes it, each result is built on it, and it is disposed with this context.
        /// </summary>
        private readonly ExperimentProxy experimentClone;
        private readonly IReplicationRunner distributedCommunicationManager; // Responsible for dispatching and receiving replication communications.
        private readonly SynchronizationContext uiContext;
        /// <summary>
        /// Passed to the runner with every request and read through Cancelled when a result comes
        /// back.
        /// </summary>
        private readonly CancellationToken cancellationToken;
        /// <summary>
        /// Bit flags that choose which kinds of data each replication generates; Flag1, Flag2 and
        /// Flag4 map to standard, plan and table-target data in every request.
        /// </summary>
        private readonly ReplicationFlags replicationFlags;
        private readonly bool disableRandomness;
        private readonly bool allowExportAtEndOfReplicationForRiskAnalysis;
        /// <summary>
        /// When true, SubmitReplication rejects replication numbers above the scenario's required
        /// count; numbers below 1 are rejected either way.
        /// </summary>
        private readonly bool enforceReplicationLimit;
        /// <summary>
        /// True when the model has any import script whose run frequency is Once. This turns on
        /// per-scenario import folders in SubmitReplication.
        /// </summary>
        private readonly bool supportsDataImportDataConnectors;
        /// <summary>
        /// True when any export script runs after a replication; then every submission creates a
        /// fresh export folder for its request.
        /// </summary>
        private readonly bool supportsDataExportDataConnectors;

        /// <summary>
        /// Maps a scenario to its import script data folder and reports whether that folder is new,
        /// which decides whether import scripts run.
        /// </summary>
        private readonly ImportPathResolver importPathResolver;
        private readonly ExportSession exportSession;

        /// <summary>
        /// Guards Dispose so resources are released at most once.
        /// </summary>
        private bool isDisposed;

        private readonly Dictionary<CacheKey, TableImportResult> tableImportStreams = new Dictionary<CacheKey, TableImportResult>();    // Cache of imported table data.

        /// <summary>
        /// Filled by the runner's callback and drained by WaitForResults. The concurrent queue
        /// keeps messages in arrival order, and Take blocks until one is available.
        /// </summary>
        private readonly BlockingCollection<ReplicationMessage> receivedResultsQueue = new BlockingCollection<ReplicationMessage>(new ConcurrentQueue<ReplicationMessage>());

        /// <summary>
        /// The experiment must be an Experiment2, because its model session is reached through
        /// casts that throw otherwise. The runner's Message event is subscribed here so runner
        /// messages reach the session log.
        /// </summary>
        public ReplicationExperimentContext(
            ExperimentSession replicationRunnerEngine,
            IExperiment experiment,
            SynchronizationContext uiContext, 
            CancellationToken cancellationToken, 
            IReplicationRunner distributedCommunicationManager,
            ReplicationFlags replicationFlags,
            bool disableRandomness,
            bool allowExportAtEndOfReplicationForRiskAnalysis,
            bool enforceReplicationLimit)
        {
            this.uiContext = uiContext;
            this.cancellationToken = cancellationToken;
            this.replicationRunnerEngine = replicationRunnerEngine;
            this.replicationFlags = replicationFlags;
            this.disableRandomness = disableRandomness;
            this.allowExportAtEndOfReplicationForRiskAnalysis = allowExportAtEndOfReplicationForRiskAnalysis;
            experimentClone = new ExperimentProxy(experiment, this.uiContext);

            this.distributedCommunicationManager = distributedCommunicationManager;
            this.distributedCommunicationManager.Message += OnMessage;

            this.enforceReplicationLimit = enforceReplicationLimit;
            importPathResolver = new ImportPathResolver(((Experiment2)experiment).GetModelSession().GetObjectDefinition());
            exportSession = new ExportSession(((Experiment2)experiment).GetModelSession().GetObjectDefinition());
            // Example: a model with one import script set to run Once makes this true, while
            // scripts with any other frequency leave it false.
            supportsDataImportDataConnectors = ((Experiment2)experiment).GetModelSession().GetObjectDefinition().GetPropertyBag().Any((ImportScript s) => s.GetRunFrequency() == Dorvetec.DorvetecEnums.RunFrequency.Once);
            supportsDataExportDataConnectors = ((Experiment2)experiment).GetModelSession().GetObjectDefinition().GetExportScripts().Any((ExportScript s) => s.GetRunAfterReplication());
        }

        #region Public Properties

        /// <summary>
        /// Counts requests handed to the runner. It grows only after a submission has built and
        /// dispatched its request, so a call that throws leaves it unchanged.
        /// </summary>
        public int SubmittedReplicationCount { get; private set; }

        /// <summary>
        /// Copied into every request at submission time, so set it before calling SubmitReplication
        /// for the replication it applies to.
        /// </summary>
        public int InputSampleIndex { get; set; }

        /// <summary>
        /// Converted to an array for each request; null sends no samples.
        /// </summary>
        public InputSampleCollection InputParameterSamples { get; set; }

        /// <summary>
        /// Returns the proxy, not the experiment passed to the constructor.
        /// </summary>
        public IExperiment Experiment => experimentClone;

        public int NumberOfSimultaneousReplications => distributedCommunicationManager.NumberOfSimultaneousReplications;

        #endregion

        #region Private Properties

        /// <summary>
        /// Checked in WaitForResults so that a result received after cancellation is reported as
        /// progress instead of completion or failure.
        /// </summary>
        private bool Cancelled => cancellationToken.IsCancellationRequested;

        /// <summary>
        /// Returns the temp file details of imported data for one table and scenario. It returns
        /// null when the table's current data can be used as is or the requested binding does not
        /// exist. A null binding name falls back to the table's current import binding, and each
        /// distinct CacheKey is imported at most once per context.
        /// </summary>
        private TableImportFileInfo? RetrieveTableResults(
            BoundTable table, 
            string tableBindingConfiguration, 
            string dataConnectorConfigurationValue,
            ObjectInstance scenario, 
            IAddInDataCache addInDataCache,
            string importScriptDataFolder,
            bool executeTableImport,
            Func<string, Func<Stream>> getOpenTableInMemoryGridDataRecordsStreamByNameFunc)
        {
            if (tableBindingConfiguration == null)
            {
                tableBindingConfiguration = table.ImportBinding?.Name;
            }

            // An unknown binding name is reported through HandleMessage and the table gets no data
            // file.
            if (!table.GetImportBindings().Any(tableBinding1 => tableBinding1.Name == tableBindingConfiguration))
            {
                HandleMessage(string.Format(ResourceStrings.ExperimentImportBindingNotFound(), tableBindingConfiguration ?? "[Default]", table.Name));
                return null;
            }

            bool isActiveConfiguration;
            // Decides whether the requested connector configuration is the one already in use.
            // '[Default]' matches only when the connector has no active configuration, and any
            // other name must equal the active configuration's name ignoring case. A binding
            // without a connector never matches.
            if (table.ImportBinding.Connector != null)
            {
                if (dataConnectorConfigurationValue != "[Default]")
                {
                    ImporterConfiguration activeConfiguration = table.ImportBinding.Connector.GetActiveConfiguration();
                    isActiveConfiguration = activeConfiguration != null && StringExtensions.IsSameIgnoreCaseAlt(activeConfiguration.GetConfigurationName(), dataConnectorConfigurationValue);
                }
                else
                {
                    isActiveConfiguration = table.ImportBinding.Connector.GetActiveConfiguration() == null;
                }
            }
            else
            {
                isActiveConfiguration = false;
            }

            // The binding counts as active when it is the table's current import binding or when
            // no binding was named. A null configuration counts as the default.
            var isActiveBinding = StringExtensions.IsSameIgnoreCaseAlt(tableBindingConfiguration, table.ImportBinding?.Name) || tableBindingConfiguration == null;
            var isActiveOrDefaultConfiguration = dataConnectorConfigurationValue == null | isActiveConfiguration;

            NamedDataBinding bindingToUse = table.GetImportBindings().FirstOrDefault(s => StringExtensions.IsSameIgnoreCaseAlt(s.Name, tableBindingConfiguration));

            // Data is scenario specific when the binding reads a column named by the configuration
            // value, or when its grid data importer needs the scenario's local records.
            var usesConfigurationColumn = bindingToUse?.IsColumnAvailable(dataConnectorConfigurationValue) ?? false;
            var usesScenarioInstance = (bindingToUse?.Connector as GridDataImporter)?.Definition()?.IsLocalRecordsRequired() ?? false;
            var isScenarioSpecific = usesConfigurationColumn | usesScenarioInstance;

            var instanceName = scenario.InstanceName;
            // Blanking the instance name for data that does not vary by scenario maps every
            // scenario to one cache entry. Example: scenarios S1 and S2 both asking for binding B
            // with no configuration produce the same key, so S2 reuses the file imported for S1.
            if (!isScenarioSpecific)
            {
                instanceName = string.Empty;
            }

            var key = new CacheKey(table, tableBindingConfiguration, dataConnectorConfigurationValue, instanceName, importScriptDataFolder);

            // The table's loaded data is used and no file is sent when three things hold: the
            // table already has the requested binding and configuration, there is no import
            // folder, and the data is not scenario specific or no scenario instance was given. The
            // null cache entry makes the 'no need to import' message appear once per key.
            if (isActiveBinding & isActiveOrDefaultConfiguration && importScriptDataFolder == null)
            {
                if (!isScenarioSpecific || scenario == null)
                {
                    if (!tableImportStreams.ContainsKey(key))
                    {
                        CheckIfNoImportDataResultsAvailable();
                        HandleMessage(string.Format(ResourceStrings.ExperimentNoNeedToImport(), tableBindingConfiguration ?? "[Default]", dataConnectorConfigurationValue ?? "[Default]", table.Name));
                        tableImportStreams[key] = null;
                    }

                    return null;
                }
            }

            // On a cache miss, the table's import scripts run first only when the caller passes
            // executeTableImport. The import result is cached even when it carries an error
            // message.
            if (!tableImportStreams.TryGetValue(key, out TableImportResult results))
            {
                if (executeTableImport)
                {
                    table.Parent.GetPropertyBag().ImportAll(table.Name, table.Parent, TableImportReason.PreviewDataPreloadIsOff, scenario, importScriptDataFolder,
                        message => WriteLogMessage(string.Format(ResourceStrings.OutputMessageDataImportRunningTableImportingScenario(), scenario.InstanceName, message, table.Name)));
                }

                CheckIfNoImportDataResultsAvailable();
                // HandleMessage is passed as the log writer, so import progress lines are both
                // raised to the session and logged.
                results = ImportTableData(table, tableBindingConfiguration, dataConnectorConfigurationValue, scenario, HandleMessage, addInDataCache, importScriptDataFolder, getOpenTableInMemoryGridDataRecordsStreamByNameFunc);
                tableImportStreams[key] = results;
            }

            // Every field comes from the cached result, so repeated requests for one key get the
            // same file path and id.
            return new TableImportFileInfo
            {
                dataFilePath = results.TempFilePath,
                dataFileId = results.FileId.ToString(),
                additionalInfo = results.ErrorMessage
            };
        }

        /// <summary>
        /// It runs just before an entry is added to the cache, so the per-scenario imports message
        /// appears only while the cache is still empty, once per context.
        /// </summary>
        private void CheckIfNoImportDataResultsAvailable()
        {
            if (tableImportStreams.Count == 0)
            {
                HandleMessage(ResourceStrings.ExperimentNowRunningPerScenarioImports());
            }
        }

        // We have to prepare an input file to do this.
        private static TableImportResult ImportTableData(
            BoundTable table, 
            string tableBindingConfiguration,
            string dataConnectorConfigurationValue,
            ObjectInstance scenario,
            Action<string> writeLogMessage,
            IAddInDataCache addInDataCache, 
            string importScriptDataFolder,
            Func<string, Func<Stream>> getOpenTableInMemoryGridDataRecordsStreamByNameFunc)
        {
            // Writes the table's imported records into a new temporary file and returns it with a
            // fresh id. The first FileStream is opened delete-on-close and kept in the result, so
            // the file lives until that stream is disposed. The second, write-only stream shares
            // read, write and delete access so it can open the same file alongside the first, and
            // it is closed before returning.
            var streamGuid = Guid.NewGuid();
            var tempFilePath = TempFolder.Default.GetTempFilePathWithExtension(".tmp");
            FileStream fileStream = new FileStream(tempFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite, 512, FileOptions.DeleteOnClose);
            var errorMessage = string.Empty;
            using (var stream = new FileStream(tempFilePath, FileMode.Open,
                FileAccess.Write, FileShare.Read|FileShare.Write|FileShare.Delete, 512, FileOptions.None))
            {
                writeLogMessage($"Importing data for binding '{tableBindingConfiguration??"[Default]"}' with configuration '{dataConnectorConfigurationValue ?? "[Default]"}' on table '{table.Name}'");

                var importTableBinding = table.GetImportBindings().FirstOrDefault(s => StringExtensions.IsSameIgnoreCaseAlt(s.Name, tableBindingConfiguration));
                int importCount = 0;

                // An exception from the import is caught, logged and returned as ErrorMessage. The
                // record count then stays 0, and the closing 'Imported' line still reports that 0.
                try
                {
                    importCount = table.ImportFromStream(importTableBinding, dataConnectorConfigurationValue, stream, TableImportReason.PreviewDataPreloadIsOff, ValueSource.Source1, addInDataCache, scenario, importScriptDataFolder, getOpenTableInMemoryGridDataRecordsStreamByNameFunc);
                }
                catch(Exception ex)
                {
                    errorMessage = $"Failed to import data for binding '{tableBindingConfiguration}' on table '{table.Name}'. Exception message: {ex.Message}";
                    writeLogMessage(errorMessage);
                }

                var message = $"Imported data for binding '{tableBindingConfiguration??"[Default]"}' with configuration '{dataConnectorConfigurationValue ?? "[Default]"}' on table '{table.Name}'. Imported {importCount} records.";
                writeLogMessage(message);
            }

            // The returned DataStream owns the temporary file; disposing this context disposes it,
            // which deletes the file.
            return new TableImportResult()
            {
                DataStream = fileStream,
                TempFilePath = tempFilePath,
                FileId = streamGuid,
                ErrorMessage = errorMessage
            };
        }

       
        private static string GetDataConnectorConfigurationValue(IScenario scenario, ImporterItem dataConnectorConfiguration)
        {
            //If it has no configurations pass null
            //Otherwise pass the one in the scenario.
            var dataConnectorConfigurationValue = scenario.DataConnectorConfigurationValues[dataConnectorConfiguration.Name];
            if (dataConnectorConfiguration.GetConfigurations().Count==0)
            {
                dataConnectorConfigurationValue = null;
            }
            return dataConnectorConfigurationValue;
        }

        #endregion

        /// <summary>
        /// Builds a replication request for the scenario and submits it to the replication runner.
        /// </summary>
        public void SubmitReplication(IScenario sentScenario, int replicationNumber, object waitCallbackState)
        {
            // Because && binds tighter than ||, numbers below 1 always throw, and the upper bound
            // applies only when the limit is enforced. Example: with 5 replications required,
            // number 6 throws when enforceReplicationLimit is true and is accepted when it is
            // false.
            if (replicationNumber < 1 || enforceReplicationLimit && replicationNumber > sentScenario.ReplicationsRequired)
                throw new ArgumentOutOfRangeException(nameof(replicationNumber), replicationNumber, "ReplicationNumber must be from 1 to IScenario.ReplicationsRequired, which is currently " + sentScenario.ReplicationsRequired);

            // The scenario start is reported before the request is built, so it is reported even
            // if building the request then throws.
            replicationRunnerEngine.ReportScenarioStart(sentScenario, replicationNumber);

            // Now we have to create the request that we're going to send down.
            var runReplicationRequestControls = new List<RunReplicationRequestControl>();
            // Each control can add two entries. It sends its scenario value when its grid object
            // class name matches the experiment control resource name, and a units entry when the
            // scenario holds a matching unitized numeric property.
            foreach (var control in sentScenario.Experiment.Controls)
            {
                if ((control as ExperimentControl).GetGridObjectClassName() == ResourceStrings.ExperimentControlName())
                {
                    runReplicationRequestControls.Add(new RunReplicationRequestControl()
                    {
                        Name = control.Name,
                        Value = sentScenario.ControlValues[control.Name]
                    });
                }

                // The property is found by name ignoring case; a scenario that is not a
                // ScenarioInstance adds no units entry.
                if ((sentScenario as ScenarioInstance)?.propertyGroup.Find(p => StringExtensions.IsSameIgnoreCaseAlt(p.Name, control.Name), FactoryFlag.Flag0)
                    is UnitizedNumericProperty unitizedProperty)
                {
                    // Only properties whose unit type differs from the default value send a units
                    // entry. The entry is named through ToUnitsPropertyName and holds the unit
                    // name for the property's integer value.
                    if (unitizedProperty.GetUnitType() != default)
                    {
                        runReplicationRequestControls.Add(new RunReplicationRequestControl()
                        {
                            Name = NumericProperty.ToUnitsPropertyName(control.Name),
                            Value = UnitConversions.UnitName(unitizedProperty.GetUnitType(), unitizedProperty.GetIntegerValue())
                        });
                    }
                }
            }

            var runReplicationResponseRequests = new List<RunReplicationResponseRequest>();
            // A null response collection sends an empty list instead of failing.
            if (sentScenario.Experiment.Responses != null)
            {
                foreach (var r in sentScenario.Experiment.Responses)
                {
                    runReplicationResponseRequests.Add(new RunReplicationResponseRequest()
                    {
                        Name = r.Name,
                        Expression = r.Expression,
                        DisplayName = r.DisplayName
                    });
                }
            }

            var runReplicationRequestTableDatas = new List<RunReplicationRequestTableData>();

            // Lets a table import open data already prepared for another table in this request. It
            // searches only the entries added so far, so only tables handled earlier in the loop
            // below can be found, and it returns null for any other name. Each call of the
            // returned factory opens a new read-only stream on that table's temp file.
            Func<Stream> GetOpenTableInMemoryGridDataRecordsStreamByNameFunc(string tableName)
            {
                foreach (var tableData in runReplicationRequestTableDatas)
                {
                    if (tableData.TableName == tableName)
                    {
                        return () => new FileStream(tableData.DataFileName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete, 512, FileOptions.None);
                    }
                }

                return null;
            }

            // Table data is prepared only for experiments of type Experiment2; any other
            // experiment sends a request with no table data.
            if (sentScenario.Experiment is Experiment2 experiment)
            {
                string importScriptDataFolder = null;
                bool importPathIsNew = false;
                bool runImportScripts = false;
                // With Once import scripts present, the resolver supplies the scenario's import
                // folder. A new folder means import scripts must run before tables are read from
                // it.
                if (supportsDataImportDataConnectors)
                {
                    importScriptDataFolder = importPathResolver.GetImportPath(sentScenario, out importPathIsNew);
                    runImportScripts = importPathIsNew;
                }

                // One add-in data cache is shared by every table import for this request and
                // disposed when they finish.
                using (var addInDataCache = new AddInDataCache())
                {
                    // Prepare the imported table data that the executor reads for each table.
                    foreach (var table in experiment.GetModelSession().GetObjectDefinition().GetScheduleHelper().Where((BoundTable s) => s.GetAutoImportActive()).ToArray())
                    {
                        string dataConnectorConfigurationValue = null;
                        if (table.ImportBinding?.Connector != null && table.ImportBinding.Connector.GetConfigurations().Count > 0)
                        {
                            dataConnectorConfigurationValue = GetDataConnectorConfigurationValue(sentScenario, table.ImportBinding.Connector);
                        }

                        bool usesConfigurationColumn = table.ImportBinding?.IsColumnAvailable(dataConnectorConfigurationValue) ?? false;
                        bool usesScenarioInstance = (table.ImportBinding?.Connector as GridDataImporter)?.Definition()?.IsLocalRecordsRequired() ?? false;

                        // A table with exactly one binding reads the same data for every scenario
                        // when it also has no connector configurations, no configuration column,
                        // no scenario-local records and no import folder. Such a table is skipped
                        // and sends no table data.
                        if (table.GetImportBindings().Count() == 1)
                        {
                            int? configurationCount = table.ImportBinding?.Connector?.GetConfigurations().Count;
                            if ((configurationCount ?? 0) == 0 && !usesConfigurationColumn && !usesScenarioInstance && importScriptDataFolder == null)
                            {
                                continue;
                            }
                        }

                        // The scenario's chosen binding is used only when the table has two or
                        // more bindings. With one binding, that binding's name is forced; with
                        // none, the name becomes null.
                        var tableBindingConfiguration = sentScenario.TableBindingValues[table.Name];
                        if (table.GetImportBindings().Count() == 1)
                        {
                            tableBindingConfiguration = table.ImportBinding?.Name;
                        }
                        else if (table.GetImportBindings().Count() == 0)
                        {
                            tableBindingConfiguration = null;
                        }

                        // The configuration value is re-read from the chosen binding's connector,
                        // which can differ from the table's current binding used above.
                        if (tableBindingConfiguration != null)
                        {
                            var importTableBinding = table.GetImportBindings().FirstOrDefault(s => StringExtensions.IsSameIgnoreCaseAlt(s.Name, tableBindingConfiguration));
                            if (importTableBinding != null && importTableBinding.Connector?.GetConfigurations().Count > 0)
                            {
                                dataConnectorConfigurationValue = GetDataConnectorConfigurationValue(sentScenario, importTableBinding.Connector);
                            }
                        }

                        // A table is processed when any of these holds: a binding or configuration
                        // name is given, the binding uses a configuration column, it needs
                        // scenario-local records, or there is an import folder.
                        if ((!string.IsNullOrWhiteSpace(tableBindingConfiguration) || !string.IsNullOrWhiteSpace(dataConnectorConfigurationValue)) | usesConfigurationColumn | usesScenarioInstance || importScriptDataFolder != null)
                        {
                            // ImportAll, called with no table name, runs at most once per
                            // submission. It runs on the first table handled with a new import
                            // folder, and then runImportScripts is cleared.
                            if (importPathIsNew)
                            {
                                if (runImportScripts)
                                {
                                    table.Parent.GetPropertyBag().ImportAll(null, table.Parent, TableImportReason.PreviewDataPreloadIsOff, (ObjectInstance)sentScenario, importScriptDataFolder,
                                        message => WriteLogMessage(string.Format(ResourceStrings.OutputMessageDataImportRunningTablesImportingScenario(), sentScenario.Name, message)));
                                    runImportScripts = false;
                                }
                            }

                            // importPathIsNew also tells RetrieveTableResults whether to run the
                            // table's own imports on a cache miss. A null result adds no table
                            // data.
                            var p = RetrieveTableResults(table, tableBindingConfiguration, dataConnectorConfigurationValue, sentScenario as ScenarioInstance, addInDataCache, importScriptDataFolder, importPathIsNew, GetOpenTableInMemoryGridDataRecordsStreamByNameFunc);
                            if (p.HasValue)
                            {
                                runReplicationRequestTableDatas.Add(new RunReplicationRequestTableData
                                {
                                    TableName = table.Name,
                                    DataFileName = p.Value.dataFilePath,
                                    DateFileNameID = p.Value.dataFileId,
                                    AdditionalErrorInfo = p.Value.additionalInfo

                                });
                            }
                        }
                    }
                }
            }

            var startingTime = replicationRunnerEngine.EndTime;
            var endingTime = replicationRunnerEngine.RunLengthHours;
            var warmupTime = replicationRunnerEngine.WarmupHours;
            var updateIntervalTime = replicationRunnerEngine.ConfidenceLevel;
            var confidenceInterval = replicationRunnerEngine.ConfidenceIntervalType;
            var upperPercentile = replicationRunnerEngine.ReplicationCount;
            var lowerPercentile = replicationRunnerEngine.ThreadCount;
            var sendWarnings = replicationRunnerEngine.ExportEnabled;
            RunReplicationActiveTableExportBinding[] modelObjectActiveTableExportBindings = null;
            // The binding array stays null when the session has no dictionary or no entry for this
            // scenario.
            replicationRunnerEngine.TableExportBindings?.TryGetValue(sentScenario.Name, out modelObjectActiveTableExportBindings);

            RunReplicationActiveExportDataConnectorConfiguration[] modelObjectActiveActiveExportDataConnectorConfiguration = null;
            replicationRunnerEngine.DataConnectorConfigurations?.TryGetValue(sentScenario.Name, out modelObjectActiveActiveExportDataConnectorConfiguration);

            // A new export folder is created for every submission when after-replication export
            // scripts exist.
            string exportScriptDataFolderSource = supportsDataExportDataConnectors ? exportSession.CreateExportFolder() : null;


            // Create a unique replication request object based on the configuration of the replicationrunnerengine configuration.
            var runReplicationRequest = new RunReplicationRequest()
            {
                // Communication information
                ID = Guid.NewGuid().ToString(),
                ProjectPath = replicationRunnerEngine.OutputDirectory,
                ProjectName = replicationRunnerEngine.ModelName,
                FileName = replicationRunnerEngine.ExperimentName,
                FileNameID = replicationRunnerEngine.ExperimentId.ToString(),

                // Model experiment info
                ModelName = sentScenario.Experiment.Model.Name,
                ExperimentName = sentScenario.Experiment.Name,
                ScenarioName = sentScenario.Name,
                ReplicationNumber = replicationNumber,
                ReplicationsRequired = sentScenario.ReplicationsRequired,

                ResultSetId = replicationRunnerEngine.ModelId,

                ResultSetTimeStampUtc = replicationRunnerEngine.StartingTime,

                // Statistical settings
                ConfidenceInterval = ConfidenceIntervalExtensions.ToPercent(confidenceInterval),
                UpperPercentile = upperPercentile,
                LowerPercentile = lowerPercentile,

                // Simulation settings
                StartingTime = startingTime,
                EndingTimeHours = endingTime,
                WarmupTimeInHours = warmupTime,
                UpdateIntervalInHours = updateIntervalTime,

                // Per-replication changes
                Controls = runReplicationRequestControls?.ToArray(),
                Responses = runReplicationResponseRequests?.ToArray(),
                TableData = runReplicationRequestTableDatas?.ToArray(),

                SupportFiles = replicationRunnerEngine.SupportFiles?.Select(t => new RunReplicationSupportFile { SupportFilePath = Path.Combine(replicationRunnerEngine.OutputDirectory, t) }).ToArray(),

                InputParameterSamples = this.InputParameterSamples?.ToArray(),
                InputParameterSamplesIndex = this.InputSampleIndex,

                DisableRandomness = disableRandomness,

                SendWarnings = sendWarnings,
              
                GenerateStandardData = replicationFlags.HasFlag(ReplicationFlags.Flag1),
                GeneratePlanData = replicationFlags.HasFlag(ReplicationFlags.Flag2),
                GenerateTableTargetData = replicationFlags.HasFlag(ReplicationFlags.Flag4),

                AllowExportAtEndOfReplicationForRiskAnalysis = allowExportAtEndOfReplicationForRiskAnalysis,

                ActiveTableExportBindings = modelObjectActiveTableExportBindings,
                ActiveExportDataConnectorConfigurations = modelObjectActiveActiveExportDataConnectorConfiguration,
                ExportScriptDataFolder = exportScriptDataFolderSource
            };

            // And finally dispatch it to the distributedCommunicationManager.
            distributedCommunicationManager.SubmitReplication(
                runReplicationRequest, 
                cancellationToken, 
                waitCallbackState,
                (entry) =>
                    {
                        // Every message the runner delivers for this request is only enqueued
                        // here; WaitForResults processes it later.
                        receivedResultsQueue.Add(entry);
                    }
                );

            // Prepare for next time.
            SubmittedReplicationCount++;
        }
       
        /// <summary>
        /// Blocks until the next replication result arrives and passes intermediate messages to the
        /// session's matching events on the way. A null message ends the wait and returns null, and
        /// messages of any other type are dropped.
        /// </summary>
        public IReplicationResults WaitForResults()
        {
			ReplicationMessage entry;

			do
			{
                // Take is called without a cancellation token, so the wait ends only when some
                // message, possibly null, is queued.
                entry = receivedResultsQueue.Take();
                if (entry == null)
                {
                    break;
                }

                if (entry is ReplicationStartedMessage replicationStartedMessage)
                    replicationRunnerEngine.RaiseReplicationStartedFrom(replicationStartedMessage);
                else if (entry is ReplicationProgressMessage replicationProgressMessage)
                    replicationRunnerEngine.RaiseReplicationProgressedFrom(replicationProgressMessage);
                else if (entry is ScenarioStartedMessage scenarioStartedMessage)
                    replicationRunnerEngine.RaiseScenarioStartedFrom(scenarioStartedMessage);
				else if (entry is ReplicationWrittenMessage replicationWrittenMessage)
					replicationRunnerEngine.RaiseReplicationWrittenFrom(replicationWrittenMessage);
				else if (entry is RunCompletedMessage runCompletedMessage)
                    replicationRunnerEngine.RaiseRunCompletedFrom(runCompletedMessage);
            } while (entry is not ReplicationResult);

           

			// The result is wrapped around the proxy experiment. A cancelled run reports it as
			// progress; otherwise success is reported as completed and an error as ended. Any
			// other status is returned without a report.
			if (entry != null)
			{
				IReplicationResults finalResult = new DistributedReplicationResult(experimentClone, (ReplicationResult)entry);
                if (Cancelled) 
				{
                    replicationRunnerEngine.ReportReplicationProgress(finalResult);
                }
                else if (finalResult.Status == GalteZa.ExperimentationStatus.CompletedSuccessfully)
                {
                    replicationRunnerEngine.ReportReplicationCompleted(finalResult);
                }
                else if (finalResult.Status == GalteZa.ExperimentationStatus.Error)
                {
                    replicationRunnerEngine.ReportReplicationEnded(finalResult);
                }
                return finalResult;
            }

            return null;
        }

        public void RecordReplicationResults(IReplicationResults results)
        {
            // Only distributed results whose status lies strictly between Complete and Error in
            // the enum's order reach the session as run results; all others are ignored.
            if (results is DistributedReplicationResult drr && results.Status > GalteZa.ExperimentationStatus.Complete && results.Status < GalteZa.ExperimentationStatus.Error)
            {

                replicationRunnerEngine.HandleRunResults(drr.Response);
                
                
            }
        }


        /// <summary>
        /// Forwards the percentage and user state to the session unchanged.
        /// </summary>
        public void ReportProgress(int percentDone, object userInfo)
        {
            replicationRunnerEngine.UpdateProgress(percentDone, userInfo);
        }

        /// <summary>
        /// Raises the session's export-completed event with the message and then logs it, whereas
        /// WriteLogMessage only logs.
        /// </summary>
        public void HandleMessage(string message)
		{
            replicationRunnerEngine.RaiseExportCompleted(message, SortDirection.Direction1);
            WriteLogMessage(message);
        }

        public void WriteLogMessage(string message)
        {
            replicationRunnerEngine.ReportMessage(message);
        }

        /// <summary>
        /// Handler for the runner's Message event, subscribed in the constructor; it forwards
        /// runner messages to the session log.
        /// </summary>
        private void OnMessage(string message)
        {
            replicationRunnerEngine.ReportMessage(message);
        }

        /// <summary>
        /// The finalizer path only marks the object disposed. Managed resources, including the
        /// temp-file streams, are released only through Dispose().
        /// </summary>
        ~ReplicationExperimentContext()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

		#region IDisposable

        /// <summary>
        /// disposing is true only when called from Dispose(). Each cached DataStream is then
        /// disposed, which deletes its delete-on-close temp file, and the cache is emptied. Null
        /// entries from the 'no need to import' path are skipped.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    this.experimentClone.Dispose();
					receivedResultsQueue.Dispose();
                    importPathResolver.Dispose();
                    exportSession.Dispose();
                    foreach (var result in tableImportStreams.Values)
                    {
                        result?.DataStream?.Dispose();
                    }
                    tableImportStreams.Clear();
				}

                isDisposed = true;
            }
        }

        #endregion IDisposable

        /// <summary>
        /// Identifies one import by the table reference plus binding, configuration, scenario
        /// instance and import folder. The instance name is empty for data shared by all scenarios.
        /// </summary>
        private struct CacheKey : IEquatable<CacheKey>
        {
            public CacheKey(BoundTable table, string bindingName, string configurationName, string instanceName, string importScriptDataFolder)
            {
                Table = table;
                BindingName = bindingName;
                ConfigurationName = configurationName;
                InstanceName = instanceName;
                ImportScriptDataFolder = importScriptDataFolder;
            }

            public BoundTable Table { get; }

            public string BindingName { get; }

            public string ConfigurationName { get; }

            public string InstanceName { get; }

            public string ImportScriptDataFolder { get; }

            public override bool Equals(object obj)
            {
                return Equals((CacheKey)obj);
            }

            /// <summary>
            /// Tables match only when they are the same object; the strings are compared with
            /// string.Compare, under which two nulls are equal.
            /// </summary>
            public bool Equals(CacheKey other)
            {
                return ReferenceEquals(other.Table, Table)
                    && string.Compare(other.BindingName, BindingName) == 0
                    && string.Compare(other.ConfigurationName, ConfigurationName) == 0
                    && string.Compare(other.InstanceName, InstanceName) == 0
                    && string.Compare(other.ImportScriptDataFolder, ImportScriptDataFolder) == 0;
            }

            /// <summary>
            /// Mixes the hash of each of the five fields in turn into one running value.
            /// </summary>
            public override int GetHashCode()
            {
                int hashCode = -1238820084;
                hashCode = hashCode * -1521134295 + EqualityComparer<BoundTable>.Default.GetHashCode(Table);
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(BindingName);
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ConfigurationName);
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(InstanceName);
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ImportScriptDataFolder);
                return hashCode;
            }
        }

        /// <summary>
        /// Cached outcome of one table import. DataStream keeps the delete-on-close temp file
        /// alive, and ErrorMessage is empty unless the import threw.
        /// </summary>
        private class TableImportResult
        {
            public Stream DataStream { get; set; }

            public string TempFilePath { get; set; }

            public Guid FileId { get; set; }

            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// Values copied into a request's table data entry: the temp file path, its id as a string
        /// and any import error text.
        /// </summary>
        private struct TableImportFileInfo
        {
            public string dataFilePath;
            public string dataFileId;
            public string additionalInfo;
        }
    }
}
