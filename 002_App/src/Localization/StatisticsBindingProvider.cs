/*
 * Keeps a BindingList of statistic summaries in step with a StatisticsSummarizer's events so a UI
 * can bind to it. Batches from ResultsUpdated are queued under the queue's own lock and merged
 * into the list later, when ResultsProcessed fires or when Items is read, on whichever thread does
 * so. A merge rebuilds the list in sorted order with change events switched off and then triggers
 * a delayed binding reset. ResultsCompleted rebuilds the list from the manager, keeping only
 * interesting summaries, and ScenarioResultsCleared removes summaries by scenario name or clears
 * them all. List contents are changed under _lockObject, while the pending queue is locked
 * separately.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using ComponentExtensions;
using Experimentation;
using Dorvetec.Containers;
using Support;
using System.Threading;

namespace Localization
{
    internal sealed class StatisticsBindingProvider
    {
        private readonly StatisticsSummarizer _manager;

        /// <summary>
        /// Taken around every bulk change of the list: merge, rebuild and removal.
        /// </summary>
        private readonly object _lockObject = new object();

        /// <summary>
        /// The constructor turns off add, edit and remove so bound controls cannot change it;
        /// removal is enabled only for the duration of RemoveScenarioStatistics.
        /// </summary>
        private readonly BindingList<StatisticsReturnValueSummary> _outputStatistics = new BindingList<StatisticsReturnValueSummary>();

        private readonly Queue<List<StatisticsReturnValueSummary>> _pendingStats = new Queue<List<StatisticsReturnValueSummary>>();

        private readonly Experimentation.DelayedAction _refreshTimer;

        /// <summary>
        /// Lets RebuildStatistics detect that a rebuild is already running and return instead of
        /// reentering.
        /// </summary>
        private readonly NestingCounter _accessDenier = new NestingCounter(null);

        public StatisticsBindingProvider(StatisticsSummarizer manager)
        {
            _manager = manager;
            this._outputStatistics.AllowNew = false;
            this._outputStatistics.AllowEdit = false;
            this._outputStatistics.AllowRemove = false;
            this._outputStatistics.RaiseListChangedEvents = true;

            // Created before the event subscriptions because the handlers call Trigger on it.
            this._refreshTimer = new Experimentation.DelayedAction(this.RefreshBindings, TimeSpan.FromSeconds(0.5));

            this._manager.ResultsCompleted += this.OnStatisticsReset;
            this._manager.ResultsUpdated += this.OnReplicationStatistics;
            this._manager.ResultsProcessed += this.OnStatisticsChanged;
            this._manager.ScenarioResultsCleared += this.RemoveScenarioStatistics;
            // Initial fill, done after subscribing so later manager events are also received.
            this.RebuildStatistics();
        }

        /// <returns>An IDisposable with a lifetime equal to the call.</returns>
        public IDisposable DeferRefresh()
        {
            return this._refreshTimer.Defer();
        }

        private void OnStatisticsReset(object sender, EventArgs e)
        {
            this.RebuildStatistics();
        }

        /// <summary>
        /// Drains queued batches before returning, so a reader sees every update that was queued
        /// before the call.
        /// </summary>
        public BindingList<StatisticsReturnValueSummary> Items
        {
            get
            {
                this.FlushPending();
                return _outputStatistics;
            }
        }

        private void OnReplicationStatistics(List<StatisticsReturnValueSummary> statistics)
        {
            this.EnqueueStatistics(statistics);
        }

        /// <summary>
        /// Null batches are dropped; empty batches are queued, but merging them only triggers a
        /// refresh.
        /// </summary>
        private void EnqueueStatistics(List<StatisticsReturnValueSummary> statistics)
        {
            if (statistics == null)
            {
                return;
            }
            lock (_pendingStats)
            {
                _pendingStats.Enqueue(statistics);
            }
        }

        /// <summary>
        /// When nothing was queued, MergeStatistics(null) still triggers the delayed refresh so
        /// bound views update.
        /// </summary>
        private void OnStatisticsChanged(object sender, EventArgs e)
        {
            if (!this.FlushPending())
            {
                this.MergeStatistics(null);
            }
        }

        /// <summary>
        /// Moves the queue into a local list under the lock and merges outside it, so handlers
        /// enqueueing new batches are not blocked during a merge; returns whether anything was
        /// queued when the drain began.
        /// </summary>
        private bool FlushPending()
        {
            var localPendingStats = new List<List<StatisticsReturnValueSummary>>();
            var status = false;
            lock (_pendingStats)
            {
                status = _pendingStats.Count > 0;
                while (_pendingStats.Count != 0)
                {
                    localPendingStats.Add(_pendingStats.Dequeue());
                }
            }
            foreach (var statList in localPendingStats)
            {
                this.MergeStatistics(statList);
            }

            return status;
        }

        // This call will block until pending stats are flushed or the timeout elapses
        public bool WaitForPending(TimeSpan timeout)
        {
            var sw = new Stopwatch();
            sw.Start();
            while (sw.Elapsed < timeout)
            {
                var count = 0;
                lock (_pendingStats)
                {
                    count = _pendingStats.Count;
                }
                if (count == 0)
                {
                    // even though this thread may be cleared out, the ones that preceded it might not be used by the 
                    // time we allow this thread to proceed. Thus, sleep for a half second to allow those to finish.
                    Thread.Sleep(500);
                    return true;
                }
                Thread.Sleep(250);
            }
            return false;
        }

        /// <summary>
        /// Combines the current list with the batch using the default comparer, then clears and
        /// refills the list with change events off; the finally block re-enables events and
        /// triggers the refresh even if the refill throws.
        /// </summary>
        private void MergeStatistics(List<StatisticsReturnValueSummary> statistics)
        {
            if (statistics != null && statistics.Count > 0)
            {
                try
                {
                    lock (_lockObject)
                    {
                        // avoid simultaneous modifications caused by output statistics accessed by UI while we're updating them
                        List<StatisticsReturnValueSummary> mergedStatistics = CollectionHelper
                            .MergeSorted<StatisticsReturnValueSummary>(this._outputStatistics, statistics, Comparer<StatisticsReturnValueSummary>.Default)
                            .ToList();

                        this._outputStatistics.RaiseListChangedEvents = false;
                        _outputStatistics.Clear();

                        mergedStatistics.ForEach(this.AddStatistic);
                    }
                }
                finally
                {
                    this._outputStatistics.RaiseListChangedEvents = true;
                    this._refreshTimer.Trigger();
                }
                return;
            }
            this._refreshTimer.Trigger();
        }

        /// <summary>
        /// Pending batches are merged first, and the list is then cleared and refilled from the
        /// manager, so those batches are not merged on top of the rebuilt list afterwards.
        /// </summary>
        private void RebuildStatistics()
        {
            if (_accessDenier.IsActive) return;

            using (_accessDenier.CreateScope())
            {
                this.FlushPending();

                // Events stay off for the whole refill, and the finally block raises a single
                // reset instead of one notification per item.
                this._outputStatistics.RaiseListChangedEvents = false;

                try
                {
                    lock (_lockObject)
                    {
                        this._outputStatistics.Clear();
                        _manager.ForEachStatisticReturnValueSummary(this.AddInterestingStatistic);
                    }
                }
                finally
                {
                    this._outputStatistics.RaiseListChangedEvents = true;
                    this._outputStatistics.ResetBindings();
                }
            }
        }

        /// <summary>
        /// A null argument clears every summary; otherwise scenario names are matched
        /// case-insensitively.
        /// </summary>
        private void RemoveScenarioStatistics(IEnumerable<ScenarioInstance> scenarios)
        {
            if (scenarios == null)
            {
                try
                {
                    lock (_lockObject)
                    {
                        this._outputStatistics?.Clear();
                    }
                }
                catch (Exception exception)
                {
                    Trace.TraceError("Exception clearing statisticalizer databinding provider. Message: " + exception.Message +
                                     ". Stack trace: " + exception.StackTrace);
                }

                return;
            }

            // build a lookup hash of scenario names
            var statNames = new HashSet<string>(scenarios.Select(scenario => scenario.Name), StringComparer.InvariantCultureIgnoreCase);

            if (this._outputStatistics != null)
            {
                try
                {
                    lock (_lockObject)
                    {
                        // allow collection to remove stats
                        this._outputStatistics.AllowRemove = true;
                        this._outputStatistics.RaiseListChangedEvents = false;
                        // Runs from the end so that RemoveAt does not shift the indices still to
                        // be visited.
                        for (var i = this._outputStatistics.Count - 1; i >= 0; i--)
                        {
                            var stat = this._outputStatistics[i];
                            if (statNames.Contains(stat.ScenarioName))
                            {
                                this._outputStatistics.RemoveAt(i);
                            }
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // Restores the read-only setting and resets bindings even when the removal
                    // loop threw.
                    this._outputStatistics.AllowRemove = false;
                    this._outputStatistics.RaiseListChangedEvents = true;
                    this._outputStatistics.ResetBindings();
                }
            }
        }

        private void RefreshBindings()
        {
            this._outputStatistics.ResetBindings();
        }

        private void AddStatistic(StatisticsReturnValueSummary statistic)
        {
            this._outputStatistics.Add(statistic);
        }

        /// <summary>
        /// Used only by a rebuild, which keeps interesting summaries, whereas a merge adds every
        /// summary in a batch.
        /// </summary>
        private void AddInterestingStatistic(StatisticsReturnValueSummary statistic)
        {
            if (statistic.IsInteresting)
            {
                this._outputStatistics.Add(statistic);
            }
        }
    }
}
