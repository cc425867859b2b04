/*
 * Runs one simulation replication per request and reports each stage back through a client
 * callback: received, optional table-data import, running, periodic status, warnings, data export
 * events, and then ended, failed or cancelled. RunReplicationAsync checks both cancellation
 * tokens, stores a per-request cancellation source under the request ID, and runs
 * RunReplicationTask as a long-running task. RunReplicationTask waits for the model and support
 * files, then gets a loaded ReplicationRun from RunnerCache under a key built from the model ID
 * and the request's table and export configuration. It runs the replication and turns its status
 * into a final callback. Subclasses supply transport, storage, caching, tracing and result posting
 * through the abstract members.
 */
using DorvetecReplicationRunnerContracts;
using System;
using GalteZa;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using App.Experiments;
using Localization;
using System.Collections.Concurrent;
using Support;
using Constraints;
using Descriptors;
using System.Collections.Generic;
using Tables;
using Scheduling;

namespace ReplicationRunner
{
    /// <summary>
    /// Every client notification goes through TryMakeCallback, and its false result is used to stop
    /// further work in several places. The one exception is the data-import notifications in
    /// ImportTableDataAsync, which call the client directly.
    /// </summary>
    internal abstract class ExternalReplicationRunnerBase : IExternalReplicationRunnerNode, IDisposable
    {
        /// <summary>
        /// Used twice: as the limit for warnings sent during a run, and as the number of session
        /// object errors listed when a design-error exception is built.
        /// </summary>
        const int MaximumNumberWarningsToReport = 10;

        protected abstract TaskCache<Task<ReplicationRun>> RunnerCache { get; }
        /// <summary>
        /// The value -1 means the count has not been read yet. NumberOfSimultaneousReplications
        /// replaces it with NumberOfThreads on its first call.
        /// </summary>
        int NumberOfSimultaneousReplications_ = -1;
        /// <summary>
        /// Maps request IDs to their linked cancellation sources. RunReplicationAsync adds and
        /// removes entries, and CancelReplication looks them up to cancel a running request.
        /// </summary>
        protected abstract ConcurrentDictionary<string, CancellationTokenSource> CancellationTokenSources { get; }
        protected abstract IExternalReplicationRunnerNodeClient GetCallback();
        /// <summary>
        /// Returns whether the action ran. Callers treat false as a lost client, and some of them
        /// stop the replication at that point.
        /// </summary>
        protected abstract bool TryMakeCallback(Action action);
        protected abstract Task<string> WaitForModelToBeAvailable(RunReplicationRequest request, IExternalReplicationRunnerNodeClient callback);
        protected abstract Task WaitForSupportFilesToBeAvailable(RunReplicationRequest request, IExternalReplicationRunnerNodeClient callback);
        protected abstract Stream GetModelStream(string id);
        /// <summary>
        /// Pairs a requested table with the file name returned once its data is available.
        /// ImportTableDataAsync skips entries whose FileName is blank.
        /// </summary>
        protected struct TableDataEntry
        {
            public RunReplicationRequestTableData TableData;
            public string FileName;
        }
        protected abstract Task<TableDataEntry> WaitForTableDataToBeAvailable(RunReplicationRequest request, RunReplicationRequestTableData tableData, IExternalReplicationRunnerNodeClient callback);
        protected abstract Stream GetTableDataStream(string id, ModelSession iExternalReplicationRunnerPackageContents);
        protected abstract IStatisticsArchiveFactory GetArchiveFactory();
        /// <summary>
        /// Holds the IDs and repository address returned by PostResults. They are copied field by
        /// field into the RunReplicationResult sent with ReplicationEnded.
        /// </summary>
        protected struct PostedResults
        {
            public string StatisticsRepositoryAddress;
            public string StatisticsID;
            public string PlanResultsID;
            public string TableTargetResultsID;
        };
        protected abstract PostedResults PostResults(IStatisticsArchive logger, ReportModel predefinedOutputs, GroupStore fullResponseContent);
        protected abstract void TraceInfo(string message);
        protected abstract Version RunnerVersion { get; }
        protected abstract int NumberOfThreads { get; }
        protected abstract ServiceContainer ApplicationContext { get; }
        protected int GetProcessorCount() => Environment.ProcessorCount;
        /// <summary>
        /// Starts the asynchronous run and returns without awaiting it. Both tokens are None, so
        /// only CancelReplication, which cancels the linked per-request source, can stop this
        /// replication.
        /// </summary>
        public void RunReplication(RunReplicationRequest request)
        {
            RunReplicationAsync(request, CancellationToken.None, CancellationToken.None);
        }
        /// <summary>
        /// Returns true when the external token is cancelled, after trying to send
        /// ReplicationFailed with the out-of-compute-time message. Callers return immediately on
        /// true. The result does not depend on whether the failure callback itself went through.
        /// </summary>
        bool TryMakeCallbackWhileRunningOrCancelting(CancellationToken cancellationToken, IExternalReplicationRunnerNodeClient callback, RunReplicationRequest request)
        {
            if(cancellationToken.IsCancellationRequested)
            {
                TraceInfo("Sending replication failed because of out of compute time.");
                TryMakeCallback(() => { callback.ReplicationFailed(request.ID, ResourceStrings.ErrorNoMoreReplicatonComputeTimeAvailable()); });
                return true;
            }
            return false;
        }
        public async Task RunReplicationAsync(RunReplicationRequest request, CancellationToken cancellationToken, CancellationToken externalCancellationToken)
        {
            TraceInfo($"RunReplication BEGIN (id: {request.ID}) with:\r\n\tfileName = {request.FileName}\r\n\texperiment = {request.ExperimentName}, scenario = {request.ScenarioName}, replication = {request.ReplicationNumber}, startingtime = {request.StartingTime}, endinghours = {request.EndingTimeHours}, ConfidenceLevel = {request.ConfidenceInterval}");
            var callback = GetCallback();
            // If the ReplicationReceived notification cannot be delivered, nothing else happens
            // for this request: no run, and no further callbacks.
            if (TryMakeCallback(() => { callback.ReplicationReceived(request.ID); }))
            {
                TraceInfo($"Sent 'ReplicationReceived' notification for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");
                // The external token is checked before the request token, so when both are
                // cancelled the client receives ReplicationFailed rather than
                // ReplicationCancelled.
                if (TryMakeCallbackWhileRunningOrCancelting(externalCancellationToken, callback, request)) return;
                if(cancellationToken.IsCancellationRequested)
                {
                    TraceInfo($"Sending replication canceled because cancellation token in RunReplicationAsync for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}.");
                    if (!TryMakeCallback(() => { callback.ReplicationCancelled(request.ID); }))
                    {
                        TraceInfo($"Failed to report replication canceled of request {request.ID}");
                    }
                    return;
                }

                // The linked source lets CancelReplication cancel only this request while still
                // following the caller's token. TryAdd does not replace an entry, so if a request
                // ID is already registered, the new source is not stored.
                var requestCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                CancellationTokenSources.TryAdd(request.ID, requestCancellationTokenSource);
                try
                {
                    // The request token is also given to the task start, so a cancellation before
                    // the task begins shows up here as TaskCanceledException. That exception is
                    // swallowed so the cancellation check below still sends ReplicationCancelled.
                    await TaskHelpers.StartLongRunningTask(() => RunReplicationTask(request, callback, requestCancellationTokenSource.Token, externalCancellationToken), requestCancellationTokenSource.Token);
                }
                catch (TaskCanceledException)
                {
                }

                CancellationTokenSource source = null;
                // RunReplicationTask returns silently when the request token is cancelled. This is
                // where the client is actually told about the cancellation. Removing the entry
                // also makes later CancelReplication calls for this ID do nothing.
                if (CancellationTokenSources.TryRemove(request.ID, out source) && source.IsCancellationRequested)
                {
                    TraceInfo($"Sending replication canceled because cancellation token in RunReplicationAsync after RunReplicationTask.");
                    if (!TryMakeCallback(() => { callback.ReplicationCancelled(request.ID); }))
                    {
                        TraceInfo($"Failed to report replication canceled of request {request.ID}");
                    }
                }
                TraceInfo($"RunReplication END (id: {request.ID})");
            }
        }
        /// <summary>
        /// Builds an order-independent text for a configuration array. Each element's strings are
        /// joined with nulls written as "null", and the per-element results are sorted and
        /// concatenated. For example, tables {B, b.csv} and {A, a.csv} give "Aa.csvBb.csv" in
        /// either order. A null array gives "null", and an empty array gives an empty string.
        /// </summary>
        string MakeConfigurationString<T>(T[] configuration, Func<T, string[]> getStrings)
        {
            if (configuration == null)
            {
                return "null";
            }

            return string.Join(string.Empty, configuration.Select(config => string.Join(string.Empty, getStrings(config).Select(s => s ?? "null"))).OrderBy(s => s));
        }
        async Task RunReplicationTask(
            RunReplicationRequest request,
            IExternalReplicationRunnerNodeClient callback,
            CancellationToken requestCancellationToken,
            CancellationToken externalCancellationToken)
        {
            TraceInfo($"RunReplicationTask called with:\r\n\tfileName = {request.FileName}\r\n\texperiment = {request.ExperimentName}, scenario = {request.ScenarioName}, replication = {request.ReplicationNumber}, startingtime = {request.StartingTime}, endinghours = {request.EndingTimeHours}, confidenceLevel = {request.ConfidenceInterval}");
            try
            {
                // The early returns on the request token send nothing. RunReplicationAsync reports
                // ReplicationCancelled after this task finishes.
                if (requestCancellationToken.IsCancellationRequested) return;
                string modelID = await WaitForModelToBeAvailable(request, callback);
                // A null model ID ends the task with no callback from this method.
                if (modelID == null) return;
                await WaitForSupportFilesToBeAvailable(request, callback);
                var loadModelTimeStart = DateTime.UtcNow;
                TraceInfo($"Getting/loading model for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");
                if (TryMakeCallbackWhileRunningOrCancelting(externalCancellationToken, callback, request)) return;
                // Only entries with a non-blank DataFileName take part in the import and the cache
                // key. A null TableData becomes an empty array, which adds nothing to the key.
                var tableData = (request.TableData?.Where(td => !string.IsNullOrWhiteSpace(td.DataFileName)).ToArray()) ?? new RunReplicationRequestTableData[0];
                var configurationString = MakeConfigurationString(tableData, td => new[] { td.TableName, td.DataFileName });
                // Export bindings and connector configurations are added to the key only when
                // present. A null array is skipped here rather than contributing "null".
                if (request.ActiveTableExportBindings != null)
                {
                    configurationString += MakeConfigurationString(request.ActiveTableExportBindings, ateBinding => new[] { ateBinding.TableName, ateBinding.ExportBindingName });
                }
                if(request.ActiveExportDataConnectorConfigurations != null)
                {
                    configurationString += MakeConfigurationString(
                        request.ActiveExportDataConnectorConfigurations, 
                        edcConfig => new [] { edcConfig.ExportDataConnectorName, edcConfig.ConfigurationName });
                }
                // The cache key is the model ID followed by the configuration string, so requests
                // with the same model and the same table and export setup map to one cached entry,
                // with a two-hour TimeSpan passed to the cache. The factory loads the model from
                // GetModelStream and runs ImportTableDataAsync on the new session. It closes over
                // this request's callback and table data.
                var it = await RunnerCache.GetOrAdd(modelID + configurationString, () => ReplicationRun.RunReplicationFromStream(() => GetModelStream(modelID), request.ModelName, GetArchiveFactory(), modelID, request.ActiveTableExportBindings, request.ActiveExportDataConnectorConfigurations, (l) => { TraceInfo(l); }, session => ImportTableDataAsync(request, callback, tableData, session), ApplicationContext, request.StartingTime, request.EndingTimeHours, request.ConfidenceInterval), TimeSpan.FromHours(2));
                TraceInfo($"Got/loaded model, load time: {(DateTime.UtcNow - loadModelTimeStart).TotalSeconds} seconds for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");
                // Errors from updating tables end the replication as failed, with the errors
                // formatted into the resource message, before any ReplicationRunning notification
                // is sent.
                if (it.GetTableUpdateErrors() != null)
                {
                    var compileErrors = string.Format(ResourceStrings.ErrorReplicationFailedToUpdateTables(), it.GetTableUpdateErrors());
                    TraceInfo(compileErrors);
                    TryMakeCallback(() => { callback.ReplicationFailed(request.ID, compileErrors); });
                    return;
                }
                if (requestCancellationToken.IsCancellationRequested) return;
                if (TryMakeCallbackWhileRunningOrCancelting(externalCancellationToken, callback, request)) return;
                var numberOfWarningsReported = 0;
                // The warning handler counts every warning but forwards only while the count is
                // below the limit, so warnings 1 to 9 are sent and later ones are dropped. The
                // ninth is rebuilt with a note that reporting stops at 10 warnings.
                var wI = new ReplicationRunSettings(request, it.GetRun(), it.UpdateModelControls(request.ScenarioName, request.Controls), null, null, (runner, warning) =>
                {
                    ++numberOfWarningsReported;
                    if (numberOfWarningsReported < MaximumNumberWarningsToReport)
                    {
                        if(numberOfWarningsReported == MaximumNumberWarningsToReport - 1)
                        {
                            warning = new WarningEventArgs(warning.GetTime(), null, warning.GetHeading(), $"{warning.GetContent()}\nStopping reporting at {MaximumNumberWarningsToReport} warnings", warning.Details);
                        }
                        var warningText = warning.ToXml();
                        TryMakeCallback(() => { callback.ReplicationWarning(request.ID, warningText); });
                    }
                });
                TraceInfo($"request Starting Date {request.StartingTime} EndingHours {request.EndingTimeHours}");
                TraceInfo($"Replication running for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");
                // If ReplicationRunning cannot be delivered, the replication is not run at all.
                if (!TryMakeCallback(() => { callback.ReplicationRunning(request.ID); })) return;
                TraceInfo($"Sent 'ReplicationRunning' notification for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");
                // Passed to Run as the interval for the status delegate below. Each status call
                // becomes a ReplicationStatus callback.
                var statusUpdateInterval = TimeSpan.FromMinutes(5);
                {
                    if (requestCancellationToken.IsCancellationRequested) return;
                    if (TryMakeCallbackWhileRunningOrCancelting(externalCancellationToken, callback, request)) return;
                    TraceInfo($"Running one replication for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");
                    TraceInfo($"workitem startingtime {wI.StartingTime} hours {wI.EndingTimeHours} , s {wI.Model.GetRunSettings().StartTime}, e {wI.Model.GetRunSettings().EndTime}");
                    var runResult = it.Run(
                        wI,
                        requestCancellationToken,
                        externalCancellationToken,
                        statusUpdateInterval,
                        (timeNow, endingTime, isWarmupTime, numberEntitiesInSystem) =>
                        {
                            // IsInitializing is set to the negation of the isWarmupTime argument.
                            // The other fields are copied straight from the delegate's arguments.
                            var status = new RunReplicationStatus
                            {
                                RequestID = request.ID,
                                TimeNow = timeNow,
                                EndTime = endingTime,
                                IsInitializing = !isWarmupTime,
                                NumberEntitiesInSystem = numberEntitiesInSystem,
                            };
                            TraceInfo("Making callback...");
                            TryMakeCallback(() => { callback.ReplicationStatus(status); });
                            TraceInfo("Made callback");
                        },
                        (time, errorText, objectName, propName) =>
                        {
                            // Warnings raised during the run are serialized to XML. An empty
                            // result is not sent, and a failed send is only traced.
                            var warn = new WarningEventArgs(time, null, errorText, objectName, propName);
                            var message = warn.ToXml();
                            if (!string.IsNullOrEmpty(message))
                            {
                                TraceInfo("Making callback for warnings...");
                                TraceInfo("warnings message" + message);
                                if (TryMakeCallback(() => { callback.ReplicationWarning(request.ID, message); }))
                                {
                                    TraceInfo("Made callback for warnings.");
                                    return;
                                }
                                TraceInfo("Callback for warnings NOT successful.");
                            }
                        },
                        s =>
                        {
                            TraceInfo("Making callback for export start of " + s + ".");
                            if (!TryMakeCallback(() => { callback.DataExportStarted(request.ID, s); }))
                            {
                                TraceInfo("Making callback for export start of " + s + " not successful.");
                            }
                        },
                        (s, error) =>
                        {
                            TraceInfo("Making callback for export completion of " + s + ".");
                            // Cancelled takes precedence over Complete. For example, an export
                            // reported as both cancelled and complete is sent as Cancelled, and
                            // one that is neither is sent as Incomplete.
                            var operationResult = error.Cancelled ? OperationResult.Cancelled : (error.Complete ? OperationResult.Complete : OperationResult.Incomplete);
                            if (!TryMakeCallback(() => { callback.DataExportCompleted(request.ID, s, operationResult); }))
                            {
                                TraceInfo("Making callback for export completion of " + s + " not successful.");
                            }
                        },
                        s =>
                        {
                            TraceInfo("Making callback for output window messages.");
                            if (!TryMakeCallback(() => { callback.OutputWindowExportMessage(request.ID, s); }))
                            {
                                TraceInfo("Making callback for output window messages not successful.");
                            }
                        });
                    TraceInfo($"Sending return value for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");
                    // Only a successful run posts statistics and plan and table-target results.
                    // Disposed sends no final callback. Error, ModelTerminatedEarly and any other
                    // status send ReplicationFailed with the run's error message.
                    switch (runResult.Status)
                    {
                        case ExperimentationStatus.CompletedSuccessfully:
                            {
                                // PostResults runs before ReplicationEnded is built, because the
                                // posted IDs and repository address are part of the response.
                                var postResults = PostResults(runResult.GetStatistics(), runResult.PlanResults, runResult.TableTargetResults);
                                var replicationResponse = new DorvetecReplicationRunnerContracts.RunReplicationResult
                                {
                                    RequestID = request.ID,
                                    Responses = runResult.GetResponseResults().ToArray(),
                                    InputParameters = runResult.GetInputParameterResults().ToArray(),
                                    WrittenFiles = runResult.WrittenFiles?.ToArray(),
                                    EndSimulationTime = runResult.GetEndSimulationTime(),
                                    StatisticsID = postResults.StatisticsID,
                                    PlanResultsID = postResults.PlanResultsID,
                                    TableTargetResultsID = postResults.TableTargetResultsID,
                                    StatisticsRepositoryAddress = postResults.StatisticsRepositoryAddress,
                                    InputParameterSamplesIndex = runResult.GetInputParameterSamplesIndex(),
                                };
                                TraceInfo($"Replication ended for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");
                                if (!TryMakeCallback(() => { callback.ReplicationEnded(replicationResponse); })) return;
                                TraceInfo($"Sent 'ReplicationEnded' notification for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");
                            }
                            break;
                        case ExperimentationStatus.Disposed:
                            break;
                        case ExperimentationStatus.Error:
                        case ExperimentationStatus.ModelTerminatedEarly:
                        default:
                            TraceInfo($"Replication failed for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");
                            TraceInfo($"Exception message: {runResult.ErrorMessage}");
                            if (!TryMakeCallback(() => { callback.ReplicationFailed(request.ID, runResult.ErrorMessage); })) return;
                            TraceInfo($"Sent 'ReplicationFailed' notification for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");
                            break;
                    }
                    
                }
                TraceInfo($"RunReplicationTask complete for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");
            }
            catch (Exception e)
            {
                // Any exception from the wait calls, the model load, the table import or the run
                // ends here and is reported as ReplicationFailed. An InvalidOperationException
                // from a table import, for example, reaches the client with its stack trace
                // appended.
                TraceInfo($"Exception during RunReplication for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");
                TraceInfo($"Exception information:\nMessage: {e.Message}\nStack Trace:\n{e.StackTrace}\n");
                var errorMessage = e.Message;
                // Dorvetec runtime exceptions carry their own user-facing text, so only other
                // exceptions get the stack trace appended for the client.
                if (!(e is DorvetecRuntimeException))
                {
                    errorMessage += "\nStack trace:\n" + e.StackTrace;
                }
                if (!TryMakeCallback(() => { callback.ReplicationFailed(request.ID, errorMessage); })) return;
            }
        }
        /// <summary>
        /// Waits for every table file at once with Task.WhenAll, then imports them one at a time in
        /// request order. Any import failure or any session object error throws, which stops the
        /// model load from completing.
        /// </summary>
        async Task ImportTableDataAsync(
            RunReplicationRequest request,
            IExternalReplicationRunnerNodeClient callback,
            RunReplicationRequestTableData[] tableData,
            ModelSession session)
        {
            var tableDataEntries = await Task.WhenAll(tableData.Select(td => WaitForTableDataToBeAvailable(request, td, callback)).ToArray());
            foreach (var entry in tableDataEntries)
            {
                // The table is looked up by the name given in the request's table data.
                var table = session.GetObjectDefinition().GetScheduleHelper().FindTable(entry.TableData.TableName);
                if (!string.IsNullOrWhiteSpace(entry.FileName))
                {
                    BoundTable.NameIndexPair importResult;
                    try
                    {
                        // These notifications go straight to the client rather than through
                        // TryMakeCallback. If one of them throws, the import is treated as failed
                        // by the catch below.
                        callback.DataImportStarted(request.ID, table.Name);
                        importResult = table.ImportFromStreamFactory(() => OpenTableStream(request, entry, table, session));
                        callback.DataImportCompleted(request.ID, table.Name, OperationResult.Complete);
                    }
                    catch (Exception e)
                    {
                        // The original exception, including the zero-length error from
                        // OpenTableStream, is replaced by an InvalidOperationException whose
                        // message names the table and quotes the inner message. The client gets an
                        // Incomplete import result before the throw.
                        var message = "Table '" + table.Name + "' failed to import its custom data. Message " + e.Message;
                        TraceInfo(message);
                        callback.DataImportCompleted(request.ID, table.Name, OperationResult.Incomplete);
                        throw new InvalidOperationException(message);
                    }
                    TraceInfo($"Imported into table '{table.Name}', {importResult.GetRecordCount()} records. Message: '{importResult.GetFailureMessage() ?? string.Empty}'");
                }
            }
            // Checked after all imports. The message lists at most MaximumNumberWarningsToReport
            // errors, each as Object.Property (value): text. A DorvetecRuntimeException is used so
            // RunReplicationTask sends this text without a stack trace.
            if (session.ObjectErrors().Count > 0)
            {
                throw new DorvetecRuntimeException(ResourceStrings.ErrorReplicationDesignErrors() + "\n" + string.Join(Environment.NewLine, session.ObjectErrors().Take(MaximumNumberWarningsToReport).Select(error => $"{error.ObjectName}.{error.PropertyName} ({error.PropertyValue}): {error.ErrorText}")));
            }
        }
        /// <summary>
        /// Called by the table's stream factory during import. An empty stream is rejected instead
        /// of being imported as an empty table.
        /// </summary>
        Stream OpenTableStream(RunReplicationRequest request, TableDataEntry entry, BoundTable table, ModelSession session)
        {
            var message = string.Empty;
            var stream = GetTableDataStream(entry.FileName, session);
            if (stream.Length == 0)
            {
                // The extra error text is taken from the request's first table-data entry,
                // whichever table is being opened.
                var additionalErrorInfo = request.TableData?.FirstOrDefault()?.AdditionalErrorInfo;
                if (!string.IsNullOrEmpty(additionalErrorInfo))
                {
                    message = additionalErrorInfo + " ";
                }
                message = message + "Table '" + table.Name + "' failed to import its custom data. No data available to import.";
                TraceInfo(message);
                throw new InvalidOperationException(message);
            }
            return stream;
        }
        /// <summary>
        /// Passes every client call through to the wrapped client unchanged. For ReplicationFailed,
        /// ReplicationCancelled and ReplicationEnded, it first runs the optional action, so the
        /// action runs whenever the replication reports a final outcome.
        /// </summary>
        class CallbackForwarder : IExternalReplicationRunnerNodeClient
        {
            readonly IExternalReplicationRunnerNodeClient shadowed;
            readonly Action ReplicationFailedReported;
            public CallbackForwarder(IExternalReplicationRunnerNodeClient replicationRunnerNodeClientShadowed, Action replicationFailedReported)
            {
                this.shadowed = replicationRunnerNodeClientShadowed;
                this.ReplicationFailedReported = replicationFailedReported;
            }

            /// <summary>
            /// A null action is allowed and is then skipped.
            /// </summary>
            void RunFailedCallBack()
            {
                if (ReplicationFailedReported != null)
                {
                    ReplicationFailedReported();
                }
            }
            public void ReplicationReceived(string requestID)
            {
                shadowed.ReplicationReceived(requestID);
            }
            public void ReplicationRunning(string requestID)
            {
                shadowed.ReplicationRunning(requestID);
            }
            public void ReplicationStatus(RunReplicationStatus runReplicationStatus)
            {
                shadowed.ReplicationStatus(runReplicationStatus);
            }
            public void ReplicationWarning(string requestID, string warning)
            {
                shadowed.ReplicationWarning(requestID, warning);
            }

            public void ReplicationFailed(string requestID, string error)
            {
                // The action runs before the wrapped client is told. If the action throws, the
                // wrapped client is not notified.
                RunFailedCallBack();
                shadowed.ReplicationFailed(requestID, error);
            }

            public void ReplicationCancelled(string requestID)
            {
                RunFailedCallBack();
                shadowed.ReplicationCancelled(requestID);
            }

            public void ReplicationEnded(RunReplicationResult runReplicationResult)
            {
                RunFailedCallBack();
                shadowed.ReplicationEnded(runReplicationResult);
            }
            public void InitiateModelRequest(string requestID, string fileName, string experiment, string scenrio, string replication)
            {
                shadowed.InitiateModelRequest(requestID, fileName, experiment, scenrio, replication);
            }
            public void InitiateFileRequest(string requestID, string fileName, string experiment, string scenrio, string replication)
            {
                shadowed.InitiateFileRequest(requestID, fileName, experiment, scenrio, replication);
            }

            public void DataImportStarted(string requestID, string tableName)
            {
                shadowed.DataImportStarted(requestID, tableName);
            }
            public void DataImportCompleted(string requestID, string tableName, OperationResult operationResult)
            {
                shadowed.DataImportCompleted(requestID, tableName, operationResult);
            }
            public void DataExportStarted(string requestID, string tableName)
            {
                shadowed.DataExportStarted(requestID, tableName);
            }
            public void DataExportCompleted(string requestID, string tableName, OperationResult operationResult)
            {
                shadowed.DataExportCompleted(requestID, tableName, operationResult);
            }

            public void OutputWindowExportMessage(string requestID, string message)
            {
                shadowed.OutputWindowExportMessage(requestID, message);
            }
        }

        /// <summary>
        /// Always answers true. Reaching this method at all is what shows the node is alive.
        /// </summary>
        public bool IsStillAlive()
        {
            return true;
        }
        /// <summary>
        /// The thread count is read once and cached in the field. Later calls return the cached
        /// value even if NumberOfThreads would now return something else.
        /// </summary>
        public int NumberOfSimultaneousReplications()
        {
            if (NumberOfSimultaneousReplications_ == -1) NumberOfSimultaneousReplications_ = NumberOfThreads;
            TraceInfo($"NumberOfSimultaneousReplications = {NumberOfSimultaneousReplications_}");
            return NumberOfSimultaneousReplications_;
        }
        /// <summary>
        /// Copies the four parts of RunnerVersion into the contract type, so Build and Revision are
        /// passed along as they are, including -1 when unset.
        /// </summary>
        public ReplicationRunnerVersion GetVersion()
        {
            var v = RunnerVersion;
            return new ReplicationRunnerVersion
            {
                Major = v.Major,
                Minor = v.Minor,
                Build = v.Build,
                Revision = v.Revision,
            };
        }

        /// <summary>
        /// Only requests currently registered by RunReplicationAsync can be cancelled. An unknown
        /// or finished request ID is ignored without any trace. Cancelling here makes
        /// RunReplicationAsync send ReplicationCancelled once the task returns.
        /// </summary>
        public void CancelReplication(RunReplicationRequest request)
        {
            CancellationTokenSource cancellationSource = null;
            if(this.CancellationTokenSources.TryGetValue(request.ID, out cancellationSource))
            {
                TraceInfo($"CancelReplication, request id = {request.ID}");
                cancellationSource.Cancel();
            }
        }
        /// <summary>
        /// Hook for subclasses, called by NotifyFinished. The base version does nothing.
        /// </summary>
        protected virtual void OnFinished() { }
        public void NotifyFinished()
        {
            OnFinished();
        }
        /// <summary>
        /// The base version only writes a trace line. Subclasses that hold resources override it.
        /// </summary>
        public virtual void Dispose()
        {
            TraceInfo("External replication runner disposed");
        }
    }
}
