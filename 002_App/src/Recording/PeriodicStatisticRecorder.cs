/*
 * Collects periodic statistics during a run. Each AddRecord call builds a row that evaluates the
 * given log expressions against the run space when it is created, then appends it to the log.
 * Adding the row also links it to the log. The end-of-simulation callback does nothing and returns
 * false.
 */
using System;

using PeriodicStatistics;
using Storage;
using Descriptors;
using ComponentExtensions;

namespace Recording
{
    class PeriodicStatisticRecorder : PropertyGrid.ISimulationEndListener
    {
        readonly PeriodicStateStatisticLog log;
        readonly PeriodicStateStatisticLogExpressions logExpressions;

        readonly IStatisticsSettings statisticsSettings;

        public PeriodicStatisticRecorder(PeriodicStateStatisticLog set, PeriodicStateStatisticLogExpressions logfs, IStatisticsSettings makeup)
        {
            log = set;
            logExpressions = logfs;
            statisticsSettings = makeup;
        }

        public void AddRecord(ObjectRunSpace collectionRun, string timePeriod, DateTime st, DateTime et,
            string ot, string o, string e, string category, string di, double s, double en, double av, double min, double max, Dorvetec.DorvetecEnums.UnitType um, ConversionContext context)
        {
            // Uses the internal constructor, so expression results are evaluated here once, before
            // the row reaches the log and any bound views.
            log.Add(new PeriodicStateStatisticRecord(timePeriod, st, et, ot, o, e, category, di, s, en, av, min, max, um, logExpressions, collectionRun, context));
        }

        public bool NotifySimulationEnded(DateTime simTime, ConversionContext context)
        {
            return false;
        }
    }
}
