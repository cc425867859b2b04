/*
 * Registers the model dashboard's data sources by name. FillNameToDatasourceMap fills a dictionary
 * whose values are GetterCacheEntry objects, each pairing a getter that reads the host's
 * interactive statistics collector with one that reads its run statistics collector. Which logs
 * get registered depends on the data serializer's permissions, on whether the host project is
 * saved under a paid license, and on the serializer's edition. The constructor subscribes to list
 * changes on the schedule helper and to run updates, and both handlers call ResetDatasourceMap.
 * Every getter ignores its element argument and reads from base.Host.
 */
using App.Collections;
using App.Experiments;
using Constraints;
using Properties2;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Tables;

namespace Properties2
{
    /// <summary>
    /// Class for managing the operation of a model dashboard
    /// </summary>
    internal class ModelDashboardReports : DashboardStoreBase
    {
        /// <summary>
        /// Dashboard constructor
        /// </summary>
        /// <param name="model">The model object that this report should manage.</param>
        public ModelDashboardReports(ModelSession model) : base(model)
        {
            // A ListChanged on the schedule helper matters because FillNameToDatasourceMap creates
            // one "Table." entry for each bound table in this same list.
            model.GetObjectDefinition().GetScheduleHelper().ListChanged += new ListChangedEventHandler(ReportInformation_DataSourceChanged);
            // The method group is matched against the delegate type that AddRunUpdatedHandler
            // expects, and C# overload resolution picks the handler overload with the fitting
            // signature, which is why two handlers share one name.
            model.AddRunUpdatedHandler(ReportInformation_DataSourceChanged);
        }
        /// <summary>
        /// Handles ListChanged from the schedule helper; the change kind is not inspected, so
        /// additions, removals and item changes all lead to the same reset.
        /// </summary>
        private void ReportInformation_DataSourceChanged(object sender, ListChangedEventArgs e)
        {
            ResetDatasourceMap();
        }

        /// <summary>
        /// Handles run updates registered through AddRunUpdatedHandler; the arguments are ignored,
        /// so every update triggers a reset.
        /// </summary>
        private void ReportInformation_DataSourceChanged(object sender, EventArgs e)
        {
            ResetDatasourceMap();
        }

        /// <summary>
        /// This overridden property identifies the name of the XML element that will be used to save the xml file
        /// </summary>
        protected override string XmlTopLevelElement { get { return "DashboardReports"; } }

        /// <summary>
        /// This method must be overridden in order to hook up the dashboard to the model data
        /// </summary>
        internal override void FillNameToDatasourceMap(Dictionary<string, ICacheProvider> tableNameToDataSource)
        {
            // Each entry takes two getters: the first reads the interactive statistics collector
            // and the second the run statistics collector; GetterCacheEntry decides which one is
            // used.
            tableNameToDataSource["State Observation Log"] = (ICacheProvider)new DashboardStoreBase.GetterCacheEntry<PeriodicStatistics.ObservationLog>(this.GetInteractiveStateObservationLog, this.GetStateObservationLog);
            // AddBuckets gets the map and the exact key string just registered, so renaming a log
            // key means changing both strings together.
            global::Recording.TimeBucketConstraintSet<PeriodicStatistics.ObservationLog, PeriodicStatistics.ObservationRecord>.AddBuckets(tableNameToDataSource, "State Observation Log");
            tableNameToDataSource["Tally Observation Log"] = (ICacheProvider)new DashboardStoreBase.GetterCacheEntry<PeriodicStatistics.TallyObservationLog>(this.GetInteractiveTallyObservationLog, this.GetTallyObservationLog);
            // The material usage log has its own gate, MaterialUsageLog.IsExportEnabled on the
            // serializer and the host project, independent of the two license gates below.
            if (PeriodicStatistics.MaterialUsageLog.IsExportEnabled(GetDataSerializer(), base.Host.Project))
            {
                tableNameToDataSource["Material Usage Log"] = (ICacheProvider)new DashboardStoreBase.GetterCacheEntry<PeriodicStatistics.MaterialUsageLog>(this.GetInteractiveMaterialUsageLog, this.GetMaterialUsageLog);
            }
            // The null-conditional with ?? false treats a missing project as not paid; with
            // Project null and AllowsPeriodicStatisticLogs false, none of the three periodic logs
            // or their buckets are added.
            if (GetDataSerializer().AllowsPeriodicStatisticLogs() || (base.Host.Project?.IsSavedUnderPaidLicense() ?? false))
            {
                tableNameToDataSource["Periodic Output Statistic Log"] = (ICacheProvider)new DashboardStoreBase.GetterCacheEntry<PeriodicStatistics.PeriodicOutputStatisticLog>(this.GetInteractivePeriodicOutputStatisticLog, this.GetPeriodicOutputStatisticLog);
                global::Recording.TimeBucketConstraintSet<PeriodicStatistics.PeriodicOutputStatisticLog, PeriodicStatistics.PeriodicOutputStatisticRecord>.AddBuckets(tableNameToDataSource, "Periodic Output Statistic Log");
                tableNameToDataSource["Periodic State Statistic Log"] = (ICacheProvider)new DashboardStoreBase.GetterCacheEntry<PeriodicStatistics.PeriodicStateStatisticLog>(this.GetInteractivePeriodicStateStatisticLog, this.GetPeriodicStateStatisticLog);
                global::Recording.TimeBucketConstraintSet<PeriodicStatistics.PeriodicStateStatisticLog, PeriodicStatistics.PeriodicStateStatisticRecord>.AddBuckets(tableNameToDataSource, "Periodic State Statistic Log");
                tableNameToDataSource["Periodic Tally Statistic Log"] = (ICacheProvider)new DashboardStoreBase.GetterCacheEntry<PeriodicStatistics.PeriodicTallyStatisticLog>(this.GetInteractivePeriodicTallyStatisticLog, this.GetPeriodicTallyStatisticLog);
                global::Recording.TimeBucketConstraintSet<PeriodicStatistics.PeriodicTallyStatisticLog, PeriodicStatistics.PeriodicTallyStatisticRecord>.AddBuckets(tableNameToDataSource, "Periodic Tally Statistic Log");
            }
            // Same gate shape as above but on AllowsUsageLogs; it guards nine logs plus the
            // optional interactive results entry.
            if (GetDataSerializer().AllowsUsageLogs() || (base.Host.Project?.IsSavedUnderPaidLicense() ?? false))
            {
                tableNameToDataSource["Resource Usage Log"] = (ICacheProvider)new DashboardStoreBase.GetterCacheEntry<Properties.ResourceUsageLog>(this.GetInteractiveResourceUsageLog, this.GetResourceUsageLog);
                global::Recording.TimeBucketConstraintSet<Properties.ResourceUsageLog, Tables.ResourceUsageRecord>.AddBuckets(tableNameToDataSource, "Resource Usage Log");
                tableNameToDataSource["Resource State Log"] = (ICacheProvider)new DashboardStoreBase.GetterCacheEntry<AllocationModel.ResourceStateLog>(this.GetInteractiveResourceStateLog, this.GetResourceStateLog);
                global::Recording.TimeBucketConstraintSet<AllocationModel.ResourceStateLog, Bindings.ResourceStateRecord>.AddBuckets(tableNameToDataSource, "Resource State Log");
                tableNameToDataSource["Resource Capacity Log"] = (ICacheProvider)new DashboardStoreBase.GetterCacheEntry<AllocationModel.ResourceCapacityLog>(this.GetInteractiveResourceCapacityLog, this.GetResourceCapacityLog);
                global::Recording.TimeBucketConstraintSet<AllocationModel.ResourceCapacityLog, Q.ResourceCapacityRecord>.AddBuckets(tableNameToDataSource, "Resource Capacity Log");
                tableNameToDataSource["Constraint Log"] = (ICacheProvider)new DashboardStoreBase.GetterCacheEntry<Allocation.ConstraintLog>(this.GetInteractiveConstraintLog, this.GetConstraintLog);
                global::Recording.TimeBucketConstraintSet<Allocation.ConstraintLog, Recording.ConstraintRecord>.AddBuckets(tableNameToDataSource, "Constraint Log");
                tableNameToDataSource["Transporter Usage Log"] = (ICacheProvider)new DashboardStoreBase.GetterCacheEntry<ModelHelpers.UsageLog>(this.GetInteractiveTransporterUsageLog, this.GetTransporterUsageLog);
                global::Recording.TimeBucketConstraintSet<ModelHelpers.UsageLog, DataTable2.TransporterUsageRecord>.AddBuckets(tableNameToDataSource, "Transporter Usage Log");
                // Inventory Review Log, like Resource Information Log further down, is registered
                // without an AddBuckets call, unlike the other logs in this block.
                tableNameToDataSource["Inventory Review Log"] = (ICacheProvider)new DashboardStoreBase.GetterCacheEntry<Allocation.InventoryReviewLog>(this.GetInteractiveInventoryReviewLog, this.GetInventoryReviewLog);
                tableNameToDataSource["Task Log"] = (ICacheProvider)new DashboardStoreBase.GetterCacheEntry<PeriodicStatistics.TaskLog>(this.GetInteractiveTaskLog, this.GetTaskLog);
                global::Recording.TimeBucketConstraintSet<PeriodicStatistics.TaskLog, Recording.TaskRecord>.AddBuckets(tableNameToDataSource, "Task Log");
                tableNameToDataSource["Task State Log"] = (ICacheProvider)new DashboardStoreBase.GetterCacheEntry<PeriodicStatistics.GridColumnBlock>(this.GetInteractiveTaskStateLog, this.GetTaskStateLog);
                global::Recording.TimeBucketConstraintSet<PeriodicStatistics.GridColumnBlock, PeriodicStatistics.TaskStateRecord>.AddBuckets(tableNameToDataSource, "Task State Log");
                tableNameToDataSource["Resource Information Log"] = (ICacheProvider)new DashboardStoreBase.GetterCacheEntry<AllocationModel.ResourceInfoLog>(this.GetInteractiveResourceInformationLog, this.GetResourceInformationLog);
                // Interactive Results is added only when the usage-log gate passes and the
                // serializer's edition is Kind6 as well.
                if (base.GetDataSerializer().GetEdition() == Expressions2.SourceKind.Kind6)
                {
                    tableNameToDataSource["Interactive Results"] = (ICacheProvider)new DashboardStoreBase.GetterCacheEntry<BindingList<Dorvetec.Containers.StatisticsReturnValue>>(this.GetInteractiveResults, this.GetRunResults);
                }
            }
            // Runs regardless of the gates above and registers one entry per bound table; a table
            // named Orders becomes key "Table.Orders". Because the indexer assigns, a later table
            // with the same name replaces the earlier entry.
            foreach (BoundTable table in base.Host.GetObjectDefinition().GetScheduleHelper())
            {
                // Each lambda captures its own table, since C# gives every foreach iteration a
                // fresh variable; both ignore y and build a new TableInnerJoinView on each call,
                // the interactive getter with Format0 and the run getter with Format1.
                tableNameToDataSource["Table." + table.Name] = (ICacheProvider)new DashboardStoreBase.GetterCacheEntry<Dorvetec.Containers.TableInnerJoinView>
                    (y => new Dorvetec.Containers.TableInnerJoinView(table, Descriptors.StatisticsFormat.Format0),
                     y => new Dorvetec.Containers.TableInnerJoinView(table, Descriptors.StatisticsFormat.Format1));
            }
        }
        /// <summary>
        /// Each getter takes element only to fit the delegate shape GetterCacheEntry expects; the
        /// Interactive variants read from GetInteractiveStatisticsCollector.
        /// </summary>
        private PeriodicStatistics.ObservationLog GetInteractiveStateObservationLog(object element)
        {
            return base.Host.GetInteractiveStatisticsCollector().GetStateObservationLog();
        }
        /// <summary>
        /// Non-interactive counterpart: the same log, taken from GetStatisticsCollector instead.
        /// </summary>
        private PeriodicStatistics.ObservationLog GetStateObservationLog(object element)
        {
            return base.Host.GetStatisticsCollector().GetStateObservationLog();
        }
        private PeriodicStatistics.TallyObservationLog GetInteractiveTallyObservationLog(object element)
        {
            return base.Host.GetInteractiveStatisticsCollector().GetTallyObservationLog();
        }
        private PeriodicStatistics.TallyObservationLog GetTallyObservationLog(object element)
        {
            return base.Host.GetStatisticsCollector().GetTallyObservationLog();
        }
        /// <summary>
        /// Reached only if IsExportEnabled allowed the material usage entry to be registered.
        /// </summary>
        private PeriodicStatistics.MaterialUsageLog GetInteractiveMaterialUsageLog(object element)
        {
            return base.Host.GetInteractiveStatisticsCollector().GetMaterialUsageLog();
        }
        private PeriodicStatistics.MaterialUsageLog GetMaterialUsageLog(object element)
        {
            return base.Host.GetStatisticsCollector().GetMaterialUsageLog();
        }
        /// <summary>
        /// The three periodic statistic getter pairs are used only when the periodic-log gate
        /// passes.
        /// </summary>
        private PeriodicStatistics.PeriodicOutputStatisticLog GetInteractivePeriodicOutputStatisticLog(object element)
        {
            return base.Host.GetInteractiveStatisticsCollector().GetPeriodicOutputStatisticLog();
        }
        private PeriodicStatistics.PeriodicOutputStatisticLog GetPeriodicOutputStatisticLog(object element)
        {
            return base.Host.GetStatisticsCollector().GetPeriodicOutputStatisticLog();
        }
        private PeriodicStatistics.PeriodicStateStatisticLog GetInteractivePeriodicStateStatisticLog(object element)
        {
            return base.Host.GetInteractiveStatisticsCollector().GetPeriodicStateStatisticLog();
        }
        private PeriodicStatistics.PeriodicStateStatisticLog GetPeriodicStateStatisticLog(object element)
        {
            return base.Host.GetStatisticsCollector().GetPeriodicStateStatisticLog();
        }
        private PeriodicStatistics.PeriodicTallyStatisticLog GetInteractivePeriodicTallyStatisticLog(object element)
        {
            return base.Host.GetInteractiveStatisticsCollector().GetPeriodicTallyStatisticLog();
        }
        private PeriodicStatistics.PeriodicTallyStatisticLog GetPeriodicTallyStatisticLog(object element)
        {
            return base.Host.GetStatisticsCollector().GetPeriodicTallyStatisticLog();
        }
        /// <summary>
        /// The getters from here through the resource information pair are used only when the
        /// usage-log gate passes.
        /// </summary>
        private Properties.ResourceUsageLog GetInteractiveResourceUsageLog(object element)
        {
            return base.Host.GetInteractiveStatisticsCollector().GetResourceUsageLog();
        }
        private Properties.ResourceUsageLog GetResourceUsageLog(object element)
        {
            return base.Host.GetStatisticsCollector().GetResourceUsageLog();
        }
        private AllocationModel.ResourceStateLog GetInteractiveResourceStateLog(object element)
        {
            return base.Host.GetInteractiveStatisticsCollector().GetResourceStateLog();
        }
        private AllocationModel.ResourceStateLog GetResourceStateLog(object element)
        {
            return base.Host.GetStatisticsCollector().GetResourceStateLog();
        }
        private AllocationModel.ResourceCapacityLog GetInteractiveResourceCapacityLog(object element)
        {
            return base.Host.GetInteractiveStatisticsCollector().GetResourceCapacityLog();
        }
        private AllocationModel.ResourceCapacityLog GetResourceCapacityLog(object element)
        {
            return base.Host.GetStatisticsCollector().GetResourceCapacityLog();
        }
        private Allocation.ConstraintLog GetInteractiveConstraintLog(object element)
        {
            return base.Host.GetInteractiveStatisticsCollector().GetConstraintLog();
        }
        private Allocation.ConstraintLog GetConstraintLog(object element)
        {
            return base.Host.GetStatisticsCollector().GetConstraintLog();
        }
        private ModelHelpers.UsageLog GetInteractiveTransporterUsageLog(object element)
        {
            return base.Host.GetInteractiveStatisticsCollector().GetTransporterUsageLog();
        }
        private ModelHelpers.UsageLog GetTransporterUsageLog(object element)
        {
            return base.Host.GetStatisticsCollector().GetTransporterUsageLog();
        }
        private Allocation.InventoryReviewLog GetInteractiveInventoryReviewLog(object element)
        {
            return base.Host.GetInteractiveStatisticsCollector().GetInventoryReviewLog();
        }
        private Allocation.InventoryReviewLog GetInventoryReviewLog(object element)
        {
            return base.Host.GetStatisticsCollector().GetInventoryReviewLog();
        }
        private PeriodicStatistics.TaskLog GetInteractiveTaskLog(object element)
        {
            return base.Host.GetInteractiveStatisticsCollector().GetTaskLog();
        }
        private PeriodicStatistics.TaskLog GetTaskLog(object element)
        {
            return base.Host.GetStatisticsCollector().GetTaskLog();
        }
        /// <summary>
        /// The task state log is typed as GridColumnBlock, matching the type argument used for its
        /// cache entry and for its buckets.
        /// </summary>
        private PeriodicStatistics.GridColumnBlock GetInteractiveTaskStateLog(object element)
        {
            return base.Host.GetInteractiveStatisticsCollector().GetTaskStateLog();
        }
        private PeriodicStatistics.GridColumnBlock GetTaskStateLog(object element)
        {
            return base.Host.GetStatisticsCollector().GetTaskStateLog();
        }
        /// <summary>
        /// The method names say Information while the collector call is GetResourceInfoLog; both
        /// serve the entry keyed "Resource Information Log".
        /// </summary>
        private AllocationModel.ResourceInfoLog GetInteractiveResourceInformationLog(object element)
        {
            return base.Host.GetInteractiveStatisticsCollector().GetResourceInfoLog();
        }
        private AllocationModel.ResourceInfoLog GetResourceInformationLog(object element)
        {
            return base.Host.GetStatisticsCollector().GetResourceInfoLog();
        }
        /// <summary>
        /// Unlike the collector getters, this reads Host.GetInteractiveResults and returns its
        /// Records binding list.
        /// </summary>
        private BindingList<Dorvetec.Containers.StatisticsReturnValue> GetInteractiveResults(object element)
        {
            return base.Host.GetInteractiveResults().Records();
        }
        /// <summary>
        /// Run counterpart that reads Host.GetResults; it is registered only under the Kind6
        /// edition check.
        /// </summary>
        private BindingList<Dorvetec.Containers.StatisticsReturnValue> GetRunResults(object element)
        {
            return base.Host.GetResults().Records();
        }
    }
}
