/*
 * Tracks one failure at run time: whether it is down, when the current occurrence began, and its
 * downtime statistics. A fail token starts an occurrence at once when the failure is up and
 * nothing is queued; otherwise the request waits in pendingRequests. A repair token ends the
 * occurrence and records its downtime. If requests are waiting, it schedules resumeEvent, whose
 * callback starts the oldest one. Each start or end can spawn the configured process, and the
 * token then goes on through its primary exit.
 */
using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Dorvetec.Containers;
using GalteZa;
using GalteZa.Extensions;

namespace Storage
{
    class FailureRunSpace : LogExpressions.ElementRunSpace
    {
        private FailureElement element;

        /// <summary>
        /// Requests held while a failure is active, in arrival order. Entries are taken from, and
        /// returned to, the run context's pooled population.
        /// </summary>
        private Routing.EntryQueue<App.Collections.FailTokenRequest> pendingRequests;

        private Definitions.StepSequence onFailedProcess;

        /// <summary>
        /// Rented once from the event pool and kept inactive until a repair schedules it.
        /// </summary>
        private Constraints.CalendarEvent resumeEvent;

        private Definitions.StepSequence onRepairedProcess;

        private bool down;

        /// <summary>
        /// NaN after a state reset until the first occurrence starts.
        /// </summary>
        private double downStartTime;

        /// <summary>
        /// After a statistics reset, the minimum starts at double.MaxValue and the maximum at
        /// double.MinValue, so the first recorded downtime replaces both.
        /// </summary>
        private double minimumDowntime;

        private double maximumDowntime;

        private int occurrenceCount;

        private double totalDowntime;

        /// <summary>
        /// Time of the last statistics reset; downtime before it is not counted.
        /// </summary>
        private double statisticsStartTime;

        public FailureRunSpace(ObjectRunSpace parent, App.Experiments.ModelRun run, LogExpressions.ModelElement modelElement) :
            base(parent, run, modelElement)
        {
            element = (FailureElement)ElementDefinition;
            pendingRequests = new Routing.EntryQueue<App.Collections.FailTokenRequest>(GetRunContext().failTokenRequestPopulation);
            resumeEvent = GetRunContext().GetEventPool().Rent();
            resumeEvent.SetActive(false);
            resumeEvent.SetCallback(OnResumeEvent);
        }

        public void HandleFailToken(Definitions.TokenRunSpace2 token, Dorvetec.DorvetecEnums.FailTokenWaitAction action)
        {
            // Requests also queue when the failure is up but others are still waiting, so a new
            // request cannot overtake them before resumeEvent fires. A queued token is not sent on
            // here; it leaves only when its own failure starts.
            if (IsDown() || pendingRequests.Count() > 0)
            {
                App.Experiments.QueueEntry<App.Collections.FailTokenRequest> entry;
                if (token.TraceFlag)
                {
                    string message = string.Format(Localization.ResourceStrings.TraceFailureElementAddingPendingFailureOccurrence(), HierarchicalName);
                    token.traceMethod(token, Localization.ScopeKind.Scope0, message);
                }
                entry = GetRunContext().failTokenRequestPopulation.Acquire(new App.Collections.FailTokenRequest(token, action));
                pendingRequests.Insert(entry, token.GetModelContext().CurrentHours());
                if (token.TraceFlag)
                {
                    string countMessage = string.Format(Localization.ResourceStrings.TraceFailureElementNumberPendingFailureOccurrencesMessage(), HierarchicalName, pendingRequests.Count());
                    token.traceMethod(token, Localization.ScopeKind.Scope0, countMessage);
                    return;
                }
            }
            else
            {
                StartFailure(token, action, false);
            }
        }

        private void StartFailure(Definitions.TokenRunSpace2 token, Dorvetec.DorvetecEnums.FailTokenWaitAction action, bool resumed)
        {
            string message;
            if (token.TraceFlag)
            {
                message = string.Format(Localization.ResourceStrings.TraceFailureElementStartingFailureOccurrence(), HierarchicalName);
                token.traceMethod(token, Localization.ScopeKind.Scope0, message);
            }
            // The count includes the occurrence now starting, so the statistics count active
            // failures too.
            int count = GetOccurrenceCount();
            SetOccurrenceCount(count + 1);
            SetDownStartTime(GetModelContext().CurrentHours());
            SetDown(true);
            // When the parent has a resource state, its seize count goes up for the occurrence;
            // HandleRepairToken decrements it again.
            if (ParentRunSpace.ResourceState() != null)
            {
                ParentRunSpace.ResourceState().IncrementSeizeCount();
            }
            if (onFailedProcess != null)
            {
                Definitions.TokenRunSpace2 processToken = onFailedProcess.SpawnToken(token, default(Tables.ModelStep), token.ParentOverride, token.DataSourceParent, token.GetPendingTransfer(), token.Allocation, token.GetTableRowReferences());
                // With WaitUntilCompleted, the waiter is registered before the spawned token is
                // processed, so the failing token is tied to the process from its start.
                if (action == Dorvetec.DorvetecEnums.FailTokenWaitAction.WaitUntilCompleted)
                {
                    token.AddWaiter(processToken, default(System.EventHandler<ReplicationRunner.RunSpaceEventArgs>));
                }
                onFailedProcess.ProcessToken(processToken);
            }
            // resumed is true only when the failure is started from OnResumeEvent.
            token.traceInfo.PrimaryExit.Execute(token, resumed);
        }

        private void OnResumeEvent(Constraints.CalendarEvent calendarEvent)
        {
            // Takes the oldest request and reads its token and action before the entry goes back
            // to the pool.
            App.Experiments.QueueEntry<App.Collections.FailTokenRequest> entry = pendingRequests.RemoveHead();
            Definitions.TokenRunSpace2 token = entry.GetItem().Token;
            Dorvetec.DorvetecEnums.FailTokenWaitAction action = entry.GetItem().WaitAction;
            GetRunContext().failTokenRequestPopulation.Release(entry);
            StartFailure(token, action, true);
        }

        public void HandleRepairToken(Definitions.TokenRunSpace2 token, Dorvetec.DorvetecEnums.RepairTokenWaitAction action)
        {
            if (IsDown())
            {
                double downtime;
                if (token.TraceFlag)
                {
                    string message = string.Format(Localization.ResourceStrings.TraceFailureElementEndingFailureOccurrence(), HierarchicalName);
                    token.traceMethod(token, Localization.ScopeKind.Scope0, message);
                }
                SetDown(false);
                // Only time since the last statistics reset counts. Example: a failure started at
                // hour 2, with statistics reset at hour 5 and repair at hour 8, records 3 hours,
                // not 6.
                downtime = GetModelContext().CurrentHours() - Math.Max(GetDownStartTime(), statisticsStartTime);
                if (downtime < minimumDowntime)
                {
                    minimumDowntime = downtime;
                }
                if (downtime > maximumDowntime)
                {
                    maximumDowntime = downtime;
                }
                totalDowntime += downtime;
                if (ParentRunSpace.ResourceState() != null)
                {
                    ParentRunSpace.ResourceState().DecrementSeizeCount();
                }
                // A waiting request is started by the scheduled event rather than inline, so this
                // repair's own process and exit run first within this call.
                if (pendingRequests.Count() > 0)
                {
                    GetModelContext().ScheduleNormalNow(resumeEvent);
                }
                if (onRepairedProcess != null)
                {
                    Definitions.TokenRunSpace2 processToken = onRepairedProcess.SpawnToken(token, default(Tables.ModelStep), token.ParentOverride, token.DataSourceParent, token.GetPendingTransfer(), token.Allocation, token.GetTableRowReferences());
                    if (action == Dorvetec.DorvetecEnums.RepairTokenWaitAction.WaitUntilCompleted)
                    {
                        token.AddWaiter(processToken, default(System.EventHandler<ReplicationRunner.RunSpaceEventArgs>));
                    }
                    onRepairedProcess.ProcessToken(processToken);
                }
                token.traceInfo.PrimaryExit.Execute(token, false);
                return;
            }
            // Repairing a failure that is not down changes nothing but is traced, and the token
            // still leaves through its primary exit.
            if (token.TraceFlag)
            {
                string ignoreMessage = string.Format(Localization.ResourceStrings.TraceFailureElementIgnoringAttemptToEndFailureOccurrence(), HierarchicalName);
                token.traceMethod(token, Localization.ScopeKind.Scope0, ignoreMessage);
            }
            token.traceInfo.PrimaryExit.Execute(token, false);
        }

        ///<summary>
        ///Returns true if a failure occurrence is currently active.</summary>
        public bool IsDown()
        {
            return down;
        }

        private void SetDown(bool value)
        {
            down = value;
        }

        ///<summary>
        ///Returns the start time of the last failure occurrence.</summary>
        ///<remarks>
        ///If this value is used before a failure starts, the resulting value is NaN.</remarks>
        public double GetDownStartTime()
        {
            return downStartTime;
        }

        private void SetDownStartTime(double value)
        {
            downStartTime = value;
        }

        public override void GetReportedStatistics(Descriptors.IStatisticsArchive archive)
        {
            if (ShouldReportStatistics())
            {
                // The mode depends only on whether any occurrence has been counted.
                Descriptors.StatisticsMode mode = (Descriptors.StatisticsMode)(GetOccurrenceCount() > 0 ? 1 : 0);
                string category = Schedules.FlowStatisticNames.Failures;
                string statistic = Schedules.ElementStatisticNames.Downtime;
                archive.ReportStatistic(statistic, Schedules.SummaryStatisticNames.Occurrences, category, this, GetOccurrenceCount(), null, mode, Dorvetec.DorvetecEnums.UnitType.Unspecified);
                archive.ReportStatistic(statistic, Schedules.SummaryStatisticNames.Average, category, this, GetAverageDowntime(), null, mode, Dorvetec.DorvetecEnums.UnitType.Time);
                archive.ReportStatistic(statistic, Schedules.SummaryStatisticNames.Minimum, category, this, GetMinDowntime(), null, mode, Dorvetec.DorvetecEnums.UnitType.Time);
                archive.ReportStatistic(statistic, Schedules.SummaryStatisticNames.Maximum, category, this, GetMaxDowntime(), null, mode, Dorvetec.DorvetecEnums.UnitType.Time);
            }
        }

        ///<summary>
        ///Returns the minimum amount of time that a failure occurrence lasted.</summary>
        public double GetMinDowntime()
        {
            // Includes the in-progress occurrence. With no occurrence counted, the result is NaN
            // rather than the MaxValue sentinel.
            double result = minimumDowntime;
            if (IsDown())
            {
                double current = GetModelContext().CurrentHours() - Math.Max(GetDownStartTime(), statisticsStartTime);
                if (current < result)
                {
                    result = current;
                }
            }
            if (GetOccurrenceCount() > 0)
            {
                return result;
            }
            return double.NaN;
        }

        ///<summary>
        ///Returns the maximum amount of time that a failure occurrence lasted.</summary>
        public double GetMaxDowntime()
        {
            // Also includes the in-progress occurrence, and returns NaN rather than the MinValue
            // sentinel when no occurrence has been counted.
            double result = maximumDowntime;
            if (IsDown())
            {
                double current = GetModelContext().CurrentHours() - Math.Max(GetDownStartTime(), statisticsStartTime);
                if (current > result)
                {
                    result = current;
                }
            }
            if (GetOccurrenceCount() > 0)
            {
                return result;
            }
            return double.NaN;
        }

        ///<summary>
        ///Returns the number of failure occurrences.</summary>
        public int GetOccurrenceCount()
        {
            return occurrenceCount;
        }

        private void SetOccurrenceCount(int value)
        {
            occurrenceCount = value;
        }

        ///<summary>
        ///Returns the average amount of time that a failure occurrence lasted.</summary>
        public double GetAverageDowntime()
        {
            // Example: two finished occurrences totalling 6 hours, plus one that has been active
            // for 3 hours, gives 9 divided by 3, an average of 3.
            double total = totalDowntime;
            if (IsDown())
            {
                double current = GetModelContext().CurrentHours() - Math.Max(GetDownStartTime(), statisticsStartTime);
                total += current;
            }
            if (GetOccurrenceCount() > 0)
            {
                return total / GetOccurrenceCount();
            }
            return double.NaN;
        }

        public override void Initialize(bool resetState, bool resetStatistics)
        {
            base.Initialize(resetState, resetStatistics);
            // A state reset drains waiting requests in FIFO order and resolves both process
            // references again; they stay null until this runs.
            if (resetState)
            {
                SetDown(false);
                SetDownStartTime(double.NaN);
                pendingRequests.Drain(Dorvetec.DorvetecEnums.QueueRanking.FirstInFirstOut);
                onFailedProcess = Properties.ElementResolver.ResolveSpecificElement<Definitions.StepSequence>(this, (Properties2.PropertyInstance)element.GetOnFailedProcess(), false, false);
                onRepairedProcess = Properties.ElementResolver.ResolveSpecificElement<Definitions.StepSequence>(this, (Properties2.PropertyInstance)element.GetOnRepairedProcess(), false, false);
            }
            if (resetStatistics)
            {
                // An occurrence that is still active counts as the first of the new period. When
                // state was reset in the same call, down is already false and the count is 0.
                SetOccurrenceCount(IsDown() ? 1 : 0);
                minimumDowntime = double.MaxValue;
                maximumDowntime = double.MinValue;
                totalDowntime = 0d;
                statisticsStartTime = GetModelContext().CurrentHours();
            }
        }

        public override void Clear(Localization.DisplayMode mode)
        {
            // Unschedules any pending resume event and drops the process references before the
            // base class clears its own state.
            GetModelContext().Unschedule(resumeEvent);
            onFailedProcess = null;
            onRepairedProcess = null;
            base.Clear(mode);
        }
    }
}
