/*
 * Runs the experiment's run lifecycle and stores its results. The run-completed callbacks stop
 * statistics collection, mark cancelled scenarios as stopped and then raise completion. Each
 * replication's results go into three scenario-ordered lists: response statistics, input-parameter
 * observations and input-uncertainty caches, and each entry is found or created on demand. Readers
 * query these lists for uncertainty results, sample sequences, a flattened detail list and
 * staleness messages, while clearing removes entries for chosen scenarios or for all of them and
 * then stamps a new result-set id. RaiseRunStarted turns off change events on two result lists,
 * and RaiseRunCompleted turns them back on and resets them, so the two calls must be paired.
 */
using App.Experiments;
using Bindings;
using Buffers;
using ComponentExtensions;
using Descriptors;
using Localization;
using ReplicationRunner;
using GalteZa;
using DorvetecReplicationRunnerContracts;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Tables;
using Dorvetec;
using RalnoNor;
using Observation = ReplicationRunner.Observation;

namespace Experimentation
{
    internal sealed partial class Experiment2 : Bindings.ObjectDefinition, IBindingList, ICollection, IEnumerable, IList, ITypedList, ICancelAddNew, IItemDescriptor, INotifyPropertyChanged, IBindingSource, IExperiment, IRunSetup, IExperimentControls, INamedDorvetecCollection<IExperimentControl>, IDorvetecCollection<IExperimentControl>, IEnumerable<IExperimentControl>, IExperimentResponses, INamedDorvetecCollection<IExperimentResponse>, IDorvetecCollection<IExperimentResponse>, IEnumerable<IExperimentResponse>, INamedMutableDorvetecCollection<IExperimentResponse>, IMutableDorvetecCollection<IExperimentResponse>, IExperimentConstraints, INamedDorvetecCollection<IExperimentConstraint>, IDorvetecCollection<IExperimentConstraint>, IEnumerable<IExperimentConstraint>, IScenarios, INamedDorvetecCollection<IScenario>, IDorvetecCollection<IScenario>, IEnumerable<IScenario>, INamedMutableDorvetecCollection<IScenario>, IMutableDorvetecCollection<IScenario>, IExperimentParameters, INamedDorvetecCollection<IExperimentParameter>, IDorvetecCollection<IExperimentParameter>, IEnumerable<IExperimentParameter>, IStatisticsSettings, IDisposable, ICollectionProvider, IEditableObject
    {
        /// <summary>
        /// Handles the runner's completion callback. While an asynchronous run is active, it calls
        /// KillAndProcessOutstandingResults with a limit of 10000 and then ends statistics
        /// collection, whatever that call returns.
        /// </summary>
        private void HandleRunCompleted(object sender, RunCompletedEventArgs e)
        {
            // Error and Cancelled are read through the AsyncCompletedEventArgs base type. The
            // error is copied into a local so a timeout error can replace it without changing the
            // event args.
            Exception error = ((AsyncCompletedEventArgs)e).Error;
            if (this.IsAsyncRunActive())
            {
                bool collected = this.GetStatisticsCollector().KillAndProcessOutstandingResults(10000);
                this.EndStatisticsCollection();
                // A timeout becomes the reported error only when the runner gave none. For
                // example, a runner error plus a timeout reports the runner error alone, and a
                // timeout with no error reports the InvalidOperationException.
                if (!collected && error == null)
                {
                    error = new InvalidOperationException("Time expired waiting for statistics to be returned from background thread.");
                }
            }
            // On cancellation, any scenario that did not reach Completed is set to Stopped.
            // Scenarios that finished before the cancel keep Completed.
            if (((AsyncCompletedEventArgs)e).Cancelled)
            {
                foreach (GalteZa.IScenario item in this.GetInstances())
                {
                    // The cast requires every instance from GetInstances to be a ScenarioInstance;
                    // any other type throws InvalidCastException here.
                    ScenarioInstance scenario = (ScenarioInstance)item;
                    if (scenario.ExperimentStatus != ExperimentationStatus.Completed)
                    {
                        scenario.ExperimentStatus = ExperimentationStatus.Stopped;
                    }
                }
            }
            // Completion is raised only after collection has ended and statuses are fixed, so
            // subscribers see the final scenario states and the adjusted error.
            this.RaiseRunCompleted(error, ((AsyncCompletedEventArgs)e).Cancelled, e.Message);
        }

        /// <summary>
        /// Second completion callback. It ends statistics collection only if collection is still
        /// active, because HandleRunCompleted may already have ended it, and then raises Finished.
        /// </summary>
        private void CleanupAfterRun(object sender, RunCompletedEventArgs e)
        {
            if (this.IsStatisticsCollectionActive())
            {
                this.EndStatisticsCollection();
            }
            this.RaiseFinished();
        }

        /// <summary>
        /// Finished is stored in the detailsChanged field. The add loop reads the current delegate,
        /// builds a combined one and publishes it only if the field still holds the value it read.
        /// If another thread changed the field in between, the loop retries with the newer value,
        /// so concurrent subscriptions are not lost.
        /// </summary>
        public event EventHandler<EventArgs> Finished
        {
            add
            {
                EventHandler<EventArgs> current = this.detailsChanged;
                EventHandler<EventArgs> original;
                do
                {
                    original = current;
                    EventHandler<EventArgs> combined = (EventHandler<EventArgs>)Delegate.Combine(original, value);
                    // CompareExchange returns the value the field held before the call, so
                    // equality with original means the swap took place and the loop ends.
                    current = Interlocked.CompareExchange<EventHandler<EventArgs>>(ref this.detailsChanged, combined, original);
                }
                while (current != original);
            }
            remove
            {
                EventHandler<EventArgs> current = this.detailsChanged;
                EventHandler<EventArgs> original;
                do
                {
                    original = current;
                    // Delegate.Remove drops the last matching occurrence of value and yields null
                    // once the list is empty. Removing a handler that was never added leaves the
                    // delegate unchanged, and the loop ends after one pass.
                    EventHandler<EventArgs> remaining = (EventHandler<EventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange<EventHandler<EventArgs>>(ref this.detailsChanged, remaining, original);
                }
                while (current != original);
            }
        }

        /// <summary>
        /// Raises Finished with EventArgs.Empty to the subscribed handlers; with no subscribers it
        /// does nothing.
        /// </summary>
        private void RaiseFinished()
        {
            if (this.detailsChanged != null)
            {
                this.detailsChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or creates the scenario's uncertainty cache and asks it for the named response's
        /// result. A null responseName instead yields a result whose value is NaN, with the
        /// localized no-results text formatted with the scenario's InstanceName, so callers get a
        /// result object rather than null.
        /// </summary>
        public UncertaintyAnalysisResult GetScenarioResult(ScenarioInstance scenario, string responseName)
        {
            string message = null;
            // Querying a scenario that has no cache yet adds an empty cache entry to
            // uncertaintyResults as a side effect.
            InputUncertainty uncertainty = this.GetOrAddCache(scenario);
            if (uncertainty != null && responseName != null)
            {
                return uncertainty.ComputeUncertainty(responseName);
            }
            message = string.Format(ResourceStrings.ErrorInputUncertaintyNoResultsForScenario(), scenario.InstanceName);
            return new UncertaintyAnalysisResult(double.NaN, null, message, null);
        }

        /// <summary>
        /// Flattens the input-parameter samples of all of the scenario's bootstrap entries into one
        /// sequence; the SelectMany overload also passes each entry's zero-based position. The
        /// selector delegate is created on first use and kept in
        /// ResponseFilters.InputSamplesSelector for later calls. The sequence is deferred, so
        /// entries are read when the caller enumerates it.
        /// </summary>
        public IEnumerable<ExperimentInputUncertaintyInputParameterSample> GetInputSamples(ScenarioInstance scenario)
        {
            InputUncertainty uncertainty = this.GetOrAddCache(scenario);
            if (uncertainty != null)
            {
                return Enumerable.SelectMany(uncertainty.GetBootstrapEntries(), ResponseFilters.InputSamplesSelector ?? (ResponseFilters.InputSamplesSelector = new Func<BootstrapEntry, int, IEnumerable<ExperimentInputUncertaintyInputParameterSample>>(ResponseFilters.Instance.SelectInputSamples)));
            }
            return null;
        }

        /// <summary>
        /// Works like GetInputSamples but yields the values of one response. A new
        /// ResponseValueSelector is made on each call because it holds that call's responseName.
        /// </summary>
        public IEnumerable<ExperimentInputUncertaintyResponseValue> GetResponseValues(ScenarioInstance scenario, string responseName)
        {
            ResponseValueSelector selector = new ResponseValueSelector();
            selector.ResponseName = responseName;
            InputUncertainty uncertainty = this.GetOrAddCache(scenario);
            if (uncertainty != null)
            {
                return Enumerable.SelectMany(uncertainty.GetBootstrapEntries(), new Func<BootstrapEntry, int, IEnumerable<ExperimentInputUncertaintyResponseValue>>(selector.SelectValues));
            }
            return null;
        }

        /// <summary>
        /// Adds each response value of one replication to that scenario's statistics, tagged with
        /// the replication number, and creates the statistics entry the first time a name appears.
        /// Changes are made under detailLock, and the scenario-change notification is sent after
        /// the lock is released.
        /// </summary>
        private void ApplyResponseResults(ReplicationResult result, ScenarioInstance scenario)
        {
            lock (this.detailLock)
            {
                foreach (RunReplicationResponseResult responseResult in result.GetResponseResults())
                {
                    this.GetOrAddResponse(scenario, responseResult.Name).AddObservation(responseResult.Value, result.ReplicationNumber);
                }
            }
            this.NotifyScenarioChanged(scenario);
        }

        /// <summary>
        /// Records each input parameter value of the replication as an observation tagged with its
        /// replication number, under eventLock. Unlike the response path, it sends no
        /// scenario-change notification.
        /// </summary>
        private void ApplyInputResults(ReplicationResult result, ScenarioInstance scenario)
        {
            lock (this.eventLock)
            {
                foreach (RunReplicationInputParameterResult parameterResult in result.GetInputParameterResults())
                {
                    this.GetOrAddParameter(scenario, parameterResult.Name).AddObservation(parameterResult.Value, result.ReplicationNumber);
                }
            }
        }

        /// <summary>
        /// Attaches the replication's response values to the bootstrap entry whose inputs that
        /// replication used. The work runs under countLock, and the cache is created if it is
        /// missing.
        /// </summary>
        private void ApplyReplicationResults(ReplicationResult result, ScenarioInstance scenario)
        {
            lock (this.countLock)
            {
                InputUncertainty uncertainty = this.GetOrAddCache(scenario);
                // The samples index is 1-based, and an index outside 1 to Count is skipped. With 3
                // entries, index 1 maps to entry 0 and index 3 to entry 2, while index 0 or 4
                // stores nothing.
                if (result.GetInputParameterSamplesIndex() > 0 && result.GetInputParameterSamplesIndex() <= uncertainty.GetBootstrapEntries().Count)
                {
                    BootstrapEntry entry = uncertainty.GetBootstrapEntries()[result.GetInputParameterSamplesIndex() - 1];
                    foreach (RunReplicationResponseResult responseResult in result.GetResponseResults())
                    {
                        entry.AddResponseValue(responseResult.Name, responseResult.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the statistics entry for this scenario and response name. The scenario is
        /// matched by reference and the name through StringExtensions.IsSameIgnoreCaseAlt. If no
        /// entry exists, the ExperimentResponse with that name is looked up in inputs, and a new
        /// entry is built with the scenario's position in GetInstances. A null name never matches,
        /// so each call with null adds a new entry whose Response is null. An unknown name also
        /// gets an entry, with a null Response.
        /// </summary>
        public ResponseStatistics GetOrAddResponse(ScenarioInstance scenario, string responseName)
        {
            // The insertion object carries the new item into FollowsItem, which FindIndex calls on
            // each existing element to find where the new item belongs.
            ResponseStatisticsInsertion insertion = new ResponseStatisticsInsertion();
            foreach (ResponseStatistics statistics in this.experimentControls)
            {
                if (scenario == statistics.Scenario && responseName != null && statistics.Response != null && StringExtensions.IsSameIgnoreCaseAlt(responseName, statistics.Response.Name))
                {
                    return statistics;
                }
            }
            ExperimentResponse response = null;
            foreach (ExperimentResponse candidate in this.inputs)
            {
                if (responseName != null && StringExtensions.IsSameIgnoreCaseAlt(candidate.Name, responseName))
                {
                    response = candidate;
                    break;
                }
            }
            // IndexOf yields -1 when the scenario is not among the instances, and that value is
            // stored as the position unchanged.
            insertion.Item = new ResponseStatistics(scenario, response, this.GetInstances().IndexOf(scenario));
            // The new item is inserted before the first existing item that FollowsItem selects.
            // When FindIndex finds none and returns -1, the item is appended, which keeps the list
            // in the order FollowsItem defines.
            int index = CollectionHelper.FindIndex<ResponseStatistics>(this.experimentControls, new Func<ResponseStatistics, bool>(insertion.FollowsItem));
            if (index != -1)
            {
                this.experimentControls.Insert(index, insertion.Item);
            }
            else
            {
                this.experimentControls.Add(insertion.Item);
            }
            return insertion.Item;
        }

        /// <summary>
        /// Uses the same find-or-insert pattern over inputParameterResults, keyed by scenario
        /// reference and parameter name. Here the new entry stores the name itself, with no
        /// catalogue lookup, and a null name likewise adds a new entry on each call.
        /// </summary>
        internal ScenarioObservations GetOrAddParameter(ScenarioInstance scenario, string parameterName)
        {
            ParameterObservationsInsertion insertion = new ParameterObservationsInsertion();
            foreach (ScenarioObservations observations in this.inputParameterResults)
            {
                if (scenario == observations.Scenario && parameterName != null && observations.GetInputParameter() != null && StringExtensions.IsSameIgnoreCaseAlt(parameterName, observations.GetInputParameter()))
                {
                    return observations;
                }
            }
            insertion.Item = new ScenarioObservations(scenario, parameterName, this.GetInstances().IndexOf(scenario));
            int index = CollectionHelper.FindIndex<ScenarioObservations>(this.inputParameterResults, new Func<ScenarioObservations, bool>(insertion.FollowsItem));
            if (index != -1)
            {
                this.inputParameterResults.Insert(index, insertion.Item);
            }
            else
            {
                this.inputParameterResults.Add(insertion.Item);
            }
            return insertion.Item;
        }

        /// <summary>
        /// Keeps one InputUncertainty per scenario, matched by reference only. The method returns
        /// either the existing entry or a new one, placed in position order like the other two
        /// lists.
        /// </summary>
        internal InputUncertainty GetOrAddCache(ScenarioInstance scenario)
        {
            InputUncertaintyInsertion insertion = new InputUncertaintyInsertion();
            foreach (InputUncertainty uncertainty in this.uncertaintyResults)
            {
                if (scenario == uncertainty.Scenario)
                {
                    return uncertainty;
                }
            }
            insertion.Item = new InputUncertainty(scenario, this.GetInstances().IndexOf(scenario));
            int index = CollectionHelper.FindIndex<InputUncertainty>(this.uncertaintyResults, new Func<InputUncertainty, bool>(insertion.FollowsItem));
            if (index != -1)
            {
                this.uncertaintyResults.Insert(index, insertion.Item);
            }
            else
            {
                this.uncertaintyResults.Add(insertion.Item);
            }
            return insertion.Item;
        }

        /// <summary>
        /// Returns the live statistics list, not a copy, so changes made by callers alter the
        /// experiment's results directly.
        /// </summary>
        public BindingList<ResponseStatistics> GetResponses()
        {
            return this.experimentControls;
        }

        /// <summary>
        /// Builds the flattened detail list on the first request, fills it from the current
        /// statistics and subscribes OnParameterListChanged to experimentControls.ListChanged.
        /// Because this happens inside the null check, the handler is attached once, and later
        /// calls return the same list.
        /// </summary>
        public BindingList<ExperimentResponseResultDetail> GetResultDetails()
        {
            if (this.responseResultDetails == null)
            {
                this.responseResultDetails = new BindingList<ExperimentResponseResultDetail>();
                this.RebuildResultDetails();
                this.experimentControls.ListChanged += this.OnParameterListChanged;
            }
            return this.responseResultDetails;
        }

        /// <summary>
        /// Regenerates one detail row for each observation of each statistics entry, in list order.
        /// Events are off while rows are added, so bound views get a single Reset from
        /// ResetBindings rather than one event per row.
        /// </summary>
        private void RebuildResultDetails()
        {
            this.responseResultDetails.RaiseListChangedEvents = false;
            this.responseResultDetails.Clear();
            foreach (ResponseStatistics statistics in this.experimentControls)
            {
                foreach (Observation observation in statistics.ObservationRecords)
                {
                    this.responseResultDetails.Add(new ExperimentResponseResultDetail(statistics.Scenario, observation.GetReplication(), statistics.Response, observation.GetValue()));
                }
            }
            this.responseResultDetails.RaiseListChangedEvents = true;
            this.responseResultDetails.ResetBindings();
        }

        public BindingList<ScenarioObservations> GetParameters()
        {
            return this.inputParameterResults;
        }

        /// <summary>
        /// Returns the out-of-date text when activeRunId is set (not -1) and differs from
        /// GetNestingDepth on the session's object definition. For example, a stored 4 against a
        /// current 5 gives the message, while 5 against 5, or a stored -1, gives null.
        /// </summary>
        public string GetStatusMessage()
        {
            if (this.activeRunId != -1)
            {
                int currentTimeStepValue = this.GetModelSession().GetObjectDefinition().GetNestingDepth();
                if (this.activeRunId != currentTimeStepValue)
                {
                    return ResourceStrings.ExperimentResultsOutOfDate();
                }
            }
            return null;
        }

        /// <summary>
        /// Performs the same staleness check for one scenario, using its cache's GetBootstrapIndex,
        /// where -1 means unset. Like the other cache readers, it creates the cache if the scenario
        /// has none.
        /// </summary>
        public string GetScenarioMessage(ScenarioInstance scenario)
        {
            InputUncertainty uncertainty = this.GetOrAddCache(scenario);
            if (uncertainty != null && uncertainty.GetBootstrapIndex() != -1)
            {
                int currentTimeStepValue = this.GetModelSession().GetObjectDefinition().GetNestingDepth();
                if (uncertainty.GetBootstrapIndex() != currentTimeStepValue)
                {
                    return ResourceStrings.ExperimentInputUncertaintyResultsOutOfDate();
                }
            }
            return null;
        }

        /// <summary>
        /// Cancels any asynchronous run before touching results. A null argument covers all
        /// scenarios: each instance is reset through the cached ResponseFilters.ScenarioResetter,
        /// and the null is passed on so both helpers clear everything. Otherwise only the listed
        /// scenarios are reset and removed. StateChanged is raised last, after every store is
        /// cleared.
        /// </summary>
        public void ClearScenarios(IEnumerable<ScenarioInstance> scenarios)
        {
            this.RunAsyncCancel();
            if (scenarios == null)
            {
                this.GetInstances().ForEach(ResponseFilters.ScenarioResetter ?? (ResponseFilters.ScenarioResetter = new Action<ObjectInstance>(ResponseFilters.Instance.ResetScenario)));
            }
            else
            {
                foreach (ScenarioInstance scenario in scenarios)
                {
                    scenario.ResetResults();
                }
            }
            this.RemoveScenarioEntries(scenarios);
            this.RemoveScenarioResponses(scenarios);
            this.RaiseStateChanged();
        }

        /// <summary>
        /// Clears the results of every scenario by passing null, which selects the clear-all path
        /// in each helper.
        /// </summary>
        public void Reset()
        {
            this.ClearScenarios(null);
        }

        /// <summary>
        /// Removes results from the statistics collector and from the three result lists. With null
        /// it disposes every statistics entry and empties all three lists. With a set it removes
        /// only matching entries, and both paths end by stamping a new result-set id and time.
        /// </summary>
        private void RemoveScenarioEntries(IEnumerable<ScenarioInstance> scenarios)
        {
            this.GetStatisticsCollector().ClearAllResults(scenarios);
            if (scenarios == null)
            {
                foreach (ResponseStatistics statistics in this.experimentControls)
                {
                    statistics.Dispose();
                }
                this.experimentControls.Clear();
                this.inputParameterResults.Clear();
                this.uncertaintyResults.Clear();
            }
            else
            {
                // The hash set gives constant-time membership tests in the loops below; a scenario
                // listed twice in the argument makes no difference.
                HashSet<ScenarioInstance> hashSet = new HashSet<ScenarioInstance>(scenarios);
                try
                {
                    this.GetResponses().RaiseListChangedEvents = false;
                    // The loop runs backwards so RemoveAt does not shift items not yet visited.
                    // For example, removing index 3 leaves indices 0 to 2 unchanged for the next
                    // steps.
                    for (int i = this.GetResponses().Count - 1; i >= 0; i--)
                    {
                        ResponseStatistics statistics = this.GetResponses()[i];
                        if (hashSet.Contains(statistics.Scenario))
                        {
                            // Each entry is taken out of the list before it is disposed, so bound
                            // views never see a disposed item left in place.
                            this.GetResponses().RemoveAt(i);
                            statistics.Dispose();
                        }
                    }
                }
                finally
                {
                    // The finally block turns events back on even if a Dispose throws, and
                    // ResetBindings makes bound views reload once for the whole batch.
                    this.GetResponses().RaiseListChangedEvents = true;
                    this.GetResponses().ResetBindings();
                }
                try
                {
                    this.inputParameterResults.RaiseListChangedEvents = false;
                    for (int j = this.inputParameterResults.Count - 1; j >= 0; j--)
                    {
                        ScenarioObservations observations = this.inputParameterResults[j];
                        if (hashSet.Contains(observations.Scenario))
                        {
                            // Parameter observations are only removed; unlike response statistics,
                            // they are not disposed.
                            this.inputParameterResults.RemoveAt(j);
                        }
                    }
                }
                finally
                {
                    this.inputParameterResults.RaiseListChangedEvents = true;
                    this.inputParameterResults.ResetBindings();
                }
                for (int k = this.uncertaintyResults.Count - 1; k >= 0; k--)
                {
                    InputUncertainty uncertainty = this.uncertaintyResults[k];
                    if (hashSet.Contains(uncertainty.Scenario))
                    {
                        this.uncertaintyResults.RemoveAt(k);
                    }
                }
            }
            // This runs on both paths, so every clear, even of an empty selection, produces a new
            // result-set identity.
            this.StampRun();
        }

        /// <summary>
        /// Clears two more stores: responseStores, keyed by scenario, and inputSamples, which maps
        /// each ExperimentResponse to its statistics list. With null, every listed statistics
        /// object is disposed and both stores are emptied. Otherwise the listed scenarios' keys are
        /// dropped, and matching statistics are removed and then disposed from each list. Response
        /// keys remain even when their lists become empty.
        /// </summary>
        private void RemoveScenarioResponses(IEnumerable<ScenarioInstance> scenarios)
        {
            if (scenarios == null)
            {
                this.responseStores.Clear();
                using (Dictionary<ExperimentResponse, List<ResponseStatistics>>.Enumerator enumerator = this.inputSamples.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        KeyValuePair<ExperimentResponse, List<ResponseStatistics>> keyValuePair = enumerator.Current;
                        foreach (ResponseStatistics statistics in keyValuePair.Value)
                        {
                            statistics.Dispose();
                        }
                    }
                }
                this.inputSamples.Clear();
                return;
            }
            foreach (ScenarioInstance key in scenarios)
            {
                if (this.responseStores.ContainsKey(key))
                {
                    this.responseStores.Remove(key);
                }
            }
            HashSet<ScenarioInstance> hashSet = new HashSet<ScenarioInstance>(scenarios);
            foreach (KeyValuePair<ExperimentResponse, List<ResponseStatistics>> keyValuePair2 in this.inputSamples)
            {
                for (int i = keyValuePair2.Value.Count - 1; i >= 0; i--)
                {
                    ResponseStatistics statistics = keyValuePair2.Value[i];
                    if (hashSet.Contains(statistics.Scenario))
                    {
                        keyValuePair2.Value.RemoveAt(i);
                        statistics.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Gives the result set a new Guid and a UTC timestamp.
        /// </summary>
        private void StampRun()
        {
            this.SetResultSetId(Guid.NewGuid());
            this.SetResultSetTimeStampUtc(DateTime.UtcNow);
        }

        /// <summary>
        /// True while HasActiveRun reports a run in progress; the property keeps no state of its
        /// own.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return this.HasActiveRun();
            }
        }

        /// <summary>
        /// Uses the same compare-exchange subscription loop as Finished, over the runStarted field.
        /// </summary>
        public event EventHandler<RunStartedEventArgs> RunStarted
        {
            add
            {
                EventHandler<RunStartedEventArgs> current = this.runStarted;
                EventHandler<RunStartedEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<RunStartedEventArgs> combined = (EventHandler<RunStartedEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange<EventHandler<RunStartedEventArgs>>(ref this.runStarted, combined, original);
                }
                while (current != original);
            }
            remove
            {
                EventHandler<RunStartedEventArgs> current = this.runStarted;
                EventHandler<RunStartedEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<RunStartedEventArgs> remaining = (EventHandler<RunStartedEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange<EventHandler<RunStartedEventArgs>>(ref this.runStarted, remaining, original);
                }
                while (current != original);
            }
        }

        /// <summary>
        /// Sends a Reset on the experiment's own list, then turns off change events on the
        /// statistics and parameter lists so per-replication additions do not notify bound views;
        /// RaiseRunCompleted turns them back on. It records runStartTime in local time for the
        /// elapsed span, and if any scheduled table passes the export-starting filter it sends a
        /// beginning message through ControlAdded before raising RunStarted.
        /// </summary>
        internal void RaiseRunStarted()
        {
            this.RaiseListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
            this.experimentControls.RaiseListChangedEvents = false;
            this.inputParameterResults.RaiseListChangedEvents = false;
            this.runStartTime = DateTime.Now;
            // The filter delegate is created once and cached in ResponseFilters. Where is
            // deferred, and Any stops at the first matching table.
            IEnumerable<BoundTable> source = this.experimentSettings.GetObjectDefinition().GetScheduleHelper().Where(ResponseFilters.ExportStartingFilter ?? (ResponseFilters.ExportStartingFilter = new Func<BoundTable, bool>(ResponseFilters.Instance.IsExportStartingTable)));
            if (source.Any<BoundTable>())
            {
                this.ControlAdded?.Invoke(this, new ImportEventArgs(string.Format(ResourceStrings.OutputMessageDataExportBeginningExperiment(), this.Name), SortDirection.Direction0));
            }
            if (this.runStarted != null)
            {
                this.runStarted(this, new RunStartedEventArgs());
            }
        }

        public event EventHandler<RunCompletedEventArgs> RunCompleted
        {
            add
            {
                EventHandler<RunCompletedEventArgs> current = this.runCompleted;
                EventHandler<RunCompletedEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<RunCompletedEventArgs> combined = (EventHandler<RunCompletedEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange<EventHandler<RunCompletedEventArgs>>(ref this.runCompleted, combined, original);
                }
                while (current != original);
            }
            remove
            {
                EventHandler<RunCompletedEventArgs> current = this.runCompleted;
                EventHandler<RunCompletedEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<RunCompletedEventArgs> remaining = (EventHandler<RunCompletedEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange<EventHandler<RunCompletedEventArgs>>(ref this.runCompleted, remaining, original);
                }
                while (current != original);
            }
        }

        /// <summary>
        /// Turns events back on and resets both result lists before raising RunCompleted, so
        /// subscribers read current lists. Elapsed time is local now minus runStartTime; for
        /// example, a start 150 seconds earlier gives 00:02:30. The export-complete message goes
        /// through ControlRemoved when any table passes the completed filter, and a final Reset on
        /// the experiment's own list closes the run.
        /// </summary>
        internal void RaiseRunCompleted(Exception error, bool cancelled, string message)
        {
            this.experimentControls.RaiseListChangedEvents = true;
            this.experimentControls.ResetBindings();
            this.inputParameterResults.RaiseListChangedEvents = true;
            this.inputParameterResults.ResetBindings();
            TimeSpan elapsed = DateTime.Now - this.runStartTime;
            if (this.runCompleted != null)
            {
                this.runCompleted(this, new RunCompletedEventArgs(error, cancelled, elapsed, message));
            }
            IEnumerable<BoundTable> source = this.experimentSettings.GetObjectDefinition().GetScheduleHelper().Where(ResponseFilters.ExportCompletedFilter ?? (ResponseFilters.ExportCompletedFilter = new Func<BoundTable, bool>(ResponseFilters.Instance.IsExportCompletedTable)));
            if (source.Any<BoundTable>())
            {
                if (this.ControlRemoved != null)
                {
                    this.ControlRemoved(this, new ImportEventArgs(ResourceStrings.OutputMessageDataExportExperimentComplete(), SortDirection.Direction2));
                }
            }
            this.RaiseListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        /// <summary>
        /// Uses the same compare-exchange subscription loop, over progressHandler.
        /// </summary>
        public event EventHandler<RunProgressChangedEventArgs> RunProgressChanged
        {
            add
            {
                EventHandler<RunProgressChangedEventArgs> current = this.progressHandler;
                EventHandler<RunProgressChangedEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<RunProgressChangedEventArgs> combined = (EventHandler<RunProgressChangedEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange<EventHandler<RunProgressChangedEventArgs>>(ref this.progressHandler, combined, original);
                }
                while (current != original);
            }
            remove
            {
                EventHandler<RunProgressChangedEventArgs> current = this.progressHandler;
                EventHandler<RunProgressChangedEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<RunProgressChangedEventArgs> remaining = (EventHandler<RunProgressChangedEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange<EventHandler<RunProgressChangedEventArgs>>(ref this.progressHandler, remaining, original);
                }
                while (current != original);
            }
        }

        /// <summary>
        /// Forwards the progress value unchanged; no range is enforced here.
        /// </summary>
        internal void RaiseProgressChanged(int progress)
        {
            if (this.progressHandler != null)
            {
                this.progressHandler(this, new RunProgressChangedEventArgs(progress));
            }
        }

        /// <summary>
        /// Uses the same compare-exchange subscription loop, over scenarioStarted.
        /// </summary>
        public event EventHandler<ScenarioStartedEventArgs> ScenarioStarted
        {
            add
            {
                EventHandler<ScenarioStartedEventArgs> current = this.scenarioStarted;
                EventHandler<ScenarioStartedEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<ScenarioStartedEventArgs> combined = (EventHandler<ScenarioStartedEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange<EventHandler<ScenarioStartedEventArgs>>(ref this.scenarioStarted, combined, original);
                }
                while (current != original);
            }
            remove
            {
                EventHandler<ScenarioStartedEventArgs> current = this.scenarioStarted;
                EventHandler<ScenarioStartedEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<ScenarioStartedEventArgs> remaining = (EventHandler<ScenarioStartedEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange<EventHandler<ScenarioStartedEventArgs>>(ref this.scenarioStarted, remaining, original);
                }
                while (current != original);
            }
        }

        /// <summary>
        /// Notifies subscribers that a scenario began; with no handlers it does nothing.
        /// </summary>
        internal void RaiseScenarioStarted(ScenarioInstance scenario)
        {
            if (this.scenarioStarted != null)
            {
                this.scenarioStarted(this, new ScenarioStartedEventArgs(scenario));
            }
        }

        /// <summary>
        /// Uses the same compare-exchange subscription loop, over replicationStarted.
        /// </summary>
        public event EventHandler<ReplicationStartedEventArgs> ReplicationStarted
        {
            add
            {
                EventHandler<ReplicationStartedEventArgs> current = this.replicationStarted;
                EventHandler<ReplicationStartedEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<ReplicationStartedEventArgs> combined = (EventHandler<ReplicationStartedEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange<EventHandler<ReplicationStartedEventArgs>>(ref this.replicationStarted, combined, original);
                }
                while (current != original);
            }
            remove
            {
                EventHandler<ReplicationStartedEventArgs> current = this.replicationStarted;
                EventHandler<ReplicationStartedEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<ReplicationStartedEventArgs> remaining = (EventHandler<ReplicationStartedEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange<EventHandler<ReplicationStartedEventArgs>>(ref this.replicationStarted, remaining, original);
                }
                while (current != original);
            }
        }

        /// <summary>
        /// Passes the scenario and replication number to subscribers unchanged.
        /// </summary>
        internal void RaiseReplicationStarted(ScenarioInstance scenario, int replication)
        {
            if (this.replicationStarted != null)
            {
                this.replicationStarted(this, new ReplicationStartedEventArgs(scenario, replication));
            }
        }

        /// <summary>
        /// Uses the same compare-exchange subscription loop, over replicationEnded.
        /// </summary>
        public event EventHandler<ReplicationEndedEventArgs> ReplicationEnded
        {
            add
            {
                EventHandler<ReplicationEndedEventArgs> current = this.replicationEnded;
                EventHandler<ReplicationEndedEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<ReplicationEndedEventArgs> combined = (EventHandler<ReplicationEndedEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange<EventHandler<ReplicationEndedEventArgs>>(ref this.replicationEnded, combined, original);
                }
                while (current != original);
            }
            remove
            {
                EventHandler<ReplicationEndedEventArgs> current = this.replicationEnded;
                EventHandler<ReplicationEndedEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<ReplicationEndedEventArgs> remaining = (EventHandler<ReplicationEndedEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange<EventHandler<ReplicationEndedEventArgs>>(ref this.replicationEnded, remaining, original);
                }
                while (current != original);
            }
        }

        /// <summary>
        /// Bundles the replication's run time, simulation time, final status and message into one
        /// args object; nothing is raised when there are no handlers.
        /// </summary>
        internal void RaiseReplicationEnded(ScenarioInstance scenario, int replication, double runTime, double simulationTime, ExperimentationStatus status, string message)
        {
            if (this.replicationEnded != null)
            {
                this.replicationEnded(this, new ReplicationEndedEventArgs(scenario, replication, runTime, simulationTime, status, message));
            }
        }

        /// <summary>
        /// Method-based subscription for log messages, using the same lock-free compare-exchange
        /// loop on logHandler as the event accessors.
        /// </summary>
        public void AddMessageHandler(EventHandler<ReplicationRunner.MessageEventArgs> handler)
        {
            EventHandler<ReplicationRunner.MessageEventArgs> current = this.logHandler;
            EventHandler<ReplicationRunner.MessageEventArgs> original;
            do
            {
                original = current;
                EventHandler<ReplicationRunner.MessageEventArgs> combined = (EventHandler<ReplicationRunner.MessageEventArgs>)Delegate.Combine(original, handler);
                current = Interlocked.CompareExchange<EventHandler<ReplicationRunner.MessageEventArgs>>(ref this.logHandler, combined, original);
            }
            while (current != original);
        }

        /// <summary>
        /// Removes a log handler with the same retry loop; removing a handler that is absent leaves
        /// logHandler unchanged.
        /// </summary>
        public void RemoveMessageHandler(EventHandler<ReplicationRunner.MessageEventArgs> handler)
        {
            EventHandler<ReplicationRunner.MessageEventArgs> current = this.logHandler;
            EventHandler<ReplicationRunner.MessageEventArgs> original;
            do
            {
                original = current;
                EventHandler<ReplicationRunner.MessageEventArgs> remaining = (EventHandler<ReplicationRunner.MessageEventArgs>)Delegate.Remove(original, handler);
                current = Interlocked.CompareExchange<EventHandler<ReplicationRunner.MessageEventArgs>>(ref this.logHandler, remaining, original);
            }
            while (current != original);
        }

        /// <summary>
        /// Wraps the text in a ReplicationRunner.MessageEventArgs and sends it to the log
        /// subscribers, if there are any.
        /// </summary>
        internal void RaiseLog(string message)
        {
            if (this.logHandler != null)
            {
                this.logHandler(this, new ReplicationRunner.MessageEventArgs(message));
            }
        }

        public event EventHandler<ScenarioEndedEventArgs> ScenarioEnded
        {
            add
            {
                EventHandler<ScenarioEndedEventArgs> current = this.scenarioEnded;
                EventHandler<ScenarioEndedEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<ScenarioEndedEventArgs> combined = (EventHandler<ScenarioEndedEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange<EventHandler<ScenarioEndedEventArgs>>(ref this.scenarioEnded, combined, original);
                }
                while (current != original);
            }
            remove
            {
                EventHandler<ScenarioEndedEventArgs> current = this.scenarioEnded;
                EventHandler<ScenarioEndedEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<ScenarioEndedEventArgs> remaining = (EventHandler<ScenarioEndedEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange<EventHandler<ScenarioEndedEventArgs>>(ref this.scenarioEnded, remaining, original);
                }
                while (current != original);
            }
        }

        /// <summary>
        /// Marks the scenario's run as completed before notifying, so handlers already see the
        /// updated scenario; the mark is made even when nobody is subscribed. The same scenario is
        /// passed as both arguments of ScenarioEndedEventArgs.
        /// </summary>
        internal void RaiseScenarioEnded(ScenarioInstance scenario)
        {
            scenario.MarkRunCompleted();
            if (this.scenarioEnded != null)
            {
                this.scenarioEnded(this, new ScenarioEndedEventArgs(scenario, scenario));
            }
        }

        /// <summary>
        /// Adds an error handler to errorOccurred with the same compare-exchange retry loop, so a
        /// concurrent registration is not overwritten.
        /// </summary>
        public void AddErrorOccurredHandler(EventHandler<MessageEventArgs> handler)
        {
            EventHandler<MessageEventArgs> current = this.errorOccurred;
            EventHandler<MessageEventArgs> original;
            do
            {
                original = current;
                EventHandler<MessageEventArgs> combined = (EventHandler<MessageEventArgs>)Delegate.Combine(original, handler);
                current = Interlocked.CompareExchange<EventHandler<MessageEventArgs>>(ref this.errorOccurred, combined, original);
            }
            while (current != original);
        }
    }
}
