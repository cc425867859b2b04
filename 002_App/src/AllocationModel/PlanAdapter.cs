/*
 * Exposes an ObjectDefinition's model session (its Coordinator) through IPlan, so callers can run
 * a plan or a risk analysis and read the statistics logs that result. Both run methods check that
 * a session exists and that the project's elements are loaded before they hand off to the session.
 * Each log property reads from the session's statistics collector at the moment it is called, and
 * yields null when there is no session. AllExportableLogs gathers the same logs into one lazily
 * built sequence in a fixed order.
 */
using System.Collections.Generic;
using GalteZa;
using Storage;
using App.Experiments;
using Localization;
using Experimentation;

namespace AllocationModel
{
    /// <summary>
    /// This class serves to expose the capability to run the plan/run a replication.
    /// </summary>
    internal class PlanAdapter : IPlan
    {
        /// <summary>
        /// The session is reached through this object on every call and never cached, so each call
        /// sees whatever Coordinator the object holds at that moment.
        /// </summary>
        private readonly ObjectDefinition _xlObject;

        private ObjectDefinition XLObject()
        {
            return _xlObject;
        }

        public PlanAdapter(ObjectDefinition mxo)
        {
            _xlObject = mxo;
        }

        private ModelSession Session() => XLObject().Coordinator;

        public void RunPlan()
        {
            // The parameterless overload runs with design errors allowed; callers that need
            // stricter checks must pass their own options.
            RunPlan(new RunPlanOptions{AllowDesignErrors = true});
        }


        public void RunPlan(RunPlanOptions runOptions)
        {
            // This check must come before the load check, which dereferences Coordinator.Project
            // and would fail with a NullReferenceException when no session is attached.
            if (Session() == null)
            {
                throw new System.InvalidOperationException();
            }
            // A session whose project elements are not loaded is reported with a localized runtime
            // error instead of being run.
            if (!XLObject().Coordinator.Project.AreElementsLoaded())
            {
                throw new DorvetecRuntimeException(ResourceStrings.ErrorRunPlanWrongLicenseOrBlownLimits());
            }
            Session().RunPlan(null, runOptions);
        }

        /// <summary>
        /// using the current configuration of experiment options, run a risk analysis
        /// </summary>
        public void RunRiskAnalysis()
        {
            // Uses the same guard order as RunPlan: session first, then loaded elements, then the
            // run.
            if (Session() == null)
            {
                throw new System.InvalidOperationException();
            }
            if (!XLObject().Coordinator.Project.AreElementsLoaded())
            {
                throw new DorvetecRuntimeException(ResourceStrings.ErrorRunRiskAnalysisWrongLicenseOrBlownLimits());
            }
            // Replications for the risk analysis are requested to run in process.
            Session().RunRiskAnalysis(null, Experiment2.ReplicationRunType.InProcess);
        }

        /// <summary>
        /// Each log property re-queries the collector on every access, so it reflects the latest
        /// run; with no session the null-conditional makes the result null instead of throwing.
        /// </summary>
        public IResourceStateLog ResourceStateLog => Session()?.GetStatisticsCollector().GetResourceStateLog();

        public IResourceCapacityLog ResourceCapacityLog => Session()?.GetStatisticsCollector().GetResourceCapacityLog();

        public IResourceUsageLog ResourceUsageLog => Session()?.GetStatisticsCollector().GetResourceUsageLog();

        public IConstraintLog ConstraintLog => Session()?.GetStatisticsCollector().GetConstraintLog();

        public ITransporterUsageLog TransporterUsageLog => Session()?.GetStatisticsCollector().GetTransporterUsageLog();

        public IMaterialUsageLog MaterialUsageLog => Session()?.GetStatisticsCollector().GetMaterialUsageLog();

        public IInventoryReviewLog InventoryReviewLog => Session()?.GetStatisticsCollector().GetInventoryReviewLog();

        public IStateObservationLog StateObservationLog => Session()?.GetStatisticsCollector().GetStateObservationLog();

        public ITallyObservationLog TallyObservationLog => Session()?.GetStatisticsCollector().GetTallyObservationLog();

        public ITaskLog TaskLog => Session()?.GetStatisticsCollector().GetTaskLog();

        public ITaskStateLog TaskStateLog => Session()?.GetStatisticsCollector().GetTaskStateLog();

        public IResourceInfoLog ResourceInfoLog => Session()?.GetStatisticsCollector().GetResourceInfoLog();

        public IPeriodicOutputStatisticLog PeriodicOutputStatisticLog => Session()?.GetStatisticsCollector().GetPeriodicOutputStatisticLog();

        public IPeriodicStateStatisticLog PeriodicStateStatisticLog => Session()?.GetStatisticsCollector().GetPeriodicStateStatisticLog();

        public IPeriodicTallyStatisticLog PeriodicTallyStatisticLog => Session()?.GetStatisticsCollector().GetPeriodicTallyStatisticLog();

        public ITargetResults TargetResults => Session()?.GetStatisticsCollector().GetResourceUsageLog();


        /// <summary>
        /// This getter is an iterator: its body runs only when the sequence is enumerated, so the
        /// session is looked up then and again on each new enumeration.
        /// </summary>
        public IEnumerable<IExportableLog> AllExportableLogs
        {
            get
            {
                var myLog = Session()?.GetStatisticsCollector();
                // With no session the result is an empty sequence, not null, so callers can loop
                // over it without a null check.
                if (myLog == null)
                {
                    yield break;
                }
                // Fifteen logs follow in a fixed order that matches the order of the individual
                // log properties above.
                yield return myLog.GetResourceStateLog();
                yield return myLog.GetResourceCapacityLog();
                yield return myLog.GetResourceUsageLog();
                yield return myLog.GetConstraintLog();
                yield return myLog.GetTransporterUsageLog();
                yield return myLog.GetMaterialUsageLog();
                yield return myLog.GetInventoryReviewLog();
                yield return myLog.GetStateObservationLog();
                yield return myLog.GetTallyObservationLog();
                yield return myLog.GetTaskLog();
                yield return myLog.GetTaskStateLog();
                yield return myLog.GetResourceInfoLog();
                yield return myLog.GetPeriodicOutputStatisticLog();
                yield return myLog.GetPeriodicStateStatisticLog();
                yield return myLog.GetPeriodicTallyStatisticLog();
            }
        }
    }
}
