/*
 * Turns a stream of observations into time-span records. Each element has at most one open record,
 * and the next observation for that element closes it at the new time. When the simulation ends,
 * every open record is closed at the end time in a stable order.
 */
namespace Recording {
    using System.Linq;
internal class ObservationTracker : PropertyGrid.ISimulationEndListener {
		private readonly PeriodicStatistics.ObservationLog log;
		private readonly PeriodicStatistics.StateObservationExpressions expressions;
		private readonly Descriptors.IStatisticsSettings settings;
		/// <summary>
		/// Each open record is stored with the run space it was opened in.
		/// </summary>
		private System.Collections.Generic.Dictionary<LogExpressions.ElementRunSpace, System.Tuple<PeriodicStatistics.ObservationRecord, Storage.ObjectRunSpace>> openRecords = new System.Collections.Generic.Dictionary<LogExpressions.ElementRunSpace, System.Tuple<PeriodicStatistics.ObservationRecord, Storage.ObjectRunSpace>>();
		
		public ObservationTracker(PeriodicStatistics.ObservationLog log, PeriodicStatistics.StateObservationExpressions expressions, Descriptors.IStatisticsSettings settings) {
			this.log = log;
			this.expressions = expressions;
			this.settings = settings;
		}
		
		public void Record(Storage.ObjectRunSpace runSpace, System.DateTime time, LogExpressions.ElementRunSpace element, string objectType, string objectName, string dataSource, string category, string dataItem, double valueAmount, double rateAmount, double accelerationAmount, Dorvetec.DorvetecEnums.UnitType units, string stringValue, ComponentExtensions.ConversionContext context, string displayCategory) {
			System.Tuple<PeriodicStatistics.ObservationRecord, Storage.ObjectRunSpace> entry;
			// Example: observations for one element at 10:00 and 10:30 produce a first record
			// spanning 10:00 to 10:30 and a new open record starting at 10:30.
			if (openRecords.TryGetValue(element, out entry)) {
				entry.Item1.Finish(time, expressions, runSpace);
				openRecords.Remove(element);
			}
			PeriodicStatistics.ObservationRecord record = new PeriodicStatistics.ObservationRecord(time, System.DateTime.MaxValue, objectType, objectName, dataSource, category, dataItem, valueAmount, rateAmount, accelerationAmount, units, stringValue, expressions, runSpace, context, displayCategory);
			entry = new System.Tuple<PeriodicStatistics.ObservationRecord, Storage.ObjectRunSpace>(record, runSpace);
			openRecords[element] = entry;
			log.Add(record);
		}
		
		public bool NotifySimulationEnded(System.DateTime time, ComponentExtensions.ConversionContext context) {
			// The entries are copied to an array because Record changes openRecords during the
			// loop. Ordering by start time, then display name, fixes the order of the appended
			// records. Each entry is recorded again with its own values, which closes it at the
			// end time and leaves a fresh open record starting there.
			var entries = openRecords.Select(entry => entry).OrderBy(entry => entry.Value.Item1.StartTime).ThenBy(entry => entry.Key.DisplayName).ToArray();
			foreach (var entry in entries) {
				var record = entry.Value.Item1;
				var runSpace = entry.Value.Item2;
				this.Record(runSpace, time, entry.Key, record.ObjectType, record.ObjectName, record.DataSource, record.Category, record.DataItem, record.ValueAmount, record.RateAmount, record.AccelerationAmount, record.Units, record.StringValue, context, record.DisplayCategory);
			}
			// True when at least one record was open.
			return (entries.Length != 0);
		}
	}
}
