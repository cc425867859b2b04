using System;

namespace Recording
{
    // This class acts as the interface with the log. It creates the rows that carry the
    // values of the log expressions and adds them to the log
    internal class TallyRecordFactory : PropertyGrid.ISimulationEndListener
    {
        // Log that we will use to submit new data
        private readonly PeriodicStatistics.TallyObservationLog log
        ;
        // Collection containing all the log expressions
        private readonly PeriodicStatistics.TallyLogExpressionCollection expressions
        ;
        // Data proxy object, used for the Experiment's data-export bindings - for example if what 
        // combination of units to use for columns
        private readonly Descriptors.IStatisticsSettings settings
        ;
        /// <summary>
        /// Settings are kept for data export. The log and the expressions are shared with every row
        /// this factory creates.
        /// </summary>
        public TallyRecordFactory(PeriodicStatistics.TallyObservationLog log, PeriodicStatistics.TallyLogExpressionCollection expressions, Descriptors.IStatisticsSettings settings)
        {
            this.log = log;
            this.expressions = expressions;
            this.settings = settings;
        }

        // Called for each observation. We create the row object we will
        // use to aggregate the StandardColumns as well as Expressions.
        public void LogObservation(Storage.ObjectRunSpace owner, Definitions.TokenRunSpace2 token, Storage.StatisticRunSpace statistic,
                                  System.DateTime time, string objectType, string objectName, string dataSource, string category, string dataItem,
                                  double value, Dorvetec.DorvetecEnums.UnitType unitType, ComponentExtensions.ConversionContext context)
        {

            // Each observation makes one row, and its expressions are evaluated at once in the
            // owner's context. The Add goes through InsertItem, which links the row to the log.
            log.Add(new PeriodicStatistics.TallyObservationRecord(token, statistic, time, objectType, objectName, dataSource, category, dataItem, value, unitType, expressions, owner, context));
        }

        // Use this to flush or close any files, finish last writes to disk, etc.
        public bool NotifySimulationEnded(System.DateTime time, ComponentExtensions.ConversionContext context)
        {
            // Returning false keeps this listener registered. Nothing is buffered here, so there
            // is nothing to flush when the run ends.
            return false;//Don't need to unregister
        }
    }
}
