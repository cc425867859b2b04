using System;
using System.Collections.Generic;
using System.Linq;
using Xml;
using Dorvetec.Containers;
using System.Xml;
using Experimentation;
using Descriptors;
using Constraints;
using Bindings;
using ComponentExtensions;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace Localization
{
    /// <summary>
    /// This class facilitates aggregation of observation data from many experiment replications into summary statistics for display.
    /// </summary>
    internal sealed class StatisticsSummarizer : IDisposable
    {
        #region members

        /// <summary>
        /// Stream holding results read from an archive that have not been summarized yet.
        /// </summary>
        private Stream batchStream = null;

        /// <summary>
        /// Boolean indicating whether the batch stream holds XML results. If false, it holds binary results.
        /// </summary>
        private bool batchStreamIsXml = false;

        /// <summary>
        /// Size of the important-observation batch when batch-file mode is enabled.
        /// </summary>
        private const int maxBatchSize = 2000;

        /// <summary>
        /// Maximum number of retries for handling IO failures writing batch files.
        /// </summary>
        private const int maxFileIOAttempts = 10;

        /// <summary>
        /// Maximum number of retries for handling a failure to create a static in a static archive
        /// </summary>
        private const int maxArchiveAttempts = 10;

        /// <summary>
        /// The number of result groups which are used to determine the Recycle Threshold
        /// </summary>
        private const int ResultGroupCount = 200000;

        private IStatisticsSettings _Solution;
        private readonly ServiceContainer _experimentState;

        internal const string ResultsElementName = "StatisticResults";

        /// <summary>
        /// Collection of StatisticsReturnValue IDs and corresponding summary data.
        /// </summary>
        private Dictionary<StatisticIdentifier, StatisticsReturnValueSummary> summaryResults = new Dictionary<StatisticIdentifier, StatisticsReturnValueSummary>(ResultGroupCount);

        /// <summary>
        /// Instance of the worker class doing the processing.
        /// </summary>
        private BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();

        /// <summary>
        /// Queue of requests to process results.
        /// </summary>
        private ComponentExtensions.BlockingQueue<WorkItem> requestQueue = new ComponentExtensions.BlockingQueue<WorkItem>();

        /// <summary>
        /// Holds a cache of AutoResetEvents that are used to implement the synchronous blocking/processing.
        /// Don't want to create these all the time, since they're expensive to create.
        /// </summary>
        private List<AutoResetEvent> recycledResetEvents = new System.Collections.Generic.List<System.Threading.AutoResetEvent>();

        /// <summary>
        /// The length of time for an immediate wait method to wait for cancellation before giving up
        /// </summary>
        private readonly TimeSpan ImmediateWaitCancelDelay = TimeSpan.FromSeconds(5);
        private ArchiveFactory archiveFactory = new ArchiveFactory();

        #endregion

        /// <summary>
        /// Constructs an instance.
        /// </summary>
        public StatisticsSummarizer(IStatisticsSettings solution, ServiceContainer experimentState)
        {
            this._Solution = solution;
            this._experimentState = experimentState;

            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += this.BackgroundWorker_DoWork;
            worker.ProgressChanged += this.BackgroundWorker_ProgressChanged;
        }

        /// <summary>
        /// Disposes of this instance and all resources it holds on to.
        /// </summary>
        public void Dispose()
        {
            if (worker != null)
            {
                worker.DoWork -= this.BackgroundWorker_DoWork;
                worker.ProgressChanged -= this.BackgroundWorker_ProgressChanged;
                worker.Dispose();
                worker = null;
            }

            this.CloseBatchStream();
        }

        /// <summary>
        /// Cancels statisticalization processing (if running).
        /// </summary>
        private void CancelProcessing()
        {
            // Let the background worker know it's time to cancel
            worker.CancelAsync();

            // Wake the worker so that it notices the cancellation
            this.EnqueueResults(null);
        }

        /// <summary>
        /// Summarizes the results held in the batch stream, if any, and releases the stream.
        /// </summary>
        internal void RaiseBatchedResultsProcessed()
        {
            if (this.batchStream != null)
            {
                if (this.batchStreamIsXml)
                {
                    // Process the results
                    try
                    {
                        this.ReadSummaryFrom(this.batchStream, this._experimentState);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    this.ReadSummaryFrom(this.batchStream);
                }

                this.CloseBatchStream();
                this.RaiseResultsCompleted();
            }
        }

        /// <summary>
        /// Releases the batch stream.
        /// </summary>
        private void CloseBatchStream()
        {
            if (this.batchStream != null)
            {
                this.batchStream.Dispose();
                this.batchStream = null;
            }
        }

        /// <summary>
        /// Fired when processing of some results are complete and those results should be updated accordingly.
        /// </summary>
        public event Action<List<StatisticsReturnValueSummary>> ResultsUpdated;

        /// <summary>
        /// Notifies subscribers that new or updated summary results are available.
        /// </summary>
        /// <param name="updatedResults">Newly updated results</param>
        private void RaiseResultsUpdated(List<StatisticsReturnValueSummary> updatedResults)
        {
            if (this.ResultsUpdated != null)
            {
                this.ResultsUpdated(updatedResults);
            }
        }

        /// <summary>
        /// Fired on the worker's reporting thread after a group of requests has been processed.
        /// </summary>
        public event EventHandler ResultsProcessed;

        /// <summary>
        /// Notifies subscribers that a group of requests has been processed.
        /// </summary>
        private void RaiseResultsProcessed()
        {
            if (this.ResultsProcessed != null)
            {
                this.ResultsProcessed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// This method runs on a seperate thread and processes all queued results and calculates summary statistics to send
        /// back to the UI thread to be updated. Waiting callers are signalled once the requests queued before them are processed.
        /// </summary>
        /// <param name="sender">The sender of this method.</param>
        /// <param name="e">Arguments to the DoWork event.</param>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Each pass drains every queued request at once, so one pass handles a whole burst of
            // results and wait requests together.
            List<WorkItem> requests;
            bool anyWaitRequest;
            do
            {
                // Wait for at least one item to become available then process all available items
                requests = this.requestQueue.DequeueAll();

                anyWaitRequest = false;

                // Critical lock to not interfere with any results updates in progress
                lock (this.summaryResults)
                {
                    List<StatisticsReturnValueSummary> updatedResults = null;

                    // Handle each request item
                    foreach (WorkItem request in requests)
                    {
                        // A null request comes from CancelProcessing and a request with a reset
                        // event comes from a waiting caller. Either one makes this pass end in the
                        // signalling step below.
                        if (request == null || request.ResetEvent != null)
                        {
                            anyWaitRequest = true;
                        }
                        else if (request.Results != null)
                        {
                            // Only the summaries that change from not interesting to interesting
                            // are collected. Observations that leave the state unchanged are still
                            // recorded but raise no update.
                            foreach (StatisticsReturnValue statisticsReturnValue in request.Results.Statistics)
                            {
                                StatisticsReturnValueSummary resultSummary = UpdateSummaryFromStatisticsResult(statisticsReturnValue);
                                if (resultSummary != null)
                                {
                                    if (updatedResults == null)
                                    {
                                        updatedResults = new List<StatisticsReturnValueSummary>();
                                    }
                                    updatedResults.Add(resultSummary);
                                }
                            }
                        }
                    }

                    if (updatedResults != null)
                    {
                        // Sorting gives listeners the updated summaries in a stable order,
                        // whatever order the requests arrived in.
                        updatedResults.Sort();
                    }

                    // This is raised on the worker thread while the lock is held. The list is null
                    // when nothing became interesting in this pass, so handlers have to accept
                    // null.
                    this.RaiseResultsUpdated(updatedResults);

                    if (this.worker != null)
                    {
                        // ReportProgress sends ResultsProcessed to the thread that started the
                        // worker, so those handlers run outside this loop.
                        this.worker.ReportProgress(0);
                    }
                }

                // Signal the reset events after releasing the lock to ensure all request events have finished
                if (anyWaitRequest)
                {
                    // The flag is reused here. After this step it is true only if a cancellation
                    // wake-up (a null item) was in the batch, and that ends the loop. A batch that
                    // held only reset events keeps the loop running.
                    anyWaitRequest = false;
                    foreach (WorkItem request in requests)
                    {
                        if (request == null)
                        {
                            anyWaitRequest = true;
                        }
                        else if (request.ResetEvent != null)
                        {
                            // Waiters are woken only after the lock is released and ResultsUpdated
                            // has returned, so a waiter never sees a half-applied batch.
                            request.ResetEvent.Set();
                            // The worker returns the event to the cache for the waiter. If the
                            // waiter timed out, the event goes back to the cache already
                            // signalled, and it is reset when a later caller takes it from the
                            // cache.
                            this.ReleaseProgressItem(request.ResetEvent);
                        }
                    }
                }

                // Dispose sets the worker field to null, and that also ends the loop.
                if (this.worker == null || this.worker.CancellationPending || e.Cancel)
                {
                    e.Cancel = true;
                    return;
                }

            } while (!anyWaitRequest);
        }

        /// <summary>
        /// Handles this worker's progress changing.
        /// </summary>
        /// <param name="sender">The sender of this method.</param>
        /// <param name="e">Arguments to the ProgressChanged event.</param>
        private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.RaiseResultsProcessed();
        }

        /// <summary>
        /// Creates a summary of a given raw statistics result.
        /// </summary>
        /// <param name="resultItem">The raw result item to summarize.</param>
        /// <returns>The summary if it just became interesting; otherwise null.</returns>
        private StatisticsReturnValueSummary UpdateSummaryFromStatisticsResult(StatisticsReturnValue resultItem)
        {
            StatisticsReturnValueSummary updatedResult = null;
            StatisticsReturnValueSummary retrievedResult = null;

            // If this item is not yet being tracked
            if (!this.summaryResults.TryGetValue(resultItem.Identifier, out retrievedResult))
            {
                // Create this summary
                retrievedResult = new StatisticsReturnValueSummary(
                    resultItem.Identifier,
                    resultItem.UnitType,
                    this._Solution,
                    resultItem.Scenario);
                // The new summary is stored before its first observation is added, so a summary
                // that is interesting from its first observation is still reported.
                this.summaryResults[resultItem.Identifier] = retrievedResult;
                retrievedResult.AddObservation(new Observation(resultItem.ReplicationNumber, resultItem.Value, resultItem.IsInteresting));

                //If the retrievedResult's IsInteresting flag is set, then it has become interesting, so add the retrievedResult to the updateResults to be processed
                if (retrievedResult.IsInteresting)
                {
                    updatedResult = retrievedResult;
                }
            }

            // Otherwise already being tracked
            else
            {
                // Add this observation (and note whether it was interesting before and after)
                bool wasInteresting = retrievedResult.IsInteresting;
                retrievedResult.AddObservation(new Observation(resultItem.ReplicationNumber, resultItem.Value, resultItem.IsInteresting));
                bool isInteresting = retrievedResult.IsInteresting;

                // Flag this result for notifying of updates if we managed to transition to an interesting state
                if (!wasInteresting && isInteresting)
                {
                    updatedResult = retrievedResult;
                }
            }

            return updatedResult;
        }

        /// <summary>
        /// Waits for any background summarization to begin stopping.
        /// </summary>
        private void WaitForWorkerCancel(string opName)
        {
            // If the worker is busy and cancelled, wait for the process to exit if possible
            // Unfortunately, the process may be blocked on getting the next queued request, and there's
            // no direct interaction that can be done to interrupt that wait.
            if (this.worker.IsBusy && this.worker.CancellationPending)
            {
                Trace.WriteLine("Waiting for experiment statisticalizer to cancel before " + opName + "...");

                DateTime startTime = DateTime.UtcNow;

                // The wait is bounded by ImmediateWaitCancelDelay, which is 5 seconds, checked
                // every 100 ms. The worker can be blocked in TakeAll, so it may never finish
                // within the delay.
                while (this.worker.IsBusy && this.worker.CancellationPending && DateTime.UtcNow - startTime < this.ImmediateWaitCancelDelay)
                {
                    Thread.Sleep(100);
                }

                if (this.worker.IsBusy)
                {
                    Trace.WriteLine($"... worker did not cancel within {this.ImmediateWaitCancelDelay}!");
                }
                else
                {
                    Trace.WriteLine($"... worker cancelled after {DateTime.UtcNow - startTime}");
                }
            }
        }

        /// <summary>
        /// Starts processing results.
        /// </summary>
        public void StartCalculations()
        {
            // RunWorkerAsync throws if the worker is still busy. A worker that has only been asked
            // to cancel is given up to the delay to finish first.
            this.WaitForWorkerCancel("starting summarization");

            // Start processing results asynchronously
            this.worker.RunWorkerAsync();
        }

        /// <summary>
        /// True from StartCalculations until the worker has stopped.
        /// </summary>
        public bool IsCalculating
        {
            get { return this.worker.IsBusy; }
        }

        /// <summary>
        /// Stops asynchronous processing of results.
        /// </summary>
        public void EndCalculations()
        {
            // Cancelling queues a null item to wake the worker, so this queues something even when
            // the worker is idle.
            this.CancelProcessing();

            this.WaitForWorkerCancel("fully ending summarization");
        }

        /// <summary>
        /// Queues the statistics of the given archive for summarization.
        /// </summary>
        public void EnqueueResults(IStatisticsArchive results)
        {
            // An archive that is not a StatisticsReporter becomes null. A null item is treated
            // like a cancellation wake-up, so it ends the worker loop after this batch.
            this.requestQueue.Enqueue(new WorkItem(results as StatisticsReporter));
        }

        /// <summary>
        /// Queues a request that is signalled once all outstanding results have been processed.
        /// </summary>
        /// <param name="waitCompleted">Event object to fire when all outstanding processed have been completed.</param>
        private void KillAndProcessOutstandingResults(AutoResetEvent waitCompleted)
        {
            this.requestQueue.Enqueue(new WorkItem(waitCompleted));
        }

        /// <summary>
        /// Waits for all outstanding results to be processed, waiting
        /// the specified number of milliseconds before giving up and allowing the results to be processed later.
        /// </summary>
        public bool KillAndProcessOutstandingResults(int waitMs)
        {
            // If the wait times out, the event is not put back here. The worker returns it to the
            // cache later, when it signals the event.
            AutoResetEvent waitForCompletedResults = this.GetRecycledResetEvent();
            this.KillAndProcessOutstandingResults(waitForCompletedResults);
            bool complete = waitForCompletedResults.WaitOne(waitMs);
            if (complete)
            {
                this.ReleaseProgressItem(waitForCompletedResults);
            }

            return complete;
        }

        /// <summary>
        /// Retrieves an AutoResetEvent from a cache or otherwise creates a new one.
        /// </summary>
        /// <returns></returns>
        private AutoResetEvent GetRecycledResetEvent()
        {
            AutoResetEvent retVal = null;
            lock (this.recycledResetEvents)
            {
                // Events are taken from the end of the list, so removing one does not shift the
                // other items.
                int count = this.recycledResetEvents.Count - 1;
                if (count >= 0)
                {
                    retVal = this.recycledResetEvents[count];
                    this.recycledResetEvents.RemoveAt(count);
                    retVal.Reset();
                }
                else
                {
                    retVal = new AutoResetEvent(false);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns an AutoResetEvent to the cache where it will be re-used in GetRecycledResetEvent.
        /// </summary>
        /// <param name="toRelease"></param>
        private void ReleaseProgressItem(AutoResetEvent toRelease)
        {
            lock (this.recycledResetEvents)
            {
                // Contains prevents duplicates. Both the worker and the waiter can return the same
                // event to the cache.
                if (!this.recycledResetEvents.Contains(toRelease))
                {
                    this.recycledResetEvents.Add(toRelease);
                }
            }
        }

        /// <summary>
        /// Calls the specified function for each statistics return value
        /// </summary>
        /// <param name="statisticReturnValueAction"></param>
        internal void ForEachStatisticReturnValue(Action<StatisticsReturnValue> statisticReturnValueAction)
        {
            lock (this.summaryResults)
            {
                // Any deferred archive stream is summarized first, so the results being enumerated
                // include the data loaded from the project.
                this.RaiseBatchedResultsProcessed();

                foreach (KeyValuePair<StatisticIdentifier, StatisticsReturnValueSummary> p in this.summaryResults)
                {
                    StatisticsReturnValueSummary summaryItem = p.Value;

                    // Observations are turned back into return values one at a time. The action
                    // runs while the lock is held, so it must not wait on the worker.
                    summaryItem.ForEachObservation((Observation observation) => statisticReturnValueAction(StatisticsReturnValue.ObservationFrom(summaryItem,
                        observation.ObservationIndex, observation.Value)));
                }
            }
        }

        /// <summary>
        /// Call the specified action for each results summary.
        /// </summary>
        /// <param name="statisticReturnValueSummaryAction"></param>
        public void ForEachStatisticReturnValueSummary(Action<StatisticsReturnValueSummary> statisticReturnValueSummaryAction)
        {
            lock (this.summaryResults)
            {
                this.RaiseBatchedResultsProcessed();

                foreach (KeyValuePair<StatisticIdentifier, StatisticsReturnValueSummary> p in this.summaryResults)
                {
                    StatisticsReturnValueSummary summaryItem = p.Value;

                    statisticReturnValueSummaryAction(summaryItem);
                }
            }
        }

        public event Action<IEnumerable<ScenarioInstance>> ScenarioResultsCleared;

        private void RaiseScenarioResultsCleared(IEnumerable<ScenarioInstance> clearedScenarios)
        {
            if (this.ScenarioResultsCleared != null)
            {
                this.ScenarioResultsCleared(clearedScenarios);
            }
        }

        /// <summary>
        /// Clears out the results cache.
        /// </summary>
        /// <param name="clearedScenarios"></param>
        public void ClearAllResults(IEnumerable<ScenarioInstance> clearedScenarios)
        {
            // IMPORTANT: If clearedScenarios is null then all results should be cleared.
            if (clearedScenarios == null)
            {
                CloseBatchStream();
                try
                {
                    lock (this.summaryResults)
                    {
                        summaryResults.Clear();
                    }
                }
                catch (System.Exception ex)
                {
                    Trace.TraceError("Exception clearing summary results in statisticalizer. Message: " + ex.Message + ". Stack trace: " + ex.StackTrace);
                }

                RaiseScenarioResultsCleared(clearedScenarios);
                return;
            }

            RaiseBatchedResultsProcessed();

            HashSet<string> namesOfScenariosToClear = new System.Collections.Generic.HashSet<string>(clearedScenarios.Select((scenario) => scenario.Name), StringComparer.InvariantCultureIgnoreCase);
            try
            {
                lock (this.summaryResults)
                {
                    // The keys are copied into a list first, because removing entries while
                    // enumerating the dictionary itself would throw.
                    foreach (StatisticIdentifier idItemToClear in new List<StatisticIdentifier>(summaryResults.Keys.Where((id) => namesOfScenariosToClear.Contains(id.ScenarioName))))
                    {
                        summaryResults.Remove(idItemToClear);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Trace.TraceError("Exception removing summary results while . Message: " + ex.Message + ". Stack trace: " + ex.StackTrace);
            }

            RaiseScenarioResultsCleared(clearedScenarios);
        }

        /// <summary>
        /// The results archive factory.
        /// </summary>
        public IStatisticsArchiveFactory ResultsArchiveFactory
        {
            get
            {
                return this.archiveFactory;
            }
        }

        /// <summary>
        /// Fired when results processing is known to be complete.
        /// </summary>
        public event EventHandler ResultsCompleted;

        /// <summary>
        /// Notifies subscribers that results proceesing is known to be complete.
        /// </summary>
        private void RaiseResultsCompleted()
        {
            if (this.ResultsCompleted != null)
            {
                this.ResultsCompleted(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Moves the summaries that belong to the given scenario into the given list.
        /// </summary>
        public void CacheSummarizedData(List<StatisticsReturnValueSummary> results, ObjectInstance rep)
        {
            lock (this.summaryResults)
            {
                this.RaiseBatchedResultsProcessed();

                List<StatisticIdentifier> keys = new List<StatisticIdentifier>();
                foreach (KeyValuePair<StatisticIdentifier, StatisticsReturnValueSummary> valuePair in this.summaryResults)
                {
                    // Summaries are matched by object identity, not by name, so only summaries
                    // built for this exact scenario object are moved.
                    if (Object.ReferenceEquals(valuePair.Value.Scenario, rep))
                    {
                        results.Add(valuePair.Value);
                        keys.Add(valuePair.Key);
                    }
                }

                // Keys are removed after the loop, because the dictionary cannot be changed while
                // it is being enumerated.
                keys.ForEach(this.RemoveSummary);
            }

            this.RaiseResultsCompleted();
        }

        /// <summary>
        /// Stores the given summary statistics.
        /// </summary>
        public void CacheSummarizedData(List<StatisticsReturnValueSummary> results)
        {
            lock (this.summaryResults)
            {
                this.RaiseBatchedResultsProcessed();

                // Incoming summaries replace any summary that has the same identifier.
                results.ForEach(this.AddOrOverwriteSummary);
            }

            this.RaiseResultsCompleted();
        }

        public void WriteSummaryTo(XmlWriter xw, ItemsDocumentWriter pRef, Experiment2 data)
        {
            lock (this.summaryResults)
            {
                if (pRef.IsNotHidden)
                {
                    // Nothing is written when there are no summaries and no unread stream, so the
                    // element is left out entirely.
                    if (this.summaryResults.Count > 0 || this.batchStream != null)
                    {
                        IArchiveEntry archiveItem;

                        // If current contents were read from an XML file, copy the entire contents to the archive
                        if ((this.batchStream != null) && this.batchStreamIsXml)
                        {
                            // If the XML stream has not been summarized yet and nothing is in
                            // memory, its bytes are copied into the archive unchanged instead of
                            // being parsed.
                            if (this.summaryResults.Count == 0)
                            {
                                xw.WriteStartElement("Results");
                                archiveItem = pRef.Archive.CreateEntry(string.Format("Results\\{0}\\{1} Results.xml", data.GetName(), data.Name));

                                // Write results data
                                using (System.IO.Stream archiveEntryStream = archiveItem.OpenWriteStream())
                                {
                                    // Copy results data across
                                    this.batchStream.CopyTo(archiveEntryStream);
                                    // The position is rewound after copying so the stream can be
                                    // read again later, for another save or for summarizing.
                                    this.batchStream.Position = 0;
                                }

                                xw.WriteStartElement("FileRef");
                                XmlFormatter.WriteAttribute(xw, "Name", archiveItem.Name);
                                xw.WriteEndElement();
                                xw.WriteEndElement();
                                return;
                            }

                            // If summaries are already in memory, the XML stream is merged into
                            // them first, and everything is then saved in the binary format.
                            this.RaiseBatchedResultsProcessed();
                        }

                        xw.WriteStartElement("BinaryResults");
                        XmlFormatter.WriteGuidAttribute(xw, "ResultSetId", data.GetResultSetId());
                        XmlFormatter.WriteRoundTripDateTimeAttribute(xw, "ResultSetTimeStampUtc", data.GetResultSetTimeStampUtc());
                        archiveItem = pRef.Archive.CreateEntry(string.Format("Results\\{0}\\{1} Results.stats", data.GetName(), data.Name));

                        // Write results data
                        using (System.IO.Stream archiveEntryStream = archiveItem.OpenWriteStream())
                        {
                            // Check for repeated summary binary data from previous save
                            if ((this.batchStream != null) && (this.summaryResults.Count == 0))
                            {
                                // Copy results data across
                                this.batchStream.CopyTo(archiveEntryStream);
                                this.batchStream.Position = 0;
                            }
                            else
                            {
                                // Convert results from memory format and write
                                this.RaiseBatchedResultsProcessed();
                                this.WriteBinarySummaryTo(archiveEntryStream, data);
                            }
                        }

                        xw.WriteStartElement("FileRef");
                        XmlFormatter.WriteAttribute(xw, "Name", archiveItem.Name);
                        xw.WriteEndElement();
                        xw.WriteEndElement();
                    }
                }
            }
        }

        public bool ReadSummaryFrom(XmlReader xr, XmlReadContext readContext, Experiment2 data)
        {
            return XmlFormatter.ReadSimpleElement(xr, "Results", null,
                delegate (XmlReader subXr)
                {
                    return XmlFormatter.ReadSimpleElement(subXr, "FileRef",
                        delegate (XmlReader subXr2)
                        {
                            // The archive entry is only opened here. Parsing waits until something
                            // needs the results, through RaiseBatchedResultsProcessed.
                            string elementName = subXr2.GetAttribute("Name");
                            // Defer reading until needed (on operations that access results)
                            this.batchStream = readContext.Archive().OpenReadStream(elementName);
                            this.batchStreamIsXml = true;
                        },
                        null
                    );
                }
            ) || XmlFormatter.ReadSimpleElement(xr, "BinaryResults",
                delegate (XmlReader occurrenceXr)
                {
                    // The result set id is read through ReadBoolAttribute with a Guid delegate.
                    XmlFormatter.ReadBoolAttribute(occurrenceXr, "ResultSetId",
                        delegate (Guid resultId)
                        {
                            data.SetResultSetId(resultId);
                        }
                    );
                    XmlFormatter.ReadRoundTripDateTimeAttribute(occurrenceXr, "ResultSetTimeStampUtc",
                        delegate (DateTime resultTimeStamp)
                        {
                            data.SetResultSetTimeStampUtc(resultTimeStamp);
                        }
                    );
                },
                delegate (XmlReader subXr)
                {
                    return XmlFormatter.ReadSimpleElement(subXr, "FileRef",
                        delegate (XmlReader subXr2)
                        {
                            string elementName = subXr2.GetAttribute("Name");
                            // Defer reading until needed (on operations that access results)
                            this.batchStream = readContext.Archive().OpenReadStream(elementName);
                            this.batchStreamIsXml = false;
                        },
                        null
                    );
                }
            );
        }

        /// <summary>
        /// Writes the summary data as XML.
        /// </summary>
        private void WriteSummaryTo(Stream output, Experiment2 data)
        {
            // Disposing the StreamWriter also disposes the output stream it wraps.
            using (System.IO.StreamWriter writer = new StreamWriter(output))
            {
                System.Xml.XmlWriter xw = XmlWriter.Create(writer, XmlSettings.WriterSettings);
                try
                {
                    ItemsDocumentWriter pWriteContext = new ItemsDocumentWriter();
                    xw.WriteStartDocument();
                    xw.WriteStartElement(ResultsElementName, "http://www.dorvetec.com/projects/v1");

                    if (data.GetModelSession() != null)
                    {
                        XmlFormatter.WriteAttribute(xw, "Model", data.GetName());
                    }

                    XmlFormatter.WriteAttribute(xw, "Experiment", data.Name);

                    // Write the context.
                    pWriteContext.WriteFileVersion(xw);

                    this.ForEachStatisticReturnValue((result) => result.WriteToXml(xw));

                    xw.WriteEndElement();
                }
                finally
                {
                    if (xw != null)
                    {
                        xw.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the summary data from XML.
        /// </summary>
        /// <param name="input"></param>
        private void ReadSummaryFrom(Stream input, ServiceContainer container)
        {
            using (StreamReader reader = new StreamReader(input))
            {
                // Disposing the reader also disposes the input stream. The caller's
                // CloseBatchStream then disposes it again.
                using (XmlReader xr = XmlReader.Create(reader, XmlSettings.ReaderSettings))
                {
                    xr.MoveToContent();

                    new XmlReadContext(container, XmlReadContext.ImportMode.Execution);

                    lock (this.summaryResults)
                    {
                        // Each statistic element is added through the same path the worker uses,
                        // so observations build up summaries here just as they do live.
                        XmlFormatter.ReadSimpleElement(xr, ResultsElementName, null, this.ReadFrom);
                    }

                    this.RaiseResultsCompleted();
                }
            }
        }

        /// <summary>
        /// Adds the string to the string table if it is not there yet.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="strings"></param>
        /// <param name="count"></param>
        private void AddString(string value, Dictionary<string, int> strings, ref int count)
        {
            int tempValue = 0;
            // Strings that are null or already in the table are skipped. Each new string takes the
            // current count as its index and then increments it.
            if ((value != null) && !strings.TryGetValue(value, out tempValue))
            {
                strings[value] = count;
                count++;
            }
        }

        /// <summary>
        /// Writes the summary data in binary form.
        /// </summary>
        private void WriteBinarySummaryTo(Stream output, Experiment2 data)
        {
            Dictionary<string, int> values = new Dictionary<string, int>();
            // Indexing starts at 1, which leaves slot 0 free. For example, with 3 distinct strings
            // the indexes are 1 to 3, and the table written has 4 entries, with slot 0 written as
            // an empty string.
            int distinctStringCount = 1;
            int resultCount = 0;
            this.ForEachStatisticReturnValue((result) =>
            {
                this.AddString(result.DataItem, values, ref distinctStringCount);
                this.AddString(result.DataSource, values, ref distinctStringCount);
                this.AddString(result.ObjectName, values, ref distinctStringCount);
                this.AddString(result.ObjectType, values, ref distinctStringCount);
                this.AddString(result.ScenarioName, values, ref distinctStringCount);
                this.AddString(result.StatisticCategory, values, ref distinctStringCount);
                this.AddString(result.StatisticType, values, ref distinctStringCount);
                this.AddString(result.TimePeriod, values, ref distinctStringCount);
                // The encoded identifier is stored as its own string, so WriteToByteStream can
                // look it up in the same table.
                this.AddString(StatisticIdentifier.Encode(result.StatisticType, result.TimePeriod, result.DisplayName), values, ref distinctStringCount);

                resultCount++;
            });

            // The array has one slot more than the number of strings to make room for the unused
            // slot 0.
            string[] valueList = new string[values.Count + 1];
            foreach (KeyValuePair<string, int> kvp in values)
            {
                valueList[kvp.Value] = kvp.Key;
            }

            BinaryWriter bw = new BinaryWriter(output);

            // Write a version denotement (0x0101)
            bw.Write((int)257);

            // Write the text
            bw.Write(valueList.Length);
            foreach (string value in valueList)
            {
                // Slot 0 is null and is written as an empty string, because
                // BinaryWriter.Write(string) does not accept null.
                if (value == null)
                {
                    bw.Write(string.Empty);
                }
                else
                {
                    bw.Write(value);
                }
            }

            // Write the data
            bw.Write(resultCount);
            // The results are enumerated in a second pass. The count written above comes from the
            // first pass, so the summaries must not change between the two.
            this.ForEachStatisticReturnValue((result) => result.WriteToByteStream(bw, values));
        }

        /// <summary>
        /// Reads the summary data in binary form.
        /// </summary>
        private void ReadSummaryFrom(Stream input)
        {
            try
            {
                BinaryReader br = new BinaryReader(input);
                br.ReadInt32();
                int valueCount = br.ReadInt32();
                string[] strings = new string[valueCount];
                // The dictionary maps each string back to its index, and it is handed to
                // CreateFromByteStream. If a string is repeated, such as several empty strings,
                // the last index wins.
                Dictionary<string, int> hash = new Dictionary<string, int>(valueCount);
                for (int i = 0; i < valueCount; i++)
                {
                    strings[i] = br.ReadString();
                    hash[strings[i]] = i;
                }
                int valueSetCount = br.ReadInt32();
                for (int i = 0; i < valueSetCount; i++)
                {
                    this.UpdateSummaryFromStatisticsResult(StatisticsReturnValue.CreateFromByteStream(br, strings, hash, this._Solution));
                }
            }
            catch
            {
                // Any read failure throws away every summary, including those loaded before the
                // failure, rather than keeping a partial set.
                this.summaryResults.Clear();
            }
        }

        private void RemoveSummary(StatisticIdentifier id)
        {
            this.summaryResults.Remove(id);
        }

        private void AddOrOverwriteSummary(StatisticsReturnValueSummary sum)
        {
            this.summaryResults[sum.Identifier] = sum;
        }

        /// <summary>
        /// Reads a statistics result and adds it to its summary.
        /// </summary>
        /// <param name="statisticXr"></param>
        /// <returns></returns>
        private bool ReadFrom(XmlReader statisticXr)
        {
            StatisticsReturnValue result = StatisticsReturnValue.CreateFromXml(statisticXr);
            if (result != null)
            {
                // A null result means the element was not a statistic, and returning false makes
                // the caller stop reading.
                this.UpdateSummaryFromStatisticsResult(result);
                return true;
            }

            return false;
        }

        /// <summary>
        /// A request to the worker: either a set of results to summarize or an event to signal.
        /// </summary>
        private class WorkItem
        {
            private StatisticsReporter results;
            private AutoResetEvent resetEvent;

            /// <summary>
            /// A WorkItem holds either results or an event, never both. When both are null it acts
            /// as the cancellation wake-up.
            /// </summary>
            public WorkItem(StatisticsReporter results)
            {
                this.results = results;
            }

            internal StatisticsReporter Results
            {
                get { return this.results; }
            }

            public WorkItem(AutoResetEvent resetEvent)
            {
                this.resetEvent = resetEvent;
            }

            internal AutoResetEvent ResetEvent
            {
                get { return this.resetEvent; }
            }
        }

        public class ArchiveFactory : IStatisticsArchiveFactory
        {
            public IStatisticsArchive CreateArchive(string archiveFilePath, int experimentNumberOfReplications)
            {
                return new Archive(this, archiveFilePath, experimentNumberOfReplications);
            }
        }

        private class Archive : StatisticsReporter
        {
            private ArchiveFactory factory;

            public Archive(ArchiveFactory factory, string path, int reps)
                : base(path, reps)
            {
                this.factory = factory;
            }
        }
    }
}
