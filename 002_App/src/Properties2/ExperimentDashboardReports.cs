using System.Collections.Generic;
using System.ComponentModel;
using App.Collections;
using Constraints;
using Dorvetec;
using Dorvetec.Containers;
using RalnoNor;

namespace Properties2
{
    /// <summary>
    /// Class for hooking up dashboard reports associated with running an experiment
    /// </summary>
    internal class ExperimentDashboardReports : DashboardStoreBase
    {
        /// <summary>
        /// Constructor for the experiment dashboard reports
        /// </summary>
        /// <param name="model">The model object that this dashboard report information should manage.</param>
        public ExperimentDashboardReports(App.Experiments.ModelSession model) : base(model)
        {
        }

        /// <summary>
        /// This overridden property identifies the name of the XML element that will be used to save the xml file
        /// </summary>
        protected override string XmlTopLevelElement { get { return "ExperimentDashboardReports"; } }

        /// <summary>
        /// This method must be overridden in order to hook up a dashboard report associated with running an experiment
        /// </summary>
        internal override void FillNameToDatasourceMap(Dictionary<string, ICacheProvider> tableNameToDataSource)
        {
            // These entries have only an interactive-side getter, and the run-side getter is null.
            // The getter yields null when the element is not an Experiment2.
            tableNameToDataSource["Experiment Statistic Summaries"] = (ICacheProvider)new DashboardStoreBase.GetterCacheEntry<BindingList<StatisticsReturnValueSummary>>(element => (element as Experimentation.Experiment2)?.GetStatisticsSummaries(), null);
            tableNameToDataSource["Experiment Statistic Details"] = (ICacheProvider)new DashboardStoreBase.GetterCacheEntry<BindingList<StatisticsReturnValueDetail>>(element => (element as Experimentation.Experiment2)?.GetStatisticsDetails(), null);
            tableNameToDataSource["Response Result Summaries"] = (ICacheProvider)new DashboardStoreBase.GetterCacheEntry<BindingList<ReplicationRunner.ResponseStatistics>>(element => (element as Experimentation.Experiment2)?.GetResponses(), null);
            tableNameToDataSource["Response Result Details"] = (ICacheProvider)new DashboardStoreBase.GetterCacheEntry<BindingList<ExperimentResponseResultDetail>>(element => (element as Experimentation.Experiment2)?.GetResultDetails(), null);
        }
    }
}
